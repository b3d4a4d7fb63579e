/*
 * Checks the logback helpers on one XML configuration and the log4net file logger setup. The
 * logback document has appenders with and without a file, one with a rolling pattern, and appender
 * references from root and from a named logger, so path listing, per-logger mapping and path
 * rewriting each meet the cases they must skip.
 */
using System;
using System.IO;
using System.Xml;
using Belveza.Diagnostics.Loggers;
using Belveza.Diagnostics.Loggers.Log4net;
using Xunit;

namespace Loggers.Tests
{
    public class LogbackAndLog4NetTests
    {
        private const string Logback =
            "<configuration>" +
            "<appender name='FILE'><file>logs/app/server.log</file>" +
            "<rollingPolicy><fileNamePattern>logs/app/server.%d.log</fileNamePattern></rollingPolicy></appender>" +
            "<appender name='AUDIT'><file>Logs/App/audit.log</file></appender>" +
            "<appender name='PLAIN'><file>plain.log</file></appender>" +
            "<appender name='CON' />" +
            "<logger name='audit'><appender-ref ref='AUDIT' /></logger>" +
            "<root><appender-ref ref='FILE' /><appender-ref ref='CON' /></root>" +
            "</configuration>";

        private static string WriteLogback()
        {
            string file = Path.Combine(Path.GetTempPath(), "logback-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, Logback);
            return file;
        }

        [Fact]
        public void LogbackPathsAreListedPerFolderAndPerLogger()
        {
            string file = WriteLogback();

            // The two folders differ only in case yet give one entry, with backslash separators;
            // plain.log has no folder and CON has no file, so neither adds a path.
            Assert.Equal(new[] { @"logs\app" }, LogbackUtils.GetLogPaths(file));
            var paths = LogbackUtils.GetLoggerFilePaths(file);
            // Root appears under the key ROOT with its FILE path; its CON reference has no file
            // and adds nothing.
            Assert.Equal(2, paths.Count);
            Assert.Equal(@"logs\app\server.log", paths["ROOT"]);
            Assert.Equal(@"Logs\App\audit.log", paths["audit"]);
        }

        [Fact]
        public void SetLogPathMovesFilesAndRollingPatterns()
        {
            string file = WriteLogback();

            LogbackUtils.SetLogPath(file, "/var/log/new");

            var doc = new XmlDocument();
            doc.Load(file);
            Assert.Equal("/var/log/new/server.log", doc.SelectSingleNode("//appender[@name='FILE']/file").InnerText);
            Assert.Equal("/var/log/new/server.%d.log", doc.SelectSingleNode("//fileNamePattern").InnerText);
            // An appender file without a folder is left as it is.
            Assert.Equal("plain.log", doc.SelectSingleNode("//appender[@name='PLAIN']/file").InnerText);
        }

        [Fact]
        public void SetupFileLoggerWritesTheLogFile()
        {
            string path = Path.Combine(Path.GetTempPath(), "log4net-" + Guid.NewGuid().ToString("N") + ".log");

            var log = Log4NetUtils.SetupFileLogger(path, "Loggers.Tests");
            log.Debug("hello file");

            Assert.Contains(path, Log4NetUtils.GetLogFileNames());
            // FileShare.ReadWrite lets the read go ahead even if the logger still holds the file
            // open.
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Contains("DEBUG Loggers.Tests - hello file", reader.ReadToEnd());
        }
    }
}
