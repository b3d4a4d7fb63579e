/*
 * Gives the tests one long-lived STA thread that owns every WinForms object. Run posts a body to a
 * queue consumed on that thread, blocks until the body finishes, and rethrows its exception with
 * the original stack. Handlers and Program.Main open modal dialogs that block the calling code, so
 * Answer and RunProgram start a WinForms timer before the call. Its ticks run inside the modal
 * message loop, spot a newly visible form and post the next scripted action to it. Find, Click,
 * Field and Handler reach controls, private fields and private handler methods. The static
 * constructor creates Home/bin/x64 and makes it the current directory.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Belveza.Ftp4Elo.Configuration;
using Belveza.Ftp4Elo.Configuration.UI;
using ConfigProgramJobs.Tests;
using FTP4ELOConfig;
using Xunit;
using Action = System.Action;

namespace ConfigProgram.Tests
{
    /// <summary>
    /// Runs the program's window on one UI thread, answers its dialogs and calls its handlers.
    /// </summary>
    static class Ui
    {
        /// <summary>
        /// Holds the work items for the UI thread, consumed in order by the single thread started
        /// in the static constructor.
        /// </summary>
        static readonly BlockingCollection<Action> m_queue = new BlockingCollection<Action>();

        /// <summary>The installation all tests use (the JSON store stays bound to its config folder).</summary>
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "cfgprogram_" + Guid.NewGuid().ToString("N"));
        public static readonly string ServerXml = Path.Combine(Home, "res", "conf", "server.xml");

        static Ui()
        {
            // The program runs from home/bin/x64, so relative files such as layout.xml land there,
            // and res/conf is reached relative to it.
            Directory.CreateDirectory(Path.Combine(Home, "bin", "x64"));
            Environment.CurrentDirectory = Path.Combine(Home, "bin", "x64");
            Thread t = new Thread(() =>
            {
                foreach (Action a in m_queue.GetConsumingEnumerable())
                    a();
            }) { IsBackground = true };
            // WinForms, the clipboard and the common dialogs need a single-threaded apartment, and
            // it must be set before Start.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        /// <summary>Runs body on the UI thread.</summary>
        public static void Run(Action body)
        {
            Exception error = null;
            // Exceptions are caught on the UI thread, so the loop keeps serving later tests. The
            // caller waits on the event and rethrows.
            ManualResetEventSlim done = new ManualResetEventSlim();
            m_queue.Add(() =>
            {
                try { body(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            done.Wait();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Runs action; each dialog it opens gets the next answer, which must close it.</summary>
        public static void Answer(Action action, params Action<Form>[] answers)
        {
            Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
            // Forms already open, such as the main window, are never treated as dialogs.
            HashSet<Form> seen = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            Exception error = null;
            // A WinForms timer also ticks while a modal dialog's loop runs, which lets answers
            // reach dialogs opened by action.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // Takes the first visible form not yet answered. FormMain is excluded, so the
                    // main window is never taken for a dialog.
                    Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && !seen.Contains(x) && !(x is FormMain));
                    if (f == null)
                        return;
                    seen.Add(f);
                    // A dialog beyond the supplied answers gets one that throws. The catch below
                    // records that error and closes the dialog so the call can return.
                    Action<Form> answer = queue.Count > 0 ? queue.Dequeue() : x => throw new Exception("Unexpected dialog: " + x.Text);
                    // BeginInvoke runs the answer after the tick handler returns, from the
                    // dialog's own message loop.
                    f.BeginInvoke((Action)(() =>
                    {
                        try { answer(f); }
                        catch (Exception ex) { error = error ?? ex; f.Close(); }
                    }));
                };
                timer.Start();
                action();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            // A leftover answer means an expected dialog never appeared.
            Assert.Empty(queue);
        }

        /// <summary>
        /// Walks the child controls depth first, and also searches inside controls that matched.
        /// </summary>
        public static IEnumerable<T> Find<T>(Control c)
        {
            foreach (Control x in c.Controls)
            {
                if (x is T t)
                    yield return t;
                foreach (T y in Find<T>(x))
                    yield return y;
            }
        }

        public static void Click(Form f, string text)
        {
            // Ampersands mark access keys in captions, so '&OK' matches 'OK'. First throws if no
            // button matches.
            Find<Button>(f).First(b => b.Text.Replace("&", "") == text).PerformClick();
        }

        public static T Field<T>(object o, string name)
        {
            // Looks only at non-public instance fields of the object's runtime type. An unknown
            // name makes GetField return null, so GetValue then throws.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>Calls a ribbon handler of the form as a click does.</summary>
        public static void Handler(FormMain form, string name)
        {
            try
            {
                // The handler receives null for both sender and event args.
                typeof(FormMain).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, null });
            }
            catch (TargetInvocationException e)
            {
                // Unwraps the reflection exception, so tests see the handler's own exception and
                // stack.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        /// <summary>Calls a handler whose last step opens a file or folder with the desktop (xdg-open, faked);
        /// returns what it opened.</summary>
        public static string HandlerOpening(FormMain form, string name)
        {
            FakePrograms.Reset("xdg-open");
            Handler(form, name);
            // Clears earlier recorded runs first, so index 0 belongs to this handler's call.
            return FakePrograms.Run("xdg-open")[0];
        }

        /// <summary>Runs Program.Main with args; whileOpen sees the main window, which is closed afterwards.</summary>
        public static void RunProgram(string[] args, Action<FormMain> whileOpen)
        {
            Exception error = null;
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // Waits for the visible main window. The timer then stops, so whileOpen runs
                    // only once.
                    FormMain f = Application.OpenForms.OfType<FormMain>().FirstOrDefault(x => x.Visible);
                    if (f == null)
                        return;
                    timer.Stop();
                    f.BeginInvoke((Action)(() =>
                    {
                        try { whileOpen(f); }
                        catch (Exception ex) { error = ex; }
                        // The form is closed even after an error, so that Main returns.
                        f.Close();
                    }));
                };
                timer.Start();
                // Main is private and static, so it is invoked by reflection. It blocks on this
                // thread until the form is closed.
                typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Opens the main window as Program.Main does for the test home.</summary>
        public static FormMain Open()
        {
            // Sets the dashboard's static paths and turns off service control before Init.
            Ftp4EloConfigDashboard.HomePath = Home;
            Ftp4EloConfigDashboard.ConfigPath = Path.GetDirectoryName(ServerXml);
            Ftp4EloConfigDashboard.LibPath = Path.Combine(Home, "common", "lib");
            Ftp4EloConfigDashboard.NoServiceControl = true;
            Ftp4EloConfigDashboard.Init();
            // Without a server.xml, an empty config bound to that path is used.
            Program.ServerConfig = File.Exists(ServerXml) ? ServerConfig.FromFile(ServerXml) : new ServerConfig(ServerXml);
            FormMain form = new FormMain();
            form.Show();
            // DoEvents lets the shown form process its pending messages before tests touch its
            // controls.
            Application.DoEvents();
            return form;
        }

        public static TreeNode Node(FormMain form, string text)
        {
            return Field<TreeView>(form, "tvExplorer").Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == text);
        }

        /// <summary>Selects the section's node; returns the control of its panel.</summary>
        public static Control Select(FormMain form, TreeNode node)
        {
            node.TreeView.SelectedNode = node;
            Application.DoEvents();
            // JSON panels carry the .json extension in their title, while their tree nodes do not,
            // so both titles are tried.
            return (Control)Ftp4EloConfigDashboard.GetInstance().DockManager.Panels.Single(p => p.Text == node.Text || p.Text == node.Text + ".json").Tag;
        }

        /// <summary>Writes a server.xml holding import jobs of those aliases.</summary>
        public static ServerConfig WriteConfig(params string[] aliases)
        {
            ServerConfig config = new ServerConfig(ServerXml);
            foreach (string alias in aliases)
                config.ImportDirectories.Add(new ImportDir { Alias = alias, Path = "/data/" + alias });
            // Writes to ServerXml. Callers use the returned config to read the Ids that were
            // generated.
            config.Save();
            return config;
        }
    }
}
