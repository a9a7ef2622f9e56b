/*
 * Configures log4net in code, with no config file, and writes messages at three levels through one
 * rolling file appender. The logger is built once by the static field initializer, before the
 * first WriteLog call runs.
 */
using log4net;
using log4net.Appender;
using log4net.Layout;
using System;
using System.IO;
using System.Text;

namespace EltaRia.Core
{
    /// <summary>
    /// 日志级别
    /// </summary>
    public enum LogLevel
    {
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// 日志，按天写入程序目录下的 log 文件夹
    /// </summary>
    public static class LogHelper
    {
        private static readonly ILog log = CreateLog();

        private static ILog CreateLog()
        {
            var layout = new PatternLayout("%date [%thread] %-5level %message%newline");
            layout.ActivateOptions();
            // File holds only the folder path ending in a separator. With StaticLogFileName off,
            // the date pattern supplies the file name, giving one file per day named like
            // yyyyMMdd.log. MinimalLock opens the file only for each write, so other processes can
            // read it between writes.
            var appender = new RollingFileAppender
            {
                File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log") + Path.DirectorySeparatorChar,
                AppendToFile = true,
                StaticLogFileName = false,
                RollingStyle = RollingFileAppender.RollingMode.Date,
                DatePattern = "yyyyMMdd'.log'",
                Encoding = Encoding.UTF8,
                LockingModel = new FileAppender.MinimalLock(),
                Layout = layout
            };
            appender.ActivateOptions();
            // Configures the repository tied to this assembly rather than the default one.
            log4net.Config.BasicConfigurator.Configure(LogManager.GetRepository(typeof(LogHelper).Assembly), appender);
            return LogManager.GetLogger(typeof(LogHelper));
        }

        public static void WriteLog(LogLevel level, string message)
        {
            switch (level)
            {
                case LogLevel.Error:
                    log.Error(message);
                    break;
                case LogLevel.Warning:
                    log.Warn(message);
                    break;
                // Info, and any other value, is logged at info level.
                default:
                    log.Info(message);
                    break;
            }
        }
    }
}
