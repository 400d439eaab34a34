/*
 * Sets up file logging and a per-user data folder. CommonApplicationData builds its path once and
 * creates the folder on every read if it is missing. Logger_Initialize attaches one size-rolling
 * file appender to the log4net root.
 */
namespace ZalnoRen.Helper
{
    using System;
    using System.IO;
    using System.Reflection;

    using log4net;
    using log4net.Appender;
    using log4net.Core;
    using log4net.Layout;

    public static class CLogger
    {
        private static string m_CommonApplicationData = string.Empty;

        /// <summary>
        /// The path is the user's ApplicationData folder, then a fixed vendor folder, then the
        /// executing assembly's name; an empty cached value means it has not been computed yet.
        /// </summary>
        public static string CommonApplicationData
        {
            get
            {
                if (m_CommonApplicationData.Length == 0)
                {
                    string strAssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                    m_CommonApplicationData = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Example Vendor"), strAssemblyName);
                }
                // This check runs on every read, not only the first, so a folder deleted while the
                // app runs is created again.
                if (!Directory.Exists(m_CommonApplicationData))
                    Directory.CreateDirectory(m_CommonApplicationData);
                return m_CommonApplicationData;
            }
        }

        /// <summary>
        /// The level filters twice, at the repository and at the appender, so nothing below it is
        /// written.
        /// </summary>
        public static void Logger_Initialize(Level loggingLevel, string loggingFile)
        {
            log4net.LogManager.GetRepository().Threshold = loggingLevel;
            RollingFileAppender objRollingLogFileAppender = new RollingFileAppender();
            String sLogConversionPattern = "[%level] %date{yyyy-MM-dd HH:mm:ss}%newline\t\t%logger (%line) - %message%newline";

            objRollingLogFileAppender.Layout = new PatternLayout(sLogConversionPattern);
            objRollingLogFileAppender.File = loggingFile;
            // Each file grows to 1 MiB (1,048,576 bytes) before rolling, and 10 backups are kept.
            objRollingLogFileAppender.MaxFileSize = 1024L * 1024L;
            objRollingLogFileAppender.MaxSizeRollBackups = 10;
            objRollingLogFileAppender.RollingStyle = RollingFileAppender.RollingMode.Size;
            objRollingLogFileAppender.Threshold = loggingLevel;
            objRollingLogFileAppender.ImmediateFlush = true;
            // ActivateOptions must run after every property is set and before Configure, or the
            // settings are not applied.
            objRollingLogFileAppender.ActivateOptions();

            log4net.Config.BasicConfigurator.Configure(objRollingLogFileAppender);
        }
    }
}
