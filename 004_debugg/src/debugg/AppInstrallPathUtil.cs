/*
 * Finds the folder of the program that a desktop shortcut points to. It looks through the current
 * user's desktop and then the all-users desktop for .lnk files whose file name contains the given
 * text. The all-users desktop path comes from SHGetFolderPath through P/Invoke, and each shortcut
 * is resolved with the Windows Script Host shell object.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using IWshRuntimeLibrary;

namespace debugg
{
	class AppInstrallPathUtil
	{
		const int MAX_PATH = 260;
		const int CSIDL_COMMON_DESKTOPDIRECTORY = 0x0019;

		// 用于获取公共桌面文件夹的路径
		[DllImport("shfolder.dll", CharSet = CharSet.Auto)]
		static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, int dwFlags,
						   StringBuilder lpszPath);

		/// <summary>
		/// 获取公共桌面文件夹路径
		/// </summary>
		public static string GetAllUsersDesktopFolderPath()
		{
			// The buffer holds MAX_PATH characters, which is the size SHGetFolderPath writes into.
			StringBuilder lpszPath = new StringBuilder(MAX_PATH);
			SHGetFolderPath(IntPtr.Zero, CSIDL_COMMON_DESKTOPDIRECTORY, IntPtr.Zero, 0, lpszPath);
			return lpszPath.ToString();
		}

		/// <summary>
		/// 根据lnk快捷方式名称获取指向的应用程序路径
		/// </summary>
		public static String getPathByLinkName(String linkName)
		{
			String folderPath = "";
			//应用程序快捷方式目录
			String desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			//公共桌面目录
			String allUserDesktopPath = GetAllUsersDesktopFolderPath();


			// 获取应用程序快捷方式目录下的所有文件
			var appFiles = Directory.GetFiles(desktopPath, "*.lnk");
			var appFilesAll = Directory.GetFiles(allUserDesktopPath, "*.lnk");

			// The user's desktop is searched first, so a match there wins over one on the
			// all-users desktop.
			if (appFiles != null && appFiles.Length > 0)
			{
				foreach (var app in appFiles)
				{
					String appPath = "";

					WshShell shell = new WshShell();
					IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(app);
					appPath = shortcut.TargetPath;
					// The match is a substring test on the .lnk file's own name.
					if (Path.GetFileName(app).IndexOf(linkName) >= 0)
					{
						// Cuts the target at its last backslash, so C:\Apps\Tool\tool.exe gives
						// C:\Apps\Tool, and a target with no backslash gives an empty string.
						appPath = appPath.Substring(0, Math.Max(0, appPath.LastIndexOf("\\")));
						return appPath;
					}
				}
			}
			if (appFiles != null && appFilesAll.Length > 0)
			{
				foreach (var app in appFilesAll)
				{
					String appPath = "";

					WshShell shell = new WshShell();
					IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(app);
					appPath = shortcut.TargetPath;
					// An empty linkName matches the first shortcut found, because IndexOf of an
					// empty string returns 0.
					if (Path.GetFileName(app).IndexOf(linkName) >= 0)
					{
						appPath = appPath.Substring(0, Math.Max(0, appPath.LastIndexOf("\\")));
						return appPath;
					}
				}
			}
			// This empty string is returned when no shortcut name matches.
			return folderPath;
			
		}
	}
}
