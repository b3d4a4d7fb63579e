/*
 * Drives the EWSViewer form against a file-based mailbox that the constructor builds in a
 * temporary folder and points EWS_MAILBOX_ROOT at. The helpers find controls by walking the
 * control tree, select tree nodes by path, click toolbar items by caption and read subjects from
 * the grid. WithDialogs answers modal dialogs from a timer while an action blocks on them. The
 * tests cover lazy folder loading, paging at 50 mails, returning a chosen folder path, copying a
 * path to the clipboard, and exporting selected mails with metadata files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Belveza.Runtime.Wrappers.ExchangeWS;
using Belveza.Runtime.Wrappers.ExchangeWS.UI;
using Xunit;

namespace ExchangeViewer.Tests
{
    /// <summary>
    /// Runs the viewer dialog on a mailbox of the EWS stand-in (EWS_MAILBOX_ROOT) under a temporary root: Inbox/Projects
    /// holds 120 mails (the newest 3 unread), Inbox/Projects/Sub is empty.
    /// </summary>
    public class EWSViewerTests : IDisposable
    {
        private const string Me = "anna@example.org";
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "ewsviewer-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// This list collects message box texts in the order WithDialogs sees them. m_browseTo is
        /// the path handed to any folder browser dialog.
        /// </summary>
        private readonly List<string> m_messages = new List<string>();
        private string m_browseTo;

        public EWSViewerTests()
        {
            string projects = Path.Combine(m_root, Me, "Inbox", "Projects");
            Directory.CreateDirectory(Path.Combine(projects, "Sub"));
            // Mail i is stamped i minutes after a fixed start, so a higher number means a newer
            // mail and the newest-first grid opens with mail 120.
            for (int i = 1; i <= 120; i++)
            {
                string name = $"m{i:000}.eml";
                File.WriteAllText(Path.Combine(projects, name), $"From: Bernd Koch <bernd@example.org>\r\nTo: Anna Berg <anna@example.org>\r\nSubject: Mail {i:000}\r\n" +
                    $"Date: {new DateTimeOffset(2024, 5, 1, 8, 0, 0, TimeSpan.Zero).AddMinutes(i):r}\r\nContent-Type: text/plain\r\n\r\nText {i}\r\n");
                // Only mails 1 to 117 are written to .index with flag 1, which marks them read.
                // Mails 118 to 120 stay unread, and that produces the (3) count and the bold rows.
                if (i <= 117)
                    File.AppendAllText(Path.Combine(projects, ".index"), name + "\t1\n");
            }
            // The variable is process-wide and set only once the files exist.
            Environment.SetEnvironmentVariable("EWS_MAILBOX_ROOT", m_root);
        }

        public void Dispose()
        {
            Directory.Delete(m_root, true);
        }

        private static EWSViewer Open()
        {
            // Show followed by DoEvents lets the form's load handling run before the test inspects
            // its controls.
            EWSViewer viewer = new EWSViewer(new ExchangeWebConfig(Me, null, "secret", "https://mail.example.org/EWS/Exchange.asmx"));
            viewer.Show();
            Application.DoEvents();
            return viewer;
        }

        private static IEnumerable<Control> All(Control parent)
        {
            // This flattens the tree depth-first, with each control followed by all its
            // descendants, so Single can find a control at any depth.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        private static TreeNode Node(EWSViewer viewer, params string[] path)
        {
            TreeNode node = All(viewer).OfType<TreeView>().Single().Nodes[0];
            foreach (string part in path)
            {
                node.Expand();
                // Expanding a node loads its children first. A child matches either by its exact
                // text or by its text followed by an unread count such as Projects (3).
                node = node.Nodes.Cast<TreeNode>().Single(n => n.Text == part || n.Text.StartsWith(part + " ("));
            }
            return node;
        }

        private static void Select(EWSViewer viewer, params string[] path)
        {
            TreeNode node = Node(viewer, path);
            // Setting SelectedNode raises the selection, and DoEvents then processes the messages
            // it queued so the grid is filled before the caller reads it.
            node.TreeView.SelectedNode = node;
            Application.DoEvents();
        }

        private static void Click(Control form, string caption)
        {
            // Single fails the test when no toolbar item, or more than one, carries this caption.
            // Some captions change with the selected folder.
            All(form).OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).Single(i => i.Text == caption).PerformClick();
        }

        private static DataGridView Grid(EWSViewer viewer)
        {
            return All(viewer).OfType<DataGridView>().Single();
        }

        private static string[] Subjects(EWSViewer viewer)
        {
            DataGridView grid = Grid(viewer);
            return grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["gcolSubject"].Value).ToArray();
        }

        /// <summary>
        /// Answers the dialogs the viewer opens while action runs: a message box is noted and closed, a folder browser
        /// picks m_browseTo.
        /// </summary>
        private void WithDialogs(Action action)
        {
            // A WinForms timer ticks on the UI thread even while a modal dialog runs its own
            // message loop, so the handler can reach dialogs that action is blocked on.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                {
                    // Message boxes and the form hosting a FolderBrowserDialog are told apart
                    // through the private fields msgbox_text and owner, looked up by reflection.
                    FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    FieldInfo owner = f.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null)
                        m_messages.Add((string)text.GetValue(f));
                    else if (owner?.GetValue(f) is FolderBrowserDialog fbd)
                        typeof(FolderBrowserDialog).GetField("selectedPath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(fbd, m_browseTo);
                    else
                        continue;
                    // Setting DialogResult on a modal form closes it and returns from its
                    // ShowDialog call.
                    f.DialogResult = DialogResult.OK;
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // Disposing the timer stops it, so no ticks outlive the action.
                timer.Dispose();
            }
        }

        [Fact]
        public void FolderTree_ShowsMailboxAndLoadsSubfoldersOnExpand()
        {
            using (EWSViewer viewer = Open())
            {
                TreeNode root = Node(viewer);
                // The root node is labelled with the mailbox address and is already expanded when
                // the form opens.
                Assert.Equal("Postfach [" + Me + "]", root.Text);
                Assert.True(root.IsExpanded);
                Assert.Contains("Sent Items", root.Nodes.Cast<TreeNode>().Select(n => n.Text));

                TreeNode inbox = Node(viewer, "Inbox");
                Assert.Equal("inbox", inbox.ImageKey);
                // A folder that has not been expanded holds a single Loading... child until it is
                // expanded.
                Assert.Equal("Loading...", inbox.Nodes.Cast<TreeNode>().Single().Text);
                TreeNode projects = Node(viewer, "Inbox", "Projects");
                // Three unread mails show as (3) after the name and as a bold node font.
                Assert.Equal("Projects (3)", projects.Text);
                Assert.True(projects.NodeFont.Bold);
                Assert.Equal("Sub", Node(viewer, "Inbox", "Projects", "Sub").Text);
            }
        }

        [Fact]
        public void SelectingFolder_ListsMails50APage_WithPrevNext()
        {
            using (EWSViewer viewer = Open())
            {
                Select(viewer, "Inbox", "Projects");
                Button next = (Button)viewer.Controls.Find("cmdNext", true).Single();
                Button prev = (Button)viewer.Controls.Find("cmdPrev", true).Single();
                Label page = (Label)viewer.Controls.Find("lblPageIndex", true).Single();

                string[] first = Subjects(viewer);
                // Page 1 shows mails 120 down to 71. Rows 0 to 2 are the unread mails 120, 119 and
                // 118 and have bold sender cells, while row 3 is mail 117, which is read and has
                // no font set.
                Assert.Equal(50, first.Length);
                Assert.Equal("Mail 120", first[0]);
                Assert.Equal("Element 1 bis 50 von 120", page.Text);
                Assert.StartsWith("Bernd Koch", (string)Grid(viewer).Rows[0].Cells["gcolSenderName"].Value);
                Assert.True(Grid(viewer).Rows[0].Cells["gcolSenderName"].Style.Font.Bold);
                Assert.Null(Grid(viewer).Rows[3].Cells["gcolSenderName"].Style.Font);
                // Previous is disabled on the first page.
                Assert.False(prev.Enabled);

                // A page that cannot be read throws and leaves the grid on its page.
                string projects = Path.Combine(m_root, Me, "Inbox", "Projects");
                // Moving the folder away makes reading the next page fail, and the IOException
                // comes straight out of PerformClick.
                Directory.Move(projects, projects + ".away");
                Assert.ThrowsAny<IOException>(() => next.PerformClick());
                Directory.Move(projects + ".away", projects);

                // Two further clicks reach page 3 only if the failed click left the page index at
                // 1.
                next.PerformClick();
                next.PerformClick();
                // Page 3 holds items 101 to 120, which are mails 20 down to 1, and Next is
                // disabled on the last page.
                Assert.Equal(Enumerable.Range(1, 20).Select(i => $"Mail {21 - i:000}"), Subjects(viewer));
                Assert.Equal("Element 101 bis 120 von 120", page.Text);
                Assert.False(next.Enabled);

                prev.PerformClick();
                // Going back from page 3 shows page 2, which starts at item 51, the mail numbered
                // 120 - 50 = 70.
                Assert.Equal("Mail 070", Subjects(viewer)[0]);
                Assert.True(next.Enabled && prev.Enabled);

                Select(viewer, "Inbox", "Projects", "Sub");
                // An empty folder clears the grid and shows Keine Elemente instead of a range.
                Assert.Empty(Subjects(viewer));
                Assert.Equal("Keine Elemente", page.Text);
            }
        }

        [Fact]
        public void SelectFolderPath_ClosesWithOk_AndFolderPathFromWellKnownFolder()
        {
            using (EWSViewer viewer = new EWSViewer(new ExchangeWebConfig(Me, null, "secret", "https://mail.example.org/EWS/Exchange.asmx")))
            {
                // ShowDialog blocks, so the selection and the click run in a timer tick inside the
                // dialog's loop. Stop comes first so the tick fires only once.
                Timer timer = new Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    Select(viewer, "Inbox", "Projects", "Sub");
                    Click(viewer, "Select folder path");
                };
                timer.Start();
                // Choosing a folder path closes the dialog with OK. FolderPath holds the path
                // below the mailbox, joined with '/'.
                Assert.Equal(DialogResult.OK, viewer.ShowDialog());
                timer.Dispose();
                Assert.Equal("Inbox/Projects/Sub", viewer.FolderPath);
            }
        }

        [Fact]
        public void CopyFolderPath_PutsPathOnClipboard_OrSaysNoneSelected()
        {
            using (EWSViewer viewer = Open())
            {
                // With no folder selected, the toolbar item reads Path and clicking it shows a
                // message instead of copying anything.
                WithDialogs(() => Click(viewer, "Path"));
                Assert.Equal(new[] { "No folder selected" }, m_messages);

                Select(viewer, "Inbox", "Projects");
                // After a selection, the same toolbar item's caption is the folder path itself.
                WithDialogs(() => Click(viewer, "Inbox/Projects"));
                Assert.Equal("Path has been copied to clipboard", m_messages.Last());
                Assert.Equal("Inbox/Projects", Clipboard.GetText());
            }
        }

        [Fact]
        public void Export_WritesSelectedMailsWithMetaFiles_IntoChosenFolder()
        {
            using (EWSViewer viewer = Open())
            {
                Select(viewer, "Inbox", "Projects");
                DataGridView grid = Grid(viewer);
                // On the newest-first page, rows 0 and 2 are mails 120 and 118.
                grid.ClearSelection();
                grid.Rows[0].Selected = true;
                grid.Rows[2].Selected = true;
                m_browseTo = Path.Combine(m_root, "export");
                Directory.CreateDirectory(m_browseTo);

                // The export asks for a target folder, answered with m_browseTo, and then reports
                // the count in a message box.
                WithDialogs(() => Click(viewer, "Export"));

                Assert.Equal(new[] { "2 emails have been exported." }, m_messages);
                // Each exported mail gives one .eml file and one .xml metadata file. The metadata
                // carries the subject, the folder path with backslashes, and the mailbox address.
                string[] metas = Directory.GetFiles(m_browseTo, "*.xml");
                Assert.Equal(2, metas.Length);
                Assert.Equal(2, Directory.GetFiles(m_browseTo, "*.eml").Length);
                string meta = string.Concat(metas.Select(File.ReadAllText));
                Assert.Contains("Mail 120", meta);
                Assert.Contains("Mail 118", meta);
                Assert.Contains(@"\Inbox\Projects", meta);
                Assert.Contains(Me, meta);
                Assert.Contains("Subject: Mail 118", string.Concat(Directory.GetFiles(m_browseTo, "*.eml").Select(File.ReadAllText)));
            }
        }
    }
}
