/*
 * Tests configuration helpers used without the UI: building and unpacking config zips, repointing
 * Eclipse user libraries into a lib folder, overriding side bar settings from a dictionary, and
 * reading the bundled developer links. xUnit creates a new instance for each test. Each test
 * therefore gets its own temp folder, made in the constructor and deleted with all its contents in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using Belveza.Ftp4Elo.Configuration;
using Belveza.Ftp4Elo.Configuration.SideBar;
using Belveza.Runtime.InteropServices.Java.Configuration;
using Xunit;

namespace Configuration.Tests
{
    public class ConfigurationToolsTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "cfgtests_" + Guid.NewGuid().ToString("N"));

        public ConfigurationToolsTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// Writes text under this test's folder, creating parent folders, and returns the full
        /// path.
        /// </summary>
        private string write(string relative, string text)
        {
            string path = Path.Combine(m_dir, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ConfigZipKeepsTheTreeAndUnzipsWithItsRootDir()
        {
            write("conf/server.xml", "<ServerConfig/>");
            write("conf/queries/q.sql", "SELECT 1");
            // The target zip sits inside the folder being zipped and already holds plain text. The
            // entry list below shows it is not packed into itself, and opening it shows the old
            // content was replaced.
            string zip = Path.Combine(m_dir, "conf", "export.zip");
            File.WriteAllText(zip, "old");
            ZipConfigStore.Build(Path.Combine(m_dir, "conf"), zip, null);

            ZipUtils zu = new ZipUtils();
            using (ZipArchive a = ZipFile.OpenRead(zip))
                Assert.Equal(new[] { "queries/q.sql", "server.xml" }, a.Entries.Select(e => e.FullName).OrderBy(n => n));
            // server.xml is a root file rather than a folder, so queries is the only root dir;
            // this zip is not auto-updatable.
            Assert.Equal(new List<string> { "queries" }, zu.GetZipRootDirs(zip));
            Assert.False(zu.IsAutoUpdatable(zip));

            string target = Path.Combine(m_dir, "out");
            zu.UnzipFile(zip, target);
            // Unzipping twice into the same folder must overwrite the files without throwing.
            zu.UnzipFile(zip, target);
            Assert.Equal("SELECT 1", File.ReadAllText(Path.Combine(target, "queries", "q.sql")));

            // A log file still open for writing is zipped by name when sharing ReadWrite.
            string log = write("logs/server.log", "line1");
            using (FileStream open = new FileStream(log, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            {
                zu.FileShareMode = FileShare.ReadWrite;
                // Files given by full path are stored by file name alone, so logs.zip has no root
                // dirs. With UpdateInstaller.exe at its root, IsAutoUpdatable is true.
                zu.ProcessFiles(new[] { log, write("UpdateInstaller.exe", "x") }, Path.Combine(m_dir, "logs.zip"), null);
            }
            Assert.Empty(zu.GetZipRootDirs(Path.Combine(m_dir, "logs.zip")));
            Assert.True(zu.IsAutoUpdatable(Path.Combine(m_dir, "logs.zip")));
        }

        [Fact]
        public void EclipseLibrariesAreRepointedIntoTheLibFolder()
        {
            string ws = Path.Combine(m_dir, "ws");
            string lib = Path.Combine(m_dir, "lib");
            write("lib/a.jar", "");
            write("lib/c.jar", "");
            // USED lists a.jar and b.jar under C:/old/lib, but only a.jar exists in lib. No
            // .classpath references UNUSED.
            string prefs = write("ws/.metadata/.plugins/org.eclipse.core.runtime/.settings/org.eclipse.jdt.core.prefs",
                "eclipse.preferences.version=1\n" +
                "org.eclipse.jdt.core.userLibrary.USED=<?xml version\\=\"1.0\" encoding\\=\"UTF-8\"?>\\r\\n<userlibrary systemlibrary\\=\"false\" version\\=\"2\">\\r\\n\\t<archive path\\=\"C\\:/old/lib/a.jar\"/>\\r\\n\\t<archive path\\=\"C\\:/old/lib/b.jar\"/>\\r\\n</userlibrary>\\r\\n\n" +
                "org.eclipse.jdt.core.userLibrary.UNUSED=<?xml version\\=\"1.0\" encoding\\=\"UTF-8\"?>\\r\\n<userlibrary systemlibrary\\=\"false\" version\\=\"2\"/>\n");
            // c.jar exists in lib and d.jar does not, so only the c.jar entry is expected to move.
            string classpath = write("ws/proj/.classpath",
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><classpath>" +
                "<classpathentry kind=\"con\" path=\"org.eclipse.jdt.USER_LIBRARY/USED\"/>" +
                "<classpathentry kind=\"lib\" path=\"D:/other/c.jar\"/>" +
                "<classpathentry kind=\"lib\" path=\"D:/other/d.jar\"/></classpath>");
            Assert.True(EclipseLibraryAdjuster.IsEclipseWorkspace(ws));
            Assert.False(EclipseLibraryAdjuster.IsEclipseWorkspace(lib));

            EclipseLibraryAdjuster adjuster = new EclipseLibraryAdjuster();
            adjuster.AdjustLibraries(ws, lib, true);

            // Expected paths use the full lib path with forward slashes.
            string libUri = Path.GetFullPath(lib).Replace('\\', '/');
            var used = adjuster.AllLibraries["USED"];
            // USED keeps its references and is not removed. b.jar is missing, yet both archives
            // are still pointed into lib.
            Assert.True(used.HasReferences && used.HasMissingFiles && !used.Removed);
            Assert.True(adjuster.AllLibraries["UNUSED"].Removed);

            var values = JavaPropertiesFile.FromFile(prefs).Entries.OfType<JavaPropertiesFile.JavaPropertyValue>().ToDictionary(v => v.Name, v => v.Value);
            Assert.False(values.ContainsKey("org.eclipse.jdt.core.userLibrary.UNUSED"));
            XmlDocument userLib = new XmlDocument();
            userLib.LoadXml(values["org.eclipse.jdt.core.userLibrary.USED"]);
            Assert.Equal(new[] { libUri + "/a.jar", libUri + "/b.jar" },
                userLib.SelectNodes("//archive/@path").Cast<XmlAttribute>().Select(a => a.Value));

            XmlDocument cp = new XmlDocument();
            cp.Load(classpath);
            Assert.Equal(new[] { "org.eclipse.jdt.USER_LIBRARY/USED", libUri + "/c.jar", "D:/other/d.jar" },
                cp.SelectNodes("//classpathentry/@path").Cast<XmlAttribute>().Select(a => a.Value));
        }

        [Fact]
        public void SideBarProfileOverrideSetsTheMatchingSettings()
        {
            SideBarProfile profile = new SideBarProfile();
            List<string> overridden = profile.Override(new Dictionary<string, string>
            {
                { "MaxFileSize", "50" }, { "Watchers", "bmd,generic,rest" }, { "useesearch", "true" }, { "NoSuchSetting", "1" }
            });
            // Keys match property names case-insensitively, and the returned list uses the
            // property's own spelling, so useesearch becomes UseESearch. NoSuchSetting is ignored,
            // and Watchers is split on commas.
            Assert.Equal(new[] { "MaxFileSize", "Watchers", "UseESearch" }, overridden);
            Assert.Equal(50, profile.MaxFileSize);
            Assert.Equal(new[] { "bmd", "generic", "rest" }, profile.Watchers);
            Assert.True(profile.UseESearch);
            // A value that does not parse as a number throws FormatException.
            Assert.Throws<FormatException>(() => profile.Override(new Dictionary<string, string> { { "MaxFileSize", "big" } }));
        }

        [Fact]
        public void DeveloperLinksHoldJdkZipsUnderJvm()
        {
            // Loads the embedded DeveloperLinks.xml. The jvm category must list only https .zip
            // files, and an unknown id gives null.
            LinkFile links = LinkFile.FromResource("DeveloperLinks.xml");
            Assert.Contains(links.Categories, c => c.Urls.Any(u => u.HasWeb));
            LinkCategory jvm = links.GetCategoryById("jvm");
            Assert.NotEmpty(jvm.Urls);
            Assert.All(jvm.Urls, u => Assert.Matches("^https://.*\\.zip$", u.File));
            Assert.Null(links.GetCategoryById("none"));
        }
    }
}
