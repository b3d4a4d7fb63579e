/*
 * Reads and sets up log4net logging through the default repository, which both methods cast to
 * Hierarchy. GetLogFileNames walks the root logger and each current logger and collects the file
 * paths of their file-based appenders. SetupConsoleLogger hands setup to log4net's basic
 * configurator. SetupFileLogger builds a rolling file appender by hand, attaches it to the root or
 * a named logger at Debug level and marks the repository configured, so GetLogFileNames can later
 * report its path.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using log4net.Util;
using System.IO;
using System.Collections.Generic;
using log4net.Filter;
using log4net.Core;

namespace Belveza.Diagnostics.Loggers.Log4net
{
    /// <summary>
    /// Utility methods for working with <a href="https://logging.apache.org/log4net/">Log4Net</a>
    /// </summary>
    public static class Log4NetUtils
    {
        /// <summary>
        /// Gets a list of the file names of log files currently used by Log4Net
        /// </summary>
        /// <returns>A <see cref="List&lt;string&gt;"/> with the file names of logs currently used by Log4Net</returns>
        public static List<string> GetLogFileNames()
        {
            var logFileNames = new List<string>();

            var hierarchy = (Hierarchy)LogManager.GetRepository();

            var rootLogger = hierarchy.Root;
            // Add appenders on root
            var loggers = new List<ILogger>();
            // The root logger goes in first, so its file paths lead the result.
            loggers.Add(rootLogger);
            loggers.AddRange(hierarchy.GetCurrentLoggers());

            foreach (var item in loggers)
            {
                var logger = item as Logger;

                foreach (var appender in logger.Appenders)
                {
                    // This test also matches subclasses such as RollingFileAppender; an appender
                    // shared by several loggers adds its path once per logger, since the list is
                    // not deduplicated.
                    if (appender is FileAppender)
                    {
                        var fileAppender = (FileAppender)appender;
                        // Appenders with no file set are skipped.
                        if(!string.IsNullOrEmpty(fileAppender.File))
                            logFileNames.Add(fileAppender.File);
                    }
                }
            }

            return logFileNames;
        }

        public static void SetupConsoleLogger()
        {
            BasicConfigurator.Configure();
        }

        public static ILog SetupFileLogger(string logFilePath, string loggerName, string maxFileSize = "100MB", LogRotateOptions rotateOptions = LogRotateOptions.Size)
        {
            
            var patternLayout = new PatternLayout();

            patternLayout.ConversionPattern = "%date [%thread] %-5level %logger - %message%newline";
            // ActivateOptions runs only after the properties are set, because log4net components
            // apply their settings there.
            patternLayout.ActivateOptions();

            RollingFileAppender roller = new RollingFileAppender();
            roller.AppendToFile = true;
            roller.File = logFilePath;
            roller.Layout = patternLayout;
            roller.MaximumFileSize = maxFileSize;
            

            // Size keeps up to 5 rolled files and Daily or Hourly roll by date keeping up to 30;
            // any other option leaves the appender's default rolling style and backup count.
            if (rotateOptions == LogRotateOptions.Size)
            {
                roller.MaxSizeRollBackups = 5;
                roller.RollingStyle = RollingFileAppender.RollingMode.Size;
            }
            else if(rotateOptions == LogRotateOptions.Daily || rotateOptions == LogRotateOptions.Hourly)
            {
                roller.RollingStyle = RollingFileAppender.RollingMode.Date;
                roller.MaxSizeRollBackups = 30;

                if (rotateOptions == LogRotateOptions.Daily)
                {
                    // Rolled files take the log path plus a suffix made of a dot, the date and
                    // ".txt".
                    roller.DatePattern = "'.'yyyy-MM-dd'.txt'";
                }
                else if (rotateOptions == LogRotateOptions.Hourly)
                {
                    roller.DatePattern = "'.'yyyy-MM-dd-HH'.txt'";
                }
            }
            

            // The live file keeps the exact logFilePath name; only rolled copies get the date or
            // number suffix.
            roller.StaticLogFileName = true;
            roller.ActivateOptions();

            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();

            Logger logger = null;
            ILog iLogger = null;
            // Null, empty or "ROOT" in any case selects the root logger, and iLogger then stays
            // null, so null is what gets returned.
            if (string.IsNullOrEmpty(loggerName) || string.Compare(loggerName, "ROOT", true) == 0)
            {
                logger = hierarchy.Root;
            }
            else
            {
                iLogger = LogManager.GetLogger(loggerName);
                logger = (Logger)iLogger.Logger;
            }
            logger.AddAppender(roller);
            // The level is looked up by name in the hierarchy's level map.
            logger.Level = logger.Hierarchy.LevelMap["Debug"];
            // The repository is flagged as configured here directly, since no configurator is
            // called on this path.
            logger.Repository.Configured = true;

            return iLogger;
        }
    }
}
