/*
 * Finds the folder of an installed program from its desktop shortcut. It lists the .lnk files on
 * the current user's desktop and on the all-users desktop, and opens each one through the Windows
 * Script Host shortcut object. It returns the folder of the first target whose shortcut file name
 * contains the given text. The common desktop path comes from the shell folder API through
 * P/Invoke. If nothing matches, an empty string is logged and returned.
 */
using IWshRuntimeLibrary;
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace EvmeRix
{
    class AppInstrallPathUtil
    {
        /// <summary>
        /// Buffer capacity given to SHGetFolderPath, which writes the folder path into the
        /// StringBuilder.
        /// </summary>
        private const int MAX_PATH = 260;
        /// <summary>
        /// Shell folder id for the desktop that all users share.
        /// </summary>
        private const int CSIDL_COMMON_DESKTOPDIRECTORY = 25;

        [DllImport("shfolder.dll", CharSet = CharSet.Auto)]
        private static extern int SHGetFolderPath(
            IntPtr hwndOwner,
            int nFolder,
            IntPtr hToken,
            int dwFlags,
            System.Text.StringBuilder lpszPath);


        public static string GetAllUsersDesktopFolderPath()
        {
            System.Text.StringBuilder path = new System.Text.StringBuilder(MAX_PATH);
            // The returned status code is not checked, so the result is whatever text the builder
            // holds after the call.
            SHGetFolderPath(IntPtr.Zero, CSIDL_COMMON_DESKTOPDIRECTORY, System.IntPtr.Zero, 0, path);
            return path.ToString();
        }

        public static string getPathByLinkName(string linkName)
        {
            string appPath = "";

            string deskTopPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            string deskTopAllUsersPath = AppInstrallPathUtil.GetAllUsersDesktopFolderPath();
            
            string[] userLinks = System.IO.Directory.GetFiles(deskTopPath, "*.lnk");//目录下的所有文件
            // Both lists are read before either is searched, so GetFiles throws
            // DirectoryNotFoundException if either desktop folder is missing, even when the other
            // one holds a match.
            string[] allUsersLinks = System.IO.Directory.GetFiles(deskTopAllUsersPath, "*.lnk");//目录下的所有文件

            if (userLinks != null && userLinks.Length > 0)
            {
                // The per-user shortcuts are searched first, so a match here is returned without
                // looking at the common desktop.
                foreach (string file in userLinks)
                {
                    string TargetPath = "";
                    //通过WshShell的CreateShortcut方法得到shortcut对象
                    WshShell shell = new IWshRuntimeLibrary.WshShell();
                    // CreateShortcut on an existing .lnk path loads that shortcut, so TargetPath
                    // holds its saved target.
                    IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(file);
                    //取得目标文件的路径
                    TargetPath = shortcut.TargetPath;//C:\Program Files (x86)\


                    // The name is looked for in the shortcut's own file name, not in the folders
                    // above it.
                    if (Path.GetFileName(file).IndexOf(linkName) >= 0)
                    {
                        // Keeps the folder of the shortcut's target, e.g. "C:\App\fwkp.exe"
                        // becomes "C:\App"; a target without "\" gives "".
                        TargetPath = TargetPath.Substring(0, Math.Max(0, TargetPath.LastIndexOf("\\")));
                        appPath = TargetPath;
                        LogHelper.Info("AppPath=" + appPath);
                        return appPath;
                    }
                }
            }

            // The null test is on userLinks, but GetFiles never returns null, so only the length of
            // allUsersLinks matters.
            if (userLinks != null && allUsersLinks.Length > 0)
            {
                foreach (string file in allUsersLinks)
                {
                    string TargetPath = "";
                    //通过WshShell的CreateShortcut方法得到shortcut对象
                    WshShell shell = new IWshRuntimeLibrary.WshShell();
                    IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(file);
                    //取得目标文件的路径
                    TargetPath = shortcut.TargetPath;//C:\Program Files (x86)\


                    // The same IndexOf test as the per-user loop, which is case-sensitive and
                    // culture-aware.
                    if (Path.GetFileName(file).IndexOf(linkName) >= 0)
                    {
                        TargetPath = TargetPath.Substring(0, Math.Max(0, TargetPath.LastIndexOf("\\")));
                        appPath = TargetPath;
                        LogHelper.Info("AppPath=" + appPath);
                        return appPath;
                    }
                }
            }

            // Reached only when no shortcut name matched; appPath is still the empty string here.
            LogHelper.Info("AppPath=" + appPath);
            return appPath;
        }
    }
}
