/*
 * Reads and writes settings in Config.ini in the application's base directory through the Win32
 * private-profile functions, one section and key per call. Each call goes back to the file, so
 * nothing is cached between reads or writes.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace UninstallMsg
{
    class ConfigUtil
    {

        /// <summary>
        /// Fixed once for the process as the base directory plus the file name, so the current
        /// working directory has no effect.
        /// </summary>
        private static string IniFileName = AppDomain.CurrentDomain.BaseDirectory + "Config.ini";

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

        public ConfigUtil()
        {
        }

        #endregion//Constructors

        #region Operations

        public int ReadInt(string Section, string Key, int Default)
        {
            // GetPrivateProfileInt gives back Default when the section or key is absent.
            return GetPrivateProfileInt(Section, Key, Default, IniFileName);
        }

        public string Read(string Section, string Key, string Default)
        {
            // The buffer holds 1024 characters including the terminating null, so longer values
            // come back cut to 1023; a missing key yields Default.
            StringBuilder strBuilder = new StringBuilder(1024);
            int nSize = GetPrivateProfileString(Section, Key, Default, strBuilder, 1024, IniFileName);
            return strBuilder.ToString();
        }


        /// <summary> 
        /// Writes a Integer value to the specified Key in a section 
        /// </summary> 
        public bool Write(string Section, string Key, int intValue)
        {
            // WritePrivateProfileString creates the file, section or key when missing; false means
            // the write did not succeed.
            return WritePrivateProfileString(Section, Key, intValue.ToString(), IniFileName);
        }

        /// <summary> 
        /// Writes a String value to the specified Key in a section 
        /// </summary> 
        public bool Write(string Section, string Key, string strValue)
        {
            return WritePrivateProfileString(Section, Key, strValue, IniFileName);
        }

        #endregion//Operations
    }
}
