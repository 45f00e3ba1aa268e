/*
 * Looks up the ini file for a product, by enum value or by context name.
 */
using Valrarix.Components.GlobalTypes;

namespace Valrarix.Components.IniFileAccess.Interfaces
{
    public interface IRagRacSysIniFiles
    {
        IRagIniFile GetRacSysIniFile(RagProduct product);
        IRagIniFile GetRacSysIniFile(string product);
    }
}
