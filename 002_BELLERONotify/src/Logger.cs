/*
 * Sets up log4net once, on demand, and hands out the shared BELLERO.Notify logger. The first
 * getLogger call runs Init, which adds a size-rolling log file in the system temp path unless that
 * logger already has appenders of its own.
 */
namespace BELLERO.Notify
{
    using log4net.Appender;
    using log4net.Config;
    using log4net.Core;
    using log4net.Layout;
    using log4net.Repository.Hierarchy;
    using System;
    using System.IO;

    public static class Logger
    {
        private static log4net.ILog iLog;
        private static bool isConfigured = false;
        public static readonly string upgradeLogFilename = "BELLERO.Notify.log";

        /// <summary>
        /// isConfigured makes later calls return at once, so every caller gets the same ILog.
        /// </summary>
        private static void Init()
        {
            if (isConfigured)
            {
                return;
            }

            string name = "BELLERO.Notify";
            log4net.Repository.Hierarchy.Logger d = (log4net.Repository.Hierarchy.Logger)log4net.LogManager.GetRepository().GetLogger(name);
            log4net.LogManager.GetRepository().GetLogger(name);
            if (d.Appenders.Count == 0)
            {

                string trg = Path.Combine(Path.GetTempPath(), upgradeLogFilename);
                RollingFileAppender test2 = new RollingFileAppender();
                test2.Name = "UpgradeLogAppender";
                test2.File = trg;
                test2.StaticLogFileName = true;
                test2.AppendToFile = true;
                test2.RollingStyle = RollingFileAppender.RollingMode.Size;
                // Rolls at 1MB and keeps three backups, so at most four files exist;
                // PreserveLogFileNameExtension keeps .log at the end of each backup name.
                test2.MaxSizeRollBackups = 3;
                test2.MaximumFileSize = "1MB";
                test2.PreserveLogFileNameExtension = true;
                PatternLayout patternLayout = new PatternLayout();
                patternLayout.ConversionPattern = "%date [%thread] %-5level - %message%newline";
                test2.Layout = patternLayout;
                patternLayout.ActivateOptions();
                test2.ActivateOptions();
                // BasicConfigurator attaches the appender to the root logger, so every logger in
                // the default repository writes to this file.
                System.Collections.ICollection test = log4net.Config.BasicConfigurator.Configure(test2);
            }

            iLog = log4net.LogManager.GetLogger(name);
            isConfigured = true;
            iLog.Info("Starting logger BELLERO.Notify – " + DateTime.Now.ToString("g"));
        }

        public static log4net.ILog getLogger()
        {
            if (!isConfigured)
            {
                Init();
            }

            return iLog;
        }
    }
}
