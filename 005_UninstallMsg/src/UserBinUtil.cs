/*
 * Same INI access as ConfigUtil, but against a file named UserBin.dll in the base directory, which
 * the profile functions parse as plain INI text whatever its extension. Program and
 * WebserviceHelper read the service URL and other values from its sections.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace UninstallMsg
{
    class UserBinUtil
    {

        /// <summary>
        /// Resolved once, when the type is initialized, from the application's base directory.
        /// </summary>
        private static string IniFileName = AppDomain.CurrentDomain.BaseDirectory + "UserBin.dll";

        [DllImport("kernel32")]
        static extern int GetPrivateProfileInt(string lpAppName,
         string lpKeyName, int nDefault, string lpFileName);

        [DllImport("kernel32")]
        static extern int GetPrivateProfileString(string lpAppName,
         string lpKeyName, string lpDefault,
         StringBuilder lpReturnedString, int nSize, string lpFileName);

        [DllImport("kernel32")]
        static extern bool WritePrivateProfileString(string lpAppName,
        string lpKeyName, string lpString, string lpFileName);

        #region Constructurs

        public UserBinUtil()
        {
        }

        #endregion//Constructors

        #region Operations

        public int ReadInt(string Section, string Key, int Default)
        {
            // Default comes back when the section or key is missing from the file.
            return GetPrivateProfileInt(Section, Key, Default, IniFileName);
        }

        public string Read(string Section, string Key, string Default)
        {
            // Values longer than 1023 characters are cut off, and the builder ends at the
            // terminating null, so ToString gives just the value or the default.
            StringBuilder strBuilder = new StringBuilder(1024);
            int nSize = GetPrivateProfileString(Section, Key, Default, strBuilder, 1024, IniFileName);
            return strBuilder.ToString();
        }


        /// <summary> 
        /// Writes a Integer value to the specified Key in a section 
        /// </summary> 
        public bool Write(string Section, string Key, int intValue)
        {
            return WritePrivateProfileString(Section, Key, intValue.ToString(), IniFileName);
        }

        /// <summary> 
        /// Writes a String value to the specified Key in a section 
        /// </summary> 
        public bool Write(string Section, string Key, string strValue)
        {
            // Passing null as strValue removes the key, as WritePrivateProfileString does with a
            // null string.
            return WritePrivateProfileString(Section, Key, strValue, IniFileName);
        }

        #endregion//Operations
    }
}
