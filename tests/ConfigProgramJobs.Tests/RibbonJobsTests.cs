/*
 * End-to-end tests of the main form's ribbon and menu commands. Most tests prepare files under
 * Home, open FormMain inside Run, call an event handler by name through Handler, and give Answer
 * one callback for each dialog the command is expected to show. Afterwards they check what a fake
 * program logged, which files were written, or which requests a LoopbackSite saw. Static settings
 * such as the licensee, branding and source path are set inside a test and set back afterwards.
 * The last two tests instead start the built program under mono as a child process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Belveza.Ftp4Elo.Configuration;
using Belveza.Ftp4Elo.Configuration.UI;
using FTP4ELOConfig;
using Xunit;
using static ConfigProgram.Tests.Ui;

namespace ConfigProgramJobs.Tests
{
    /// <summary>Removes the test home and the fake programs after the tests.</summary>
    public sealed class Cleanup : IDisposable
    {
        /// <summary>
        /// xUnit disposes this class fixture once, after every test in RibbonJobsTests has run. The
        /// working directory is moved to the temp folder first so that it does not point into the
        /// Home tree deleted next.
        /// </summary>
        public void Dispose()
        {
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(Home, true);
            Directory.Delete(FakePrograms.Dir, true);
        }
    }

    /// <summary>
    /// IClassFixture shares one Cleanup instance across the class, so Home and the fake-program
    /// folder stay in place for all tests here and are removed together at the end.
    /// </summary>
    public class RibbonJobsTests : IClassFixture<Cleanup>
    {
        /// <summary>
        /// Reads a message box's text from its private msgbox_text field rather than from a visible
        /// control.
        /// </summary>
        static string message(Form box)
        {
            return Field<string>(box, "msgbox_text");
        }

        /// <summary>
        /// Builds an in-memory zip in which each entry holds its own name as text, so a test can
        /// tell which entry an extracted file came from; for example, zip("a/b") yields one entry
        /// a/b containing "a/b". The stream is left open and read only after the archive is
        /// disposed, because disposing writes the central directory that makes the bytes a valid
        /// zip.
        /// </summary>
        static byte[] zip(params string[] entries)
        {
            MemoryStream ms = new MemoryStream();
            using (ZipArchive a = new ZipArchive(ms, ZipArchiveMode.Create, true))
                foreach (string e in entries)
                    using (StreamWriter w = new StreamWriter(a.CreateEntry(e).Open()))
                        w.Write(e);
            return ms.ToArray();
        }

        /// <summary>
        /// Checks the radio button at index, in the order Find returns them, and confirms with OK.
        /// </summary>
        static void choose(Form radioDialog, int index)
        {
            Find<RadioButton>(radioDialog).ElementAt(index).Checked = true;
            Click(radioDialog, "OK");
        }

        [Fact]
        public void SupportTool_ZipsConfigAndNewestLogsAndStartsTheTool()
        {
            WriteConfig("Scans");
            // The rolling appender's file is logs/server.log, relative to Home, which matches the
            // log files created below.
            File.WriteAllText(Ftp4EloGlobals.LoggerConfigFile, "log4j.appender.FI=org.apache.log4j.RollingFileAppender\nlog4j.appender.FI.File=logs/server.log\n");
            Directory.CreateDirectory(Path.Combine(Home, "logs"));
            // Creates six logs, server.log to server.log.5, each one hour older than the last. The
            // command should count the five newest (server.log to .4) and leave out both
            // server.log.5 and the unrelated other.log.
            for (int i = 0; i < 6; i++)
            {
                string log = Path.Combine(Home, "logs", i == 0 ? "server.log" : "server.log." + i);
                File.WriteAllText(log, "line " + i);
                File.SetLastWriteTime(log, DateTime.Now.AddHours(-i));
            }
            File.WriteAllText(Path.Combine(Home, "logs", "other.log"), "");
            // The licensee name appears as /customername in the tool's arguments; it is cleared
            // again after Run.
            ConfigDashboard.LicenseeName = "ACME";
            string missing = null;
            Run(() =>
            {
                using (FormMain f = Open())
                {
                    // A tool path that does not exist is used first, to capture the not-found
                    // message. The fake tool follows, and in its dialog both checkboxes are ticked
                    // so that config and logs are both sent.
                    Ftp4EloConfigDashboard.SupportToolPath = Path.Combine(Home, "nope.exe");
                    Answer(() => Handler(f, "btnSupport_ItemClick"), d => { missing = message(d); Click(d, "OK"); });
                    Ftp4EloConfigDashboard.SupportToolPath = FakePrograms.Write("SYLERIXSupportTool.exe");
                    Answer(() => Handler(f, "btnSupport_ItemClick"), d =>
                    {
                        CheckedListBox list = Find<CheckedListBox>(d).Single();
                        Assert.Equal("Send recent log files (5 files)", list.Items[1]);
                        list.SetItemChecked(0, true);
                        list.SetItemChecked(1, true);
                        Click(d, "OK");
                    });
                }
            });
            // Cleared before the asserts, so a failing assert does not leave the licensee set for
            // later tests.
            ConfigDashboard.LicenseeName = null;
            Assert.Equal("Support tool not found. Search path:\r\n" + Path.Combine(Home, "nope.exe"), missing);
            string[] args = FakePrograms.Run("SYLERIXSupportTool.exe");
            // The fake tool logs one argument per line, followed by its environment. Index 6 lies
            // between the two zip paths and is not checked here.
            Assert.Equal(new[] { "/productname", "ftp4elo", "/customername", "ACME", "/file" }, args.Take(5));
            Assert.Equal("Config.zip", Path.GetFileName(args[5]));
            Assert.Equal("LogFiles.zip", Path.GetFileName(args[7]));
            using (ZipArchive a = ZipFile.OpenRead(args[5]))
                Assert.Contains("server.xml", a.Entries.Select(e => e.FullName));
            using (ZipArchive a = ZipFile.OpenRead(args[7]))
                Assert.Equal(new[] { "server.log", "server.log.1", "server.log.2", "server.log.3", "server.log.4" }, a.Entries.Select(e => e.FullName).OrderBy(n => n));
            Directory.Delete(Path.GetDirectoryName(args[5]), true);
        }

        [Fact]
        public void CheckForUpdate_OffersNewerVersionsOfEachChannelAndDownloadsTheChosenOne()
        {
            // The package has a single entry, so its bytes can be compared whole with the
            // downloaded file.
            byte[] package = zip("bin/FTP4ELOConfig.exe");
            List<string> requests = new List<string>();
            using (new LoopbackSite(p =>
            {
                lock (requests)
                    requests.Add(p);
                if (p.EndsWith("subdir=stable"))
                    return Encoding.UTF8.GetBytes("DDI_1.0.0.0_20240101.zip\nDDI_2.0.0.0_20250301.zip\n");
                if (p.EndsWith("subdir=beta"))
                    return Encoding.UTF8.GetBytes("readme.txt\r\nDDI_2.1.0.0_20250401.zip\r\n");
                Thread.Sleep(500); // the download dialog stays up long enough to be seen
                return p == "/downloads/ddi4elo/stable/DDI_2.0.0.0_20250301.zip" ? package : null;
            }))
            {
                // Requests for URLs under this prefix go to the loopback site just started.
                LoopbackSite.Map("https://updates.example/");
                // The channels are comma-separated; requests[0] below shows that stable is listed
                // first.
                Program.UpdateChannel = "stable,beta";
                string[] options = null;
                string downloaded = null, upToDate = null;
                Run(() =>
                {
                    using (FormMain f = Open())
                    {
                        File.WriteAllText(Path.Combine(Home, "version.txt"), "1.5.0.0\n");
                        Answer(() => Handler(f, "btnUpdate_ItemClick"),
                            d => { options = Find<RadioButton>(d).Select(r => r.Text).ToArray(); choose(d, 1); },
                            d => { },
                            d => { downloaded = message(d); Click(d, "OK"); });
                        File.WriteAllText(Path.Combine(Home, "version.txt"), "9.0.0.0\n");
                        Answer(() => Handler(f, "btnUpdate_ItemClick"), d => { upToDate = message(d); Click(d, "OK"); });
                    }
                });
                File.Delete(Path.Combine(Home, "version.txt"));
                Assert.Equal("/downloads/dirlist.php?product=ddi4elo&subdir=stable", requests[0]);
                Assert.Equal(2, options.Length);
                Assert.StartsWith("2.1.0.0 [", options[0]);
                Assert.EndsWith(", beta]", options[0]);
                Assert.StartsWith("2.0.0.0 [", options[1]);
                // The chosen zip is saved under its own file name in the temp folder.
                string file = Path.Combine(Path.GetTempPath(), "DDI_2.0.0.0_20250301.zip");
                Assert.Equal("File downloaded to: " + file, downloaded);
                Assert.Equal(package, File.ReadAllBytes(file));
                File.Delete(file);
                Assert.Equal("Your version is up to date!\r\nCurrent version --> 9.0.0.0", upToDate);
            }
        }

        [Fact]
        public void CheckForUpdate_ReadsTheChannelFromUpdateChannelTxt()
        {
            // The channel file sits under Home's res/conf. UpdateChannel is cleared so that the
            // asserted value has to come from this file, with its trailing newline removed.
            string channelTxt = write("res/conf/updatechannel.txt", "beta\n");
            Program.UpdateChannel = null;
            File.Delete("layout.xml");
            // Starts the whole program with a home path and no service control; the form callback
            // does nothing.
            Run(() => RunProgram(new[] { "--homepath", Home, "--noservicecontrol" }, f => { }));
            File.Delete(channelTxt);
            Assert.Equal("beta", Program.UpdateChannel);
        }

        [Fact]
        public void EnvironmentAsText_WritesSortedKeyTabValueLinesAndOpensThem()
        {
            // Clears an earlier xdg-open log so that Run below waits for the run this command
            // starts.
            FakePrograms.Reset("xdg-open");
            Run(() =>
            {
                using (FormMain f = Open())
                    Handler(f, "miExportEnvAsText_ItemClick");
            });
            // The command writes DDIEnv.txt to the Personal folder and passes its path as
            // xdg-open's first argument.
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "DDIEnv.txt");
            Assert.Equal(file, FakePrograms.Run("xdg-open")[0]);
            string[] lines = File.ReadAllLines(file);
            File.Delete(file);
            Assert.Contains("{Sys.HomePath}\t" + Home, lines);
            // A key is the text before the first tab on lines starting with '{'; other lines are
            // skipped. The keys must already be in culture-sorted order, for example {Env.PATH}
            // before {Sys.HomePath}.
            string[] keys = lines.Where(l => l.StartsWith("{")).Select(l => l.Substring(0, l.IndexOf('\t'))).ToArray();
            Assert.Contains("{Env.PATH}", keys);
            Assert.Equal(keys.OrderBy(k => k), keys);
        }

        /// <summary>
        /// Flattens a tool strip's items depth first, each item followed recursively by every item
        /// of its drop-down, so a menu at any depth can be found by its text.
        /// </summary>
        static IEnumerable<ToolStripItem> items(ToolStripItemCollection c)
        {
            return c.Cast<ToolStripItem>().SelectMany(i => new[] { i }.Concat(i is ToolStripDropDownItem d ? items(d.DropDownItems) : new ToolStripItem[0]));
        }

        [Fact]
        public void DeveloperLinks_MenuFromTheLinkFileOpensTheClickedLink()
        {
            FakePrograms.Reset("xdg-open");
            Run(() =>
            {
                using (FormMain f = Open())
                {
                    // Searches every ToolStrip on the form; Single fails if the Developer Links
                    // text is found zero times or more than once.
                    ToolStripDropDownItem menu = (ToolStripDropDownItem)Find<ToolStrip>(f).SelectMany(s => items(s.Items)).Single(i => i.Text == "Developer Links");
                    Assert.Equal(new[] { "Java", "IDE", "JDK" }, menu.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
                    // Clicks Eclipse Temurin under the Java category. Answer gets no dialog
                    // callbacks here.
                    Answer(((ToolStripMenuItem)menu.DropDownItems[0]).DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Eclipse Temurin").PerformClick);
                }
            });
            Assert.Equal("https://adoptium.net/", FakePrograms.Run("xdg-open")[0]);
        }

        [Fact]
        public void JdkDownload_UnzipsIntoTheJavaPathWhenTheZipHasOneRootFolder()
        {
            // One zip has the single root jdk-21.0.5+11; the other has two roots, jdk and legal.
            // The site serves them for the 21 and the 17 release paths.
            byte[] oneRoot = zip("jdk-21.0.5+11/bin/java", "jdk-21.0.5+11/release");
            byte[] twoRoots = zip("jdk/bin/java", "legal/LICENSE");
            using (new LoopbackSite(p => p.Contains("/temurin21-binaries/") ? oneRoot : p.Contains("/temurin17-binaries/") ? twoRoots : null))
            {
                LoopbackSite.Map("https://github.com/");
                string[] boxes = new string[2];
                Run(() =>
                {
                    using (FormMain f = Open())
                    {
                        // The first option is the JDK 21 build, and choosing it unpacks the
                        // one-root zip into JavaPath under its root folder name. The second run
                        // picks option 1, the JDK 17 zip, which has two roots and so is only saved
                        // to RepositoryPath.
                        Answer(() => Handler(f, "btnDownloadJDK_ItemClick"), d =>
                        {
                            Assert.Equal("Temurin JDK 21.0.5 (Windows x64)", Find<RadioButton>(d).First().Text);
                            choose(d, 0);
                        }, d => { boxes[0] = message(d); Click(d, "OK"); });
                        Answer(() => Handler(f, "btnDownloadJDK_ItemClick"), d => choose(d, 1), d => { boxes[1] = message(d); Click(d, "OK"); });
                    }
                });
                string jdk = Path.Combine(Ftp4EloGlobals.JavaPath, "jdk-21.0.5+11");
                Assert.Equal("Downloaded JDK file/extracted to: " + jdk, boxes[0]);
                // The file holds its own entry name, as zip writes it, which shows it was
                // extracted from the served archive.
                Assert.Equal("jdk-21.0.5+11/bin/java", File.ReadAllText(Path.Combine(jdk, "bin", "java")));
                string zip17 = Path.Combine(Ftp4EloGlobals.RepositoryPath, "OpenJDK17U-jdk_x64_windows_hotspot_17.0.13_11.zip");
                Assert.Equal("Downloaded JDK ZIP file to " + zip17 + "\r\nMultiple root directories found.\r\nPlease extract manually.", boxes[1]);
                Assert.Equal(twoRoots, File.ReadAllBytes(zip17));
                // No part of the two-root zip was extracted into JavaPath.
                Assert.False(Directory.Exists(Path.Combine(Ftp4EloGlobals.JavaPath, "legal")));
            }
        }

        /// <summary>
        /// Writes text to a path under Home, creating its folders, and returns the full path.
        /// </summary>
        static string write(string relative, string text)
        {
            string path = Path.Combine(Home, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void Eclipse_RelocatesWorkspaceLibrariesAndOpensTheIde()
        {
            // The workspace's USED library lists a.jar and b.jar under C:/old, but only a.jar
            // exists in common/lib. UNUSED is not referenced by the project's .classpath.
            write("common/lib/a.jar", "");
            write("ws/.metadata/.plugins/org.eclipse.core.runtime/.settings/org.eclipse.jdt.core.prefs",
                "org.eclipse.jdt.core.userLibrary.USED=<?xml version\\=\"1.0\"?>\\r\\n<userlibrary version\\=\"2\"><archive path\\=\"C\\:/old/a.jar\"/><archive path\\=\"C\\:/old/b.jar\"/></userlibrary>\n" +
                "org.eclipse.jdt.core.userLibrary.UNUSED=<?xml version\\=\"1.0\"?>\\r\\n<userlibrary version\\=\"2\"/>\n");
            write("ws/proj/.classpath", "<classpath><classpathentry kind=\"con\" path=\"org.eclipse.jdt.USER_LIBRARY/USED\"/></classpath>");
            string[] boxes = new string[3];
            Run(() =>
            {
                using (FormMain f = Open())
                {
                    Ftp4EloGlobals.SourcePath = Path.Combine(Home, "ws");
                    // The first callback accepts the folder dialog with OK, with SourcePath set to
                    // the workspace. The second callback captures the result box's title and text.
                    Answer(() => Handler(f, "btnAdjustEclipseLibraries_ItemClick"), d => d.DialogResult = DialogResult.OK, d => { boxes[0] = d.Text + ": " + message(d); Click(d, "OK"); });
                    Ftp4EloGlobals.SourcePath = Path.Combine(Home, "common");
                    // With SourcePath on a folder that has no workspace metadata, the command
                    // refuses.
                    Answer(() => Handler(f, "btnAdjustEclipseLibraries_ItemClick"), d => d.DialogResult = DialogResult.OK, d => { boxes[1] = message(d); Click(d, "OK"); });

                    // Before the fake eclipse is on PATH, the command reports it missing. Once it
                    // is written, the second click starts it, which FakePrograms.Run confirms.
                    Answer(() => Handler(f, "btnOpenEclipse_ItemClick"), d => { boxes[2] = message(d); Click(d, "OK"); });
                    FakePrograms.Write("eclipse");
                    Handler(f, "btnOpenEclipse_ItemClick");
                }
            });
            Ftp4EloGlobals.SourcePath = null;
            // USED is still referenced but b.jar is missing, so it is listed as incomplete and the
            // title reads PROBLEM. UNUSED has no reference and is removed. CRLF is swapped for the
            // platform's newline.
            Assert.Equal("PROBLEM: Eclipse Library relocation complete.\r\n\r\nLibraries removed: [UNUSED]\r\nIncomplete libs: [USED]\r\n".Replace("\r\n", Environment.NewLine), boxes[0]);
            // a.jar is repointed into common/lib, joined with a forward slash.
            Assert.Contains(Path.Combine(Home, "common", "lib") + "/a.jar", File.ReadAllText(Path.Combine(Home, "ws", ".metadata", ".plugins", "org.eclipse.core.runtime", ".settings", "org.eclipse.jdt.core.prefs")));
            Assert.Equal("Selected folder is no eclipse workspace", boxes[1]);
            Assert.StartsWith("Eclipse IDE not found", boxes[2]);
            FakePrograms.Run("eclipse");
        }

        [Fact]
        public void QueryDesigner_RunsASavedQueryAgainstPostgreSql()
        {
            ServerConfig config = WriteConfig();
            config.DataSources.Add(new Belveza.Ftp4Elo.Configuration.DataSource { Name = "ddi", JdbcUrl = "jdbc:postgresql://127.0.0.1:5432/ddi", UserName = "ddi", Password = "ddi" });
            config.Save();
            DataTable result = null;
            string[] sources = null;
            Run(() =>
            {
                using (FormMain f = Open())
                {
                    // The saved query file is named whoami.sql and is picked in the list as
                    // whoami.
                    File.WriteAllText(Path.Combine(new DataQueryManager(null).QueriesPath, "whoami.sql"), "SELECT current_user AS login, current_database() AS db, 2 + 3 AS five");
                    Answer(() => Handler(f, "btnQueryDesigner_ItemClick"), d =>
                    {
                        // StatusStrip derives from ToolStrip, so it is skipped to reach the query
                        // toolbar.
                        ToolStrip tools = Find<ToolStrip>(d).First(t => !(t is StatusStrip));
                        sources = tools.Items.OfType<ToolStripComboBox>().First().Items.Cast<object>().Select(o => o.ToString()).ToArray();
                        Find<ListBox>(d).Single().SelectedItem = "whoami";
                        tools.Items.Cast<ToolStripItem>().Single(i => i.Text == "Run").PerformClick();
                        result = (DataTable)Find<DataGridView>(d).Single().DataSource;
                        d.Close();
                    });
                }
            });
            Assert.Equal(new[] { "PostgreSQL://127.0.0.1:5432/ddi" }, sources);
            // current_user and current_database() both give ddi, and 2 + 3 comes back as the
            // integer 5.
            Assert.Equal(new object[] { "ddi", "ddi", 5 }, result.Rows[0].ItemArray);
        }

        [Fact]
        public void VendorWebPage_AndStatusBarLogoOpenTheBrandingUrl()
        {
            // Acme has a vendor URL, while Bare has an empty one, which should produce the no-URL
            // message.
            write("res/conf/branding.xml", "<Brandings><Branding Name=\"Acme\" ProductName=\"ACME Import\" VendorURL=\"https://acme.example/\"/><Branding Name=\"Bare\" VendorURL=\"\"/></Brandings>");
            string[] opened = new string[2];
            string box = null;
            Run(() =>
            {
                // Set before each Open, and cleared at the end so that later tests use the default
                // branding.
                Branding.DesiredBrandingName = "Acme";
                using (FormMain f = Open())
                {
                    FakePrograms.Reset("xdg-open");
                    Handler(f, "btnInternet_ItemClick");
                    opened[0] = FakePrograms.Run("xdg-open")[0];
                    FakePrograms.Reset("xdg-open");
                    // The logo handler is called by reflection with a null sender and null event
                    // args.
                    typeof(FormMain).GetMethod("btnSiteLink_ItemPress", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(f, new object[] { null, null });
                    opened[1] = FakePrograms.Run("xdg-open")[0];
                }
                Branding.DesiredBrandingName = "Bare";
                using (FormMain f = Open())
                    Answer(() => Handler(f, "btnInternet_ItemClick"), d => { box = message(d); Click(d, "OK"); });
                Branding.DesiredBrandingName = null;
            });
            File.Delete(Path.Combine(Home, "res", "conf", "branding.xml"));
            Assert.Equal(new[] { "https://acme.example/", "https://acme.example/" }, opened);
            Assert.Equal("No vendor URL has been provided in branding.", box);
        }

        [Fact]
        public void PowerShell_StartsTheIseWithModulePathAndHomeDir()
        {
            // The fake also writes its environment, so the asserts can check the variables handed
            // to the ISE.
            FakePrograms.Write("powershell_ise.exe");
            // PSModulePath is expected to pass through unchanged, and DDI.HomeDir is expected to
            // be set to Home.
            Environment.SetEnvironmentVariable("PSModulePath", "/opt/ps/modules");
            Run(() =>
            {
                using (FormMain f = Open())
                    Handler(f, "btnPowerShell_ItemClick");
            });
            string[] run = FakePrograms.Run("powershell_ise.exe");
            Assert.Contains("PSModulePath=/opt/ps/modules", run);
            Assert.Contains("DDI.HomeDir=" + Home, run);
        }

        /// <summary>
        /// Runs the program under mono as a child process, with Home as its working directory and
        /// XDG_DESKTOP_DIR set to desktop, and asserts that it exits within 60 seconds. stderr is
        /// redirected so callers can read it.
        /// </summary>
        static Process program(string args, string desktop)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + typeof(FormMain).Assembly.Location + "\" " + args) { UseShellExecute = false, RedirectStandardError = true, WorkingDirectory = Home };
            psi.EnvironmentVariables["XDG_DESKTOP_DIR"] = desktop;
            Process p = Process.Start(psi);
            Assert.True(p.WaitForExit(60000));
            return p;
        }

        [Fact]
        public void DesktopLink_WritesTheDesktopEntryAndExits()
        {
            // The desktop entry should start the program under mono with Home as its working path.
            string desktop = Path.Combine(Home, "Desktop");
            using (Process p = program("--desktoplink", desktop))
                Assert.Equal(0, p.ExitCode);
            string entry = File.ReadAllText(Path.Combine(desktop, "FTP4ELO Configuration.desktop"));
            Assert.Contains("Exec=mono \"" + typeof(FormMain).Assembly.Location + "\"", entry);
            Assert.Contains("Path=" + Home, entry);

            // A desktop folder that cannot be made gives the code 1000 (its low byte on Linux).
            using (Process p = program("--desktoplink", "/proc/nodesktop"))
                Assert.Equal(1000 & 0xFF, p.ExitCode);
        }

        [Fact]
        public void Install_ReachesTheServiceManagerWhichLinuxLacks()
        {
            // The install command reaches the service manager and fails there: the message goes to
            // stderr, yet the exit code stays 0.
            using (Process p = program("--install --service ddi --homepath \"" + Home + "\"", Home))
            {
                Assert.Contains("Service ddi was not installed", p.StandardError.ReadToEnd());
                Assert.Equal(0, p.ExitCode);
            }
        }
    }
}
