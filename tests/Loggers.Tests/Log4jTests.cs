/*
 * Exercises the log4j properties support: a settings file is parsed into loggers and appenders,
 * edited through that object model and written back, and helper routines set or read the log file
 * path and collect log files on disk. Each test writes its input into its own new temp folder from
 * TempDir, so tests never share files. Several tests read the saved file back with FromFile, so
 * each check covers both the in-memory model and the round trip through the written text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Belveza.Diagnostics.Loggers.Log4j;
using Xunit;

namespace Loggers.Tests
{
    public class Log4jTests
    {
        /// <summary>
        /// Sample configuration with a '#' comment, a '!' comment and a blank line; the first test
        /// checks that these stay in place after a save, and the SetLogFilePathLevel test expects
        /// the .bak copy to equal this text exactly.
        /// </summary>
        private const string Props =
            "# root logger\n" +
            "log4j.rootLogger=INFO, FI\n" +
            "\n" +
            "! file appender\n" +
            "log4j.appender.FI=org.apache.log4j.RollingFileAppender\n" +
            "log4j.appender.FI.layout.ConversionPattern=%d %-5p %m%n\n" +
            "log4j.logger.app.db=DEBUG\n" +
            "log4j.logger.app.web=WARN\n";

        private static string TempDir()
        {
            // A new GUID in the folder name keeps tests that run in parallel from writing into the
            // same directory.
            string dir = Path.Combine(Path.GetTempPath(), "loggers-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string WriteProps(string text)
        {
            string file = Path.Combine(TempDir(), "log4j.properties");
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void SettingsFileIsReadEditedAndSavedKeepingComments()
        {
            string file = WriteProps(Props);
            var stf = Log4jSettingsFile.FromFile(file);
            // The edits cover each kind of change: a level on an existing logger, a new logger, a
            // changed appender property, a new appender with its own property and a new appender
            // list on rootLogger.
            stf.Loggers.GetByName("app.db").Level = Log4jLogLevel.TRACE;
            stf.Loggers.Add(new Log4jLogger { Name = "app.mail", Level = Log4jLogLevel.ERROR });
            stf.Appenders.GetByName("FI").Properties.GetByName("layout.ConversionPattern").Value = "%m%n";
            var console = new Log4jAppender { Name = "CON", ClassName = "org.apache.log4j.ConsoleAppender" };
            console.Properties.Add(new Log4jAppenderProperty { Name = "Target", Value = "System.out" });
            stf.Appenders.Add(console);
            stf.Loggers.GetByName("rootLogger").AppenderNames = new[] { "FI", "CON" };
            stf.SavePropertiesFile(file);
            // Saving twice over the same file checks that a second save does not write the new CON
            // appender's lines again; the Single assertion on the Target line depends on it.
            stf.SavePropertiesFile(file);

            string text = File.ReadAllText(file);
            // The root level is expected back in lower case (info), with the existing comment
            // lines still ahead of it; carriage returns are stripped so the check holds for either
            // line ending.
            Assert.StartsWith("# root logger\nlog4j.rootLogger=info, FI, CON\n\n! file appender\n", text.Replace("\r", ""));
            Assert.Single(text.Split('\n'), l => l.StartsWith("log4j.appender.CON.Target"));
            var again = Log4jSettingsFile.FromFile(file);
            Assert.Equal(Log4jLogLevel.TRACE, again.Loggers.GetByName("app.db").Level);
            Assert.Equal(Log4jLogLevel.WARN, again.Loggers.GetByName("app.web").Level);
            Assert.Equal(Log4jLogLevel.ERROR, again.Loggers.GetByName("app.mail").Level);
            Assert.Equal("%m%n", again.Appenders.GetByName("FI").Properties.GetByName("layout.ConversionPattern").Value);
            Assert.Equal("org.apache.log4j.ConsoleAppender", again.Appenders.GetByName("CON").ClassName);
            Assert.Equal("System.out", again.Appenders.GetByName("CON").Properties.GetByName("Target").Value);
        }

        [Fact]
        public void PropertiesSyntaxIsParsedAndWrittenBack()
        {
            string text =
                "log4j.rootLogger : WARN, FI\n" +
                "log4j.appender.FI org.apache.log4j.FileAppender\n" +
                "log4j.appender.FI.layout.ConversionPattern = %d \\\n" +
                "    %m%n\n" +
                "log4j.appender.FI.Dir=C:\\\\logs\\\\M\\u00fcller\n" +
                "log4j.appender.FI.Hash\\=Key=\\ lead\n";
            var stf = Log4jSettingsFile.FromStream(new MemoryStream(Encoding.ASCII.GetBytes(text)));
            string file = Path.Combine(TempDir(), "x.properties");
            stf.SavePropertiesFile(file);

            // The same assertions run against the parsed model and against the file it was saved
            // to, so the writer must escape these values again for them to read back unchanged.
            foreach (var read in new[] { stf, Log4jSettingsFile.FromFile(file) })
            {
                Assert.Equal(Log4jLogLevel.WARN, read.Loggers.GetByName("rootLogger").Level);
                var fi = read.Appenders.GetByName("FI");
                Assert.Equal("org.apache.log4j.FileAppender", fi.ClassName);
                Assert.Equal("%d %m%n", fi.Properties.GetByName("layout.ConversionPattern").Value);
                Assert.Equal("C:\\logs\\M\u00fcller", fi.Properties.GetByName("Dir").Value);
                Assert.Equal(" lead", fi.Properties.GetByName("Hash=Key").Value);
            }
        }

        [Fact]
        public void SetLogFilePathLevelAddsTheFileAndGetLogFilePathReadsIt()
        {
            string file = WriteProps(Props);
            // The checks below expect the backslashes stored as forward slashes, the root level
            // changed to WARN and the original text kept in file + ".bak".
            Log4jUtils.SetLogFilePathLevel(file, @"C:\logs\server.log", Log4jLogLevel.WARN, true);

            Assert.Equal("C:/logs/server.log", Log4jUtils.GetLogFilePath(file));
            Assert.Equal(Log4jLogLevel.WARN, Log4jSettingsFile.FromFile(file).Loggers.GetByName("rootLogger").Level);
            Assert.Equal(Props, File.ReadAllText(file + ".bak"));
        }

        [Fact]
        public void SetLogFilePathLevelThrowsWithoutRootLoggerOrAppenderAndLeavesTheFile()
        {
            string noRoot = WriteProps("log4j.appender.FI=x\n");
            // Assert.Throws matches the exact type Exception, not a subclass, and the message
            // names what is missing.
            var ex = Assert.Throws<Exception>(() => Log4jUtils.SetLogFilePathLevel(noRoot, "a.log", null, false));
            Assert.Equal("Cannot find rootLogger definition", ex.Message);

            string noAppender = WriteProps("log4j.rootLogger=INFO, R\n");
            ex = Assert.Throws<Exception>(() => Log4jUtils.SetLogFilePathLevel(noAppender, "a.log", Log4jLogLevel.DEBUG, false));
            Assert.Equal("Cannot find appender R", ex.Message);
            // The failed call must leave the file exactly as written.
            Assert.Equal("log4j.rootLogger=INFO, R\n", File.ReadAllText(noAppender));
        }

        [Fact]
        public void GetLogFilesGroupsRotatedAndDatedCopiesAsVersions()
        {
            string dir = TempDir();
            // A current log, a numbered rotation, a copy with a date suffix, a log with a date
            // inside its name, and a .txt file that must not be listed.
            foreach (string name in new[] { "app.log", "app.log.1", "app.log.2024-01-14", "other-2024-01-15.log", "notes.txt" })
                File.WriteAllText(Path.Combine(dir, name), name);

            var files = Log4jUtils.GetLogFiles(dir, false).OrderBy(f => f.Name).ToArray();

            // The name with a date inside it is expected to be grouped under other.log with the
            // date part removed, and notes.txt does not appear at all.
            Assert.Equal(new[] { "app.log", "other.log" }, files.Select(f => f.Name));
            Assert.Equal(new[] { "app.log.1", "app.log.2024-01-14" }, files[0].Versions.Select(v => v.Name).OrderBy(n => n));
            Assert.Equal("other-2024-01-15.log", Assert.Single(files[1].Versions).Name);
            // A dated version maps back to the full path of its base log.
            Assert.Equal(Path.Combine(dir, "app.log"), Log4jUtils.GetNormalizedLogFileName(Path.Combine(dir, "app.log.2024-01-14")));
        }

        [Fact]
        public void SyncLogFileListDropsFilesAndVersionsTheLastScanDidNotSee()
        {
            string dir = TempDir();
            foreach (string name in new[] { "app.log", "app.log.1", "old.log" })
                File.WriteAllText(Path.Combine(dir, name), name);
            // The first scan builds the list; the second scan passes that list with a new cycle
            // id, which SyncLogFileList then uses to drop whatever that scan did not see.
            var list = Log4jUtils.GetLogFiles(dir, false).ToList();
            File.Delete(Path.Combine(dir, "app.log.1"));
            File.Delete(Path.Combine(dir, "old.log"));
            Guid cycle = Guid.NewGuid();

            Log4jUtils.GetLogFiles(dir, false, list, cycle);
            Log4jUtils.SyncLogFileList(list, cycle);

            Assert.Equal("app.log", Assert.Single(list).Name);
            // Since app.log.1 was deleted, its version is dropped as well as the whole old.log
            // entry.
            Assert.Empty(list[0].Versions);
        }
    }
}
