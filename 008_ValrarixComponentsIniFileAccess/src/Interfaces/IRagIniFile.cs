/*
 * Contract for reading, writing and deleting keys and whole sections of one ini file, with an
 * optional section on each call.
 */
namespace Valrarix.Components.IniFileAccess.Interfaces
{
    public interface IRagIniFile
    {
        string Read(string key, string section = null);
        void Write(string key, string value, string section = null);

        void DeleteKey(string key, string section = null);
        void DeleteSection(string section);
        bool KeyExists(string key, string section = null);
    }
}
