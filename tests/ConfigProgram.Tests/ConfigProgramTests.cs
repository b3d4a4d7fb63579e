/*
 * Drives the configuration program's WinForms main window through the helpers in Ui. Tests either
 * start the whole program with command-line arguments via RunProgram, or open FormMain directly
 * with Open. They then select tree nodes, call private ribbon handlers by name and answer the
 * dialogs those handlers open, in order. All tests share one home folder and static program state:
 * Program.ServerConfig, the dashboard's static flags, and layout.xml in the current directory.
 * That is why each test first rewrites server.xml with WriteConfig or deletes the files it needs
 * absent. HomeCleanup, as a class fixture, deletes the home once the class's tests are done.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Belveza.Ftp4Elo.Configuration;
using Belveza.Ftp4Elo.Configuration.UI;
using Belveza.Ftp4Elo.Configuration.UI.Controls;
using DevExpress.XtraBars;
using FTP4ELOConfig;
using Xunit;
using static ConfigProgram.Tests.Ui;

namespace ConfigProgram.Tests
{
    /// <summary>Removes the test home after the tests.</summary>
    public sealed class HomeCleanup : IDisposable
    {
        /// <summary>
        /// The current directory is moved out of Home first, because Windows refuses to delete a
        /// directory that is a process's current directory.
        /// </summary>
        public void Dispose()
        {
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(Home, true);
        }
    }

    /// <summary>
    /// xUnit creates one HomeCleanup for the whole class and disposes it after the last test.
    /// </summary>
    public class ConfigProgramTests : IClassFixture<HomeCleanup>
    {
        /// <summary>
        /// Returns the captions of the single root node's children, in tree order.
        /// </summary>
        static string[] sections(FormMain f)
        {
            return Field<TreeView>(f, "tvExplorer").Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        [Fact]
        public void StartWithoutServerXml_ShowsFileNameAndSections()
        {
            // File.Delete does not throw for a missing file, so these resets work whether or not
            // an earlier test left the files behind. Removing layout.xml stops a saved dock layout
            // from affecting the panels.
            File.Delete(ServerXml);
            File.Delete("layout.xml");
            // Because of --noservicecontrol, the Service control section is absent and exactly
            // four sections appear.
            Run(() => RunProgram(new[] { "--homepath", Home, "--noservicecontrol" }, f =>
            {
                Assert.Equal(ServerXml, Field<BarStaticItem>(f, "lblFileName").Caption);
                Assert.Equal("FTP4ELO Configuration", Field<TreeView>(f, "tvExplorer").Nodes[0].Text);
                Assert.Equal(new[] { "Import jobs", "Repositories", "Data sources", "JSON configurations" }, sections(f));
                Assert.Empty(Program.ServerConfig.ImportDirectories);
            }));
        }

        [Fact]
        public void StartWithServerXml_SelectedSectionsShowTheirControls()
        {
            WriteConfig("Scans");
            File.WriteAllText(Path.Combine(Home, "res", "conf", "watchers.json"), "{\"MaxFileSize\": 50}");
            File.Delete("layout.xml");
            // Open sets this static flag to true, so it is reset here to let the Service control
            // section appear.
            Ftp4EloConfigDashboard.NoServiceControl = false;
            Run(() => RunProgram(new[] { "--homepath", Home, "--service", "ddi" }, f =>
            {
                // With service control allowed, its section is added last.
                Assert.Equal("Service control", sections(f).Last());
                // Select returns the panel's control. The grid's first row is bound to the
                // ImportDir that WriteConfig wrote.
                DataGridView grid = Find<DataGridView>(Select(f, Node(f, "Import jobs"))).Single();
                Assert.Equal("Scans", ((ImportDir)grid.Rows[0].DataBoundItem).Alias);
                Assert.True(Field<BarButtonItem>(f, "btnNew").Enabled);
                Assert.True(Field<BarButtonItem>(f, "miExportImportJobs").Enabled);

                // Selecting Service control shows only an unavailable message and disables New,
                // which was enabled while Import jobs was selected.
                Control service = Select(f, Node(f, "Service control"));
                Assert.StartsWith("Service control is unavailable", Find<Label>(service).Single().Text);
                Assert.False(Field<BarButtonItem>(f, "btnNew").Enabled);

                // JSON files in res/conf become child nodes named without .json. Select then finds
                // the panel titled watchers.json.
                Control json = Select(f, Node(f, "JSON configurations").Nodes.Cast<TreeNode>().Single(n => n.Text == "watchers"));
                Assert.Contains("\"MaxFileSize\": 50", Find<TextBox>(json).Single().Text);
            }));
        }

        /// <summary>
        /// Dialog answer: edits the object in the dialog's only PropertyGrid, then confirms with
        /// OK.
        /// </summary>
        static void setProperties(Form dlg, Action<object> set)
        {
            set(Find<PropertyGrid>(dlg).Single().SelectedObject);
            Click(dlg, "OK");
        }

        [Fact]
        public void NewEditDelete_ImportJob_MarksTheConfigurationDirty()
        {
            WriteConfig("Scans");
            Run(() =>
            {
                using (FormMain f = Open())
                {
                    Select(f, Node(f, "Import jobs"));
                    // New opens a property dialog for a fresh job. Setting Alias and pressing OK
                    // appends it after Scans.
                    Answer(() => Handler(f, "btnNew_ItemClick"), d => setProperties(d, o => ((ImportDir)o).Alias = "Mail"));
                    Assert.Equal(new[] { "Scans", "Mail" }, Program.ServerConfig.ImportDirectories.Select(i => i.Alias));
                    // A dirty configuration shows as a trailing * in the window title and enables
                    // Save.
                    Assert.EndsWith("*", f.Text);
                    Assert.True(Field<BarButtonItem>(f, "btnSave").Enabled);

                    // Edit changes a copy: Cancel keeps the job, OK puts the changed copy in its place.
                    DataGridView grid = Find<DataGridView>(Ftp4EloConfigDashboard.GetInstance().ControlImportDirs).Single();
                    // Edit works on the grid's selected row, so the selection is reduced to row 1,
                    // which is Mail.
                    grid.ClearSelection();
                    grid.Rows[1].Selected = true;
                    Answer(() => Handler(f, "btnEdit_ItemClick"), d => { ((ImportDir)Find<PropertyGrid>(d).Single().SelectedObject).Path = "/x"; Click(d, "Cancel"); });
                    // Mail was created without a path, and after Cancel its path is still null.
                    // This proves the dialog edited a copy.
                    Assert.Null(Program.ServerConfig.ImportDirectories[1].Path);
                    Answer(() => Handler(f, "btnEdit_ItemClick"), d => setProperties(d, o => ((ImportDir)o).Path = "/data/mail"));
                    Assert.Equal("/data/mail", Program.ServerConfig.ImportDirectories.GetByAliasName("Mail").Path);

                    grid.ClearSelection();
                    grid.Rows[0].Selected = true;
                    // Called without Answer, so Delete must not open a confirmation dialog; a
                    // modal one would block the UI thread here. It removes the selected Scans job
                    // from both the config and the grid.
                    Handler(f, "btnDelete_ItemClick");
                    Assert.Equal(new[] { "Mail" }, Program.ServerConfig.ImportDirectories.Select(i => i.Alias));
                    Assert.Equal(1, grid.Rows.Count);
                }
            });
        }

        [Fact]
        public void Save_WritesServerXmlAndJsonAndClearsTheStar()
        {
            WriteConfig();
            Run(() =>
            {
                using (FormMain f = Open())
                {
                    // These changes go through the model, not the UI, so SetDirty is called by
                    // hand for the title to change. ConfigStore.Set adds a JSON document named
                    // saved.
                    Program.ServerConfig.ImportDirectories.Add(new ImportDir { Alias = "Saved" });
                    Program.ServerConfig.SetDirty();
                    Ftp4EloConfigDashboard.ConfigStore.Set("saved", new Newtonsoft.Json.Linq.JObject { ["a"] = 1 });
                    Assert.EndsWith("*", f.Text);
                    // Save writes server.xml, keeping the file WriteConfig wrote as .bak, and
                    // writes the stored JSON as res/conf/saved.json. It then clears the star and
                    // disables Save.
                    Handler(f, "btnSave_ItemClick");
                    Assert.False(f.Text.EndsWith("*"));
                    Assert.False(Field<BarButtonItem>(f, "btnSave").Enabled);
                    Assert.Equal("Saved", ServerConfig.FromFile(ServerXml).ImportDirectories.Single().Alias);
                    Assert.True(File.Exists(ServerXml + ".bak"));
                    Assert.Contains("\"a\": 1", File.ReadAllText(Path.Combine(Home, "res", "conf", "saved.json")));
                }
            });
        }

        [Fact]
        public void Closing_WithChanges_AsksYesNoCancel()
        {
            WriteConfig("Scans");
            Run(() =>
            {
                // Not in a using block, because the form may already be disposed after it is
                // closed with No.
                FormMain f = Open();
                Program.ServerConfig.ImportDirectories.Clear();
                Program.ServerConfig.SetDirty();
                // Closing with unsaved changes asks Yes/No/Cancel, and Cancel keeps the form open.
                Answer(f.Close, d => Click(d, "Cancel"));
                Assert.True(f.Visible);
                // No closes without saving, so the file still holds the single Scans job even
                // though the model was cleared.
                Answer(f.Close, d => Click(d, "No"));
                Assert.True(f.IsDisposed || !f.Visible);
                Assert.Single(ServerConfig.FromFile(ServerXml).ImportDirectories);
            });
        }

        [Fact]
        public void ExportConfigAsZip_ZipsTheConfigFolder()
        {
            WriteConfig("Scans");
            // The zip gets a unique name under Home, so it is removed along with the home.
            string zip = Path.Combine(Home, "export_" + Guid.NewGuid().ToString("N") + ".zip");
            Run(() =>
            {
                using (FormMain f = Open())
                {
                    // Two dialogs open in order. The first is a save-file dialog, whose editable
                    // combo box (DropDown style) takes the target path before Save. The second is
                    // a message box, confirmed with OK.
                    Answer(() => Handler(f, "miExportConfigAsZip_ItemClick"),
                        d => { Find<ComboBox>(d).First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = zip; Click(d, "Save"); },
                        d => Click(d, "OK"));
                }
            });
            // The entry named exactly server.xml shows that paths are stored relative to the
            // config folder.
            using (ZipArchive a = ZipFile.OpenRead(zip))
                Assert.Contains("server.xml", a.Entries.Select(e => e.FullName));
        }

        [Fact]
        public void ExportImportJobs_WritesSelectedJobsPerAlias()
        {
            // The alias in/box contains a slash, which checks how export folder names are formed.
            ServerConfig config = WriteConfig("in/box", "Other");
            Run(() =>
            {
                using (FormMain f = Open())
                {
                    Select(f, Node(f, "Import jobs"));
                    DataGridView grid = Find<DataGridView>(Ftp4EloConfigDashboard.GetInstance().ControlImportDirs).Single();
                    grid.ClearSelection();
                    grid.Rows[0].Selected = true;
                    // HandlerOpening records the folder the handler opens instead of showing it.
                    // Only the selected row, in/box, is exported.
                    HandlerOpening(f, "miExportImportJobs_ItemClick");
                }
            });
            // Max picks the lexically last export folder, because earlier tests in the shared home
            // may have left others.
            string dir = Directory.GetDirectories(Path.Combine(Home, "export"), "ImportJobs_Export_*").Max();
            // There is one subfolder per exported alias, with '/' replaced by '_', so in/box
            // becomes in_box. Other was not selected, so it has no folder.
            Assert.Equal(new[] { "in_box" }, Directory.GetDirectories(dir).Select(Path.GetFileName));
            // Each job is saved as its Id plus .xml inside its alias folder, and WriteConfig's
            // returned config supplies that Id.
            Assert.Equal("in/box", ImportDir.FromFile(Path.Combine(dir, "in_box", config.ImportDirectories[0].Id + ".xml")).Alias);
        }

        [Fact]
        public void ImportImportJobs_AddsNewAndOverwritesCheckedOnes()
        {
            WriteConfig("Scans");
            string export = Path.Combine(Home, "export");
            // Earlier tests write into Home/export, so it is emptied to control exactly which job
            // files exist.
            if (Directory.Exists(export))
                Directory.Delete(export, true);
            Directory.CreateDirectory(Path.Combine(export, "jobs"));
            new ImportDir { Alias = "Scans", Path = "/new/scans" }.Save(Path.Combine(export, "jobs", "1.xml"));
            new ImportDir { Alias = "Mail", Path = "/new/mail" }.Save(Path.Combine(export, "jobs", "2.xml"));
            // An unparsable file sits among the jobs. The import must still succeed, since Answer
            // rethrows any error, and must list the other two jobs.
            File.WriteAllText(Path.Combine(export, "jobs", "broken.xml"), "<nope");
            Run(() =>
            {
                using (FormMain f = Open())
                {
                    // The first dialog is accepted as shown. The second is the checked list of
                    // jobs found, which must have focus.
                    Answer(() => Handler(f, "miImportImportJob_ItemClick"),
                        d => Click(d, "OK"),
                        d =>
                        {
                            CheckedListBox list = Find<CheckedListBox>(d).Single();
                            Assert.Same(list, d.ActiveControl);
                            string[] items = list.Items.Cast<string>().ToArray();
                            // An alias that already exists is listed with ' (will be overwritten)'
                            // and starts unchecked, while a new alias starts checked. Checking
                            // Scans makes the import replace it.
                            int scans = Array.IndexOf(items, "Scans (will be overwritten)");
                            Assert.False(list.GetItemChecked(scans));
                            Assert.True(list.GetItemChecked(Array.IndexOf(items, "Mail")));
                            list.SetItemChecked(scans, true);
                            Click(d, "OK");
                        });
                    Assert.True(Program.ServerConfig.IsDirty);
                }
            });
            // Sorting compares the result regardless of where the replaced and added jobs land:
            // Scans now has /new/scans, and Mail is added.
            Assert.Equal(new[] { "Mail:/new/mail", "Scans:/new/scans" }, Program.ServerConfig.ImportDirectories.Select(i => i.Alias + ":" + i.Path).OrderBy(s => s));
        }

        [Fact]
        public void ImportImportJobs_TheOpenListShowsTheImportedJob()
        {
            WriteConfig("Scans");
            string export = Path.Combine(Home, "export");
            if (Directory.Exists(export))
                Directory.Delete(export, true);
            Directory.CreateDirectory(export);
            // This job file sits directly in the export folder, not in a subfolder.
            new ImportDir { Alias = "Mail" }.Save(Path.Combine(export, "mail.xml"));
            Run(() =>
            {
                using (FormMain f = Open())
                {
                    DataGridView grid = Find<DataGridView>(Select(f, Node(f, "Import jobs"))).Single();
                    Program.ServerConfig.SetDirty(); // an earlier change: the import leaves the dirty flag as it is
                    // Both dialogs are accepted with OK. Mail is imported because a new alias is
                    // checked by default.
                    Answer(() => Handler(f, "miImportImportJob_ItemClick"), d => Click(d, "OK"), d => Click(d, "OK"));
                    // The grid that was already open must show the added job without the section
                    // being reselected.
                    Assert.Equal(new[] { "Scans", "Mail" }, grid.Rows.Cast<DataGridViewRow>().Select(r => ((ImportDir)r.DataBoundItem).Alias));
                }
            });
        }

        [Fact]
        public void Documentation_WritesThePdfAndOpensIt()
        {
            WriteConfig("Scans");
            Run(() =>
            {
                // The handler writes the PDF, and HandlerOpening catches the open call that
                // follows.
                using (FormMain f = Open())
                    HandlerOpening(f, "miDocumentation_ItemClick");
            });
            // The PDF goes to the user's Personal folder rather than Home. The newest DDIDoc_*.pdf
            // by write time is therefore picked, and it is deleted in finally.
            string pdf = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Personal)).GetFiles("DDIDoc_*.pdf")
                .OrderBy(i => i.LastWriteTimeUtc).Last().FullName;
            try
            {
                // The name must be DDIDoc_, then digits and dashes, a space and four digits.
                Assert.Matches(@"DDIDoc_[0-9-]+ [0-9]{4}\.pdf$", pdf);
                // Import mode opens the PDF read-only for PdfSharp, which still exposes the page
                // count and Info.Title.
                using (var doc = PdfSharp.Pdf.IO.PdfReader.Open(pdf, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                {
                    Assert.Equal(1, doc.PageCount);
                    Assert.Equal("FTP4ELO server configuration", doc.Info.Title);
                }
            }
            finally
            {
                File.Delete(pdf);
            }
        }

        [Fact]
        public void EncodePassword_PutsTheEncryptedPasswordOnTheClipboard()
        {
            // Set inside the UI run, because clipboard access needs the STA thread.
            string clip = null;
            Run(() =>
            {
                using (FormMain f = Open())
                {
                    // The password dialog must focus its only text box. After OK, a second message
                    // box is confirmed.
                    Answer(() => Handler(f, "btnEncodePassword_ItemClick"),
                        d => { Assert.Same(Find<TextBox>(d).Single(), d.ActiveControl); Find<TextBox>(d).Single().Text = "secret"; Click(d, "OK"); },
                        d => Click(d, "OK"));
                    clip = Clipboard.GetText();
                }
            });
            // Round trip: the clipboard text must decrypt back to the entered password.
            Assert.Equal("secret", Belveza.Security.Utils.DecryptPassword(clip));
        }

        [Fact]
        public void About_ShowsProductVersionAndVendor()
        {
            // The version shown in About is read from version.txt in Home.
            File.WriteAllText(Path.Combine(Home, "version.txt"), "1.2.3.4\n");
            string text = null;
            Run(() =>
            {
                using (FormMain f = Open())
                    Answer(() => Handler(f, "btnAbout_ItemClick"), d => { text = d.Text + "|" + string.Join("|", Find<Label>(d).Select(l => l.Text)); Click(d, "OK"); });
            });
            // Deleted so that later tests do not see this version.
            File.Delete(Path.Combine(Home, "version.txt"));
            Assert.Contains("About FTP4ELO", text);
            Assert.Contains("Version 1.2.3.4", text);
            Assert.Contains("Belveza", text);
        }

        [Fact]
        public void CmdLinePath_ParsesTheLinesOfTheChosenFile()
        {
            string dir = Path.Combine(Home, "cmdlines");
            string other = Path.Combine(Home, "otherhome");
            Directory.CreateDirectory(dir);
            // a.txt keeps the default home. b.txt holds one argument per line and names otherhome.
            File.WriteAllText(Path.Combine(dir, "a.txt"), "--noservicecontrol\n");
            File.WriteAllText(Path.Combine(dir, "b.txt"), "--homepath\n" + other + "\n--noservicecontrol\n");
            File.Delete("layout.xml");
            string fileName = null;
            // RunProgram is wrapped in Answer because the file choice dialog opens before the main
            // window. The list shows file names without .txt, and b is chosen.
            Run(() => Answer(() => RunProgram(new[] { "--cmdlinepath", dir }, f => fileName = Field<BarStaticItem>(f, "lblFileName").Caption),
                d =>
                {
                    ListBox list = Find<ListBox>(d).Single();
                    Assert.Same(list, d.ActiveControl);
                    list.SelectedIndex = list.Items.IndexOf("b");
                    Click(d, "OK");
                }));
            // The main window shows the server.xml under otherhome, so b's lines were used as the
            // arguments.
            Assert.Equal(Path.Combine(other, "res", "conf", "server.xml"), fileName);
        }

        [Fact]
        public void Features_FromCommandLineOrFeaturesTxt()
        {
            string featuresTxt = Path.Combine(Home, "res", "conf", "features.txt");
            File.Delete("layout.xml");
            // Reset so that --features is honored. The run sets FixedFeatures to true.
            Ftp4EloConfigDashboard.FixedFeatures = false;
            Run(() => RunProgram(new[] { "--homepath", Home, "--noservicecontrol", "--features", "Base" },
                f => Assert.Equal(BarItemVisibility.Never, Field<BarButtonItem>(f, "btnSupport").Visibility)));
            Assert.True(Ftp4EloConfigDashboard.FixedFeatures);

            // features.txt (home\res\conf seen from home\bin\x64) wins over --features.
            File.WriteAllText(featuresTxt, "Base SupportTool\n");
            try
            {
                Run(() => RunProgram(new[] { "--homepath", Home, "--noservicecontrol", "--features", "Base" },
                    f => Assert.NotEqual(BarItemVisibility.Never, Field<BarButtonItem>(f, "btnSupport").Visibility)));
                // Space-separated names in features.txt combine into one flags value.
                Assert.Equal(FeatureList.Base | FeatureList.SupportTool, Ftp4EloConfigDashboard.EnabledFeatures);
            }
            finally
            {
                File.Delete(featuresTxt);
                // The static flag is restored so that later tests start unchanged.
                Ftp4EloConfigDashboard.FixedFeatures = false;
            }
        }

        [Fact]
        public void Layout_RestoresTheSectionPanelsOnTheNextStart()
        {
            WriteConfig("Scans");
            // A layout.json makes a 'layout' node appear under JSON configurations.
            File.WriteAllText(Path.Combine(Home, "res", "conf", "layout.json"), "{}");
            File.Delete("layout.xml");
            string[] args = { "--homepath", Home, "--noservicecontrol" };
            // The first run opens two panels. Closing the form writes layout.xml in the current
            // directory, and that file names the panel control types.
            Run(() => RunProgram(args, f =>
            {
                Select(f, Node(f, "Import jobs"));
                Select(f, Node(f, "JSON configurations").Nodes.Cast<TreeNode>().Single(n => n.Text == "layout"));
            }));
            Assert.Contains(typeof(ImportDirListControl).FullName, File.ReadAllText("layout.xml"));
            // The second run restores panels from layout.xml. The restored Import jobs panel must
            // be the dashboard's ControlImportDirs and show the one Scans row, and the layout.json
            // panel must hold a JsonControl.
            Run(() => RunProgram(args, f =>
            {
                var panels = Ftp4EloConfigDashboard.GetInstance().DockManager.Panels;
                ImportDirListControl jobs = (ImportDirListControl)panels.Single(p => p.Text == "Import jobs").Tag;
                Assert.Same(jobs, Ftp4EloConfigDashboard.GetInstance().ControlImportDirs);
                Assert.Equal(1, Find<DataGridView>(jobs).Single().Rows.Count);
                Assert.IsType<JsonControl>(panels.Single(p => p.Text == "layout.json").Tag);
            }));
        }
    }
}
