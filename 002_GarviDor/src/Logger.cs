/*
 * Appends timestamped lines to daily text files in a Logs folder beside the application, one file
 * per level and day, such as info-yyyy-MM-dd.txt or error-yyyy-MM-dd.txt. The public info and
 * error methods only choose the level prefix and forward to one of two private writers. Each
 * writer creates the folder if needed, opens the file for appending, writes one entry and closes
 * the file again.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace GarviDor
{
    /// <summary>
    /// 日志记录,info与error日志
    /// </summary>
    class Logger
    {
        /// <summary>
        /// Used as the file name prefix that keeps info and error entries in separate files.
        /// </summary>
        private static string INFO = "info";
        private static string ERROR = "error";
        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="type">日志类型</param>
        /// <param name="text">日志内容</param>
        private static void createDirAndWriteLine(string type, string text)
        {
            // Roots the log folder at Application.StartupPath, while the exception overload uses
            // the AppDomain base directory; both write to the same Logs folder only when those two
            // paths agree.
            string tempLogPath = Application.StartupPath;
            tempLogPath = Path.Combine(tempLogPath, "Logs\\");
            if (!Directory.Exists(tempLogPath))
            {
                Directory.CreateDirectory(tempLogPath);
            }
            // The date in the file name starts a new file each day; each line carries its own full
            // timestamp.
            string fileName = type+"-"+DateTime.Now.ToString("yyyy-MM-dd");
            // AppendText creates the file when it is missing and otherwise writes at its end; the
            // using block closes it after this one line.
            using (StreamWriter file = File.AppendText(Path.Combine(tempLogPath, string.Format("{0}.txt", fileName))))
            {
                var dt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                file.WriteLine(dt + " - " + text);
                file.Close();
            }
        }

        /// <summary>
        /// 带异常的日志
        /// </summary>
        /// <param name="type">日志类型</param>
        /// <param name="text">日志内容</param>
        /// <param name="ex">异常</param>
        private static void createDirAndWriteLine(string type, string text, Exception ex)
        {
            string tempLogPath = AppDomain.CurrentDomain.BaseDirectory;
            tempLogPath = Path.Combine(tempLogPath, "Logs\\");
            if (!Directory.Exists(tempLogPath))
            {
                Directory.CreateDirectory(tempLogPath);
            }
            string fileName = type + "-" + DateTime.Now.ToString("yyyy-MM-dd");
            using (StreamWriter file = File.AppendText(Path.Combine(tempLogPath, string.Format("{0}.txt", fileName))))
            {
                var dt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // Entry layout: timestamp, text, exception source, throwing method and message
                // separated by spaces, then the trimmed stack trace on the next line. Unlike the
                // plain overload, there is no " - " after the timestamp.
                string ss = dt + " " + text + " " + ex.Source + " " + ex.TargetSite + " " + ex.Message + "\n" + ex.StackTrace.Trim();
                file.WriteLine(ss);
                file.Close();
            }
        }

        /// <summary>
        /// 写INFO日志
        /// </summary>
        /// <param name="text">日志内容</param>
        public static void info(string text)
        {
            createDirAndWriteLine(INFO, text);
        }

        /// <summary>
        /// 写INFO带异常日志
        /// </summary>
        /// <param name="text">日志内容</param>
        /// <param name="ex">异常</param>
        public static void info(string text, Exception ex)
        {
            createDirAndWriteLine(INFO, text, ex);
        }

        /// <summary>
        /// 写Error日志
        /// </summary>
        /// <param name="text">日志内容</param>
        public static void error(string text)
        {
            createDirAndWriteLine(ERROR, text);
        }
        /// <summary>
        /// 写Error带异常日志
        /// </summary>
        /// <param name="text">日志内容</param>
        /// <param name="ex">异常</param>
        public static void error(string text, Exception ex)
        {
            createDirAndWriteLine(ERROR, text, ex);
        }
    }
}
