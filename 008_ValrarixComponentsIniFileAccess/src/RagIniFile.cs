/*
 * Wraps one ini file through the Win32 private profile functions, passing on every call the
 * absolute path fixed at construction.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Valrarix.Components.IniFileAccess.Interfaces;

namespace Valrarix.Components.IniFileAccess
{
    public class RagIniFile : IRagIniFile
    {
        private const int MaxValueLen = 255;
        private const string EMPTY = "";

        protected string Path;

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern long WritePrivateProfileString(string section, string key, string value, string filePath);
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileString(string section, string key, string dfault, StringBuilder retVal, int size, string filePath);


        public RagIniFile(string iniPath)
        {
            // The path is resolved against the current directory here, because the profile
            // functions look up a bare file name in the Windows directory instead.
            Path = new FileInfo(iniPath).FullName;
        }

        public string Read(string key, string section = null)
        {
            var retVal = new StringBuilder(MaxValueLen);

            // Values longer than the 255-character buffer come back truncated, and a missing key
            // or section yields the empty default.
            GetPrivateProfileString(section ?? EMPTY, key, "", retVal, MaxValueLen, Path);
            return retVal.ToString();
        }

        public void Write(string key, string value, string section = null)
        {
            WritePrivateProfileString(section ?? EMPTY, key ?? EMPTY, value ?? EMPTY, Path);
        }

        public void DeleteKey(string key, string section = null)
        {
            // A null value tells WritePrivateProfileString to remove the key.
            WritePrivateProfileString(section ?? EMPTY, key ?? EMPTY, null, Path);
        }

        public void DeleteSection(string section)
        {
            // A null key removes the whole section.
            WritePrivateProfileString(section ?? EMPTY, null, null, Path);
        }

        public bool KeyExists(string key, string section = null)
        {
            // A key whose value is empty is reported as missing.
            return Read(key, section).Length > 0;
        }
    }
}
