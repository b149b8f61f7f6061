/*
 * Downloads the update package into the program folder and ends running processes by name.
 * Download forwards the WebClient's progress and completion events to the two handler properties,
 * so both must be set before Download is called.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace GarviDor
{
    /// <summary>
    /// 下载更新包，关闭进程
    /// </summary>
    public class Update
    {
        public AsyncCompletedEventHandler DownloadFileCompleted { get; set; }
        public DownloadProgressChangedEventHandler DownloadProgressChanged { get; set; }

        /// <summary>
        /// 下载更新包到 程序目录\包名.zip
        /// </summary>
        /// <param name="param">url:更新包地址</param>
        public void Download(dynamic param)
        {
            // The package path is used both as the download target and as the UserState, which
            // completion handlers receive in e.UserState.
            string packPath = Application.StartupPath + @"\" + Properties.Resources.packName + ".zip";
            WebClient client = new WebClient();
            client.DownloadProgressChanged += (sender, e) => DownloadProgressChanged(sender, e);
            client.DownloadFileCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    //下载出错时不带 UserState，按下载失败处理
                    Logger.error("下载失败：" + e.Error.Message);
                    // On error the event args are rebuilt with a null UserState, so the handler
                    // gets no package path for a failed download.
                    e = new AsyncCompletedEventArgs(e.Error, e.Cancelled, null);
                }
                DownloadFileCompleted(sender, e);
            };
            Logger.info("下载地址：" + param.url);
            client.DownloadFileAsync(new Uri((string)param.url), packPath, packPath);
        }

        /// <summary>
        /// 关闭进程
        /// </summary>
        /// <param name="name">进程名，可带 .exe</param>
        public static void CloseProcess(string name)
        {
            // GetProcessesByName takes a name without its extension, so "app.exe" matches
            // processes named "app". Each one is killed and awaited before the next.
            foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(name)))
            {
                Logger.info("关闭进程：" + p.Id + " " + name);
                p.Kill();
                p.WaitForExit();
            }
        }
    }
}
