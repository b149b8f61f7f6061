/*
 * Static log4net facade for the library. The static constructor sets up a file appender once, and
 * each call logs through a logger named after the module it is given.
 */
using System;
using System.IO;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace DALREMEX
{
    /// <summary>
    /// The library's log, through log4net: one logger per module, written to log\DALREMEX.log
    /// beside the assembly unless the host has configured log4net itself.
    /// </summary>
    public static class Logger
    {
        static Logger()
        {
            var repository = LogManager.GetRepository(typeof(Logger).Assembly);
            // If the host has already configured this assembly's repository, that setup is kept
            // and nothing is added here.
            if (!repository.Configured)
            {
                var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
                layout.ActivateOptions();
                // Appends UTF-8 lines under the application base folder. MinimalLock holds the
                // file only while writing, so other processes can write to the same file.
                var appender = new FileAppender
                {
                    File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log", "DALREMEX.log"),
                    AppendToFile = true,
                    Encoding = Encoding.UTF8,
                    LockingModel = new FileAppender.MinimalLock(),
                    Layout = layout
                };
                appender.ActivateOptions();
                BasicConfigurator.Configure(repository, appender);
            }
        }

        private static ILog Log(string module)
        {
            // Loggers come from this assembly's repository, so they use the appender set up above;
            // log4net returns the same logger when a name is repeated.
            return LogManager.GetLogger(typeof(Logger).Assembly, module);
        }

        public static void Info(string msg, string module)
        {
            Log(module).Info(msg);
        }

        public static void Warning(string msg, string module)
        {
            Log(module).Warn(msg);
        }

        public static void Error(string msg, string module)
        {
            Log(module).Error(msg);
        }

        public static void Error(Exception ex, string module)
        {
            Log(module).Error(ex.Message, ex);
        }
    }
}
