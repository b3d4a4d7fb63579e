using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Belveza.Forms
{
	/// <summary>
	/// Small prompts and message boxes, and form positions kept across runs.
	/// </summary>
	public static class DialogTools
	{
		static bool m_restoring;

		[DllImport("user32.dll")]
		static extern bool SetProcessDPIAware();

		/// <summary>
		/// The per-user file holding one line per form: type name, left, top, width, height, maximized.
		/// </summary>
		static string PositionFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Belveza", "FormPositions.txt");

		/// <summary>
		/// Marks the process DPI aware (user32; Windows only, elsewhere nothing to do).
		/// </summary>
		public static void SetDPIAwareFlag()
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				SetProcessDPIAware();
		}

		/// <summary>
		/// Offers the options in a list; returns the chosen index, or -1 when cancelled.
		/// </summary>
		public static int PromptOptions(string title, string[] options, int width, int height)
		{
			using (Form form = CreatePrompt(title, width, height))
			{
				ListBox list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
				list.Items.AddRange(options);
				if (options.Length > 0)
					list.SelectedIndex = 0;
				list.DoubleClick += (s, e) => { if (list.SelectedIndex >= 0) form.DialogResult = DialogResult.OK; };
				form.Controls.Add(list);
				list.BringToFront();
				form.ActiveControl = list;
				return form.ShowDialog() == DialogResult.OK ? list.SelectedIndex : -1;
			}
		}

		/// <summary>
		/// Asks for one line of text (masked when <paramref name="masked"/>); true when confirmed with OK.
		/// </summary>
		public static bool PromptInput(string prompt, string title, bool masked, ref string value)
		{
			using (Form form = CreatePrompt(title, 400, 130))
			{
				TextBox text = new TextBox { Dock = DockStyle.Top, Text = value ?? "", UseSystemPasswordChar = masked };
				form.Controls.Add(text);
				form.Controls.Add(new Label { Dock = DockStyle.Top, Text = prompt, Height = 24 });
				form.ActiveControl = text;
				if (form.ShowDialog() != DialogResult.OK)
					return false;
				value = text.Text;
				return true;
			}
		}

		/// <summary>
		/// A dialog of that size with OK and Cancel buttons at the bottom.
		/// </summary>
		static Form CreatePrompt(string title, int width, int height)
		{
			Form form = new Form { Text = title, Size = new Size(width, height), StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, Padding = new Padding(8) };
			AddOkCancel(form);
			return form;
		}

		/// <summary>
		/// Docks OK and Cancel buttons at the bottom of the form (accept and cancel buttons).
		/// </summary>
		internal static void AddOkCancel(Form form)
		{
			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
			Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(ok);
			form.Controls.Add(buttons);
			form.AcceptButton = ok;
			form.CancelButton = cancel;
		}

		public static void ShowInfoBox(string text)
		{
			MessageBox.Show(text, "INFO", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public static void ShowAlertBox(string text)
		{
			MessageBox.Show(text, "PROBLEM", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		static Dictionary<string, string> ReadPositions()
		{
			Dictionary<string, string> positions = new Dictionary<string, string>();
			if (File.Exists(PositionFile))
			{
				foreach (string line in File.ReadAllLines(PositionFile))
				{
					int tab = line.IndexOf('\t');
					if (tab > 0)
						positions[line.Substring(0, tab)] = line.Substring(tab + 1);
				}
			}
			return positions;
		}

		/// <summary>
		/// Stores the bounds of a visible, not minimized form (the normal bounds when maximized).
		/// </summary>
		public static void SaveFormPosition(Form form)
		{
			if (m_restoring || !form.Visible || form.WindowState == FormWindowState.Minimized)
				return;
			bool maximized = form.WindowState == FormWindowState.Maximized;
			Rectangle r = maximized ? form.RestoreBounds : form.Bounds;
			Dictionary<string, string> positions = ReadPositions();
			positions[form.GetType().FullName] = string.Join("\t", r.X, r.Y, r.Width, r.Height, maximized);
			Directory.CreateDirectory(Path.GetDirectoryName(PositionFile));
			File.WriteAllLines(PositionFile, positions.Select(p => p.Key + "\t" + p.Value));
		}

		/// <summary>
		/// Puts the form back where it was saved, if that place is still on a screen.
		/// </summary>
		public static void RestoreFormPosition(Form form)
		{
			string value;
			if (!ReadPositions().TryGetValue(form.GetType().FullName, out value))
				return;
			string[] parts = value.Split('\t');
			int x, y, w, h;
			if (parts.Length < 5 || !int.TryParse(parts[0], out x) || !int.TryParse(parts[1], out y) || !int.TryParse(parts[2], out w) || !int.TryParse(parts[3], out h))
				return;
			Rectangle r = new Rectangle(x, y, w, h);
			if (!Screen.AllScreens.Any(s => s.WorkingArea.IntersectsWith(r)))
				return;
			m_restoring = true;
			try
			{
				form.WindowState = FormWindowState.Normal;
				form.Bounds = r;
				if (parts[4] == bool.TrueString)
					form.WindowState = FormWindowState.Maximized;
			}
			finally
			{
				m_restoring = false;
			}
		}
	}
}
