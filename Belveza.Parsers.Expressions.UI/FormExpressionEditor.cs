using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Belveza.Forms;
using CYMEVEL.Data.Common;

namespace Belveza.Parsers.Expressions.UI
{
	/// <summary>
	/// Editor for the expression files of a folder. In <see cref="ExpressionEditorViewMode.DataQuery"/> mode these are SQL
	/// queries (*.sql) that can be run against a data source of <see cref="DataSourceList"/>; a placeholder <c>{name}</c>
	/// in a query is bound as a command parameter whose value comes from the chosen property bag of <see cref="PropertyBagsDir"/>.
	/// </summary>
	public class FormExpressionEditor : Form
	{
		public enum ExpressionEditorViewMode
		{
			DataQuery
		}

		const string QueryExtension = ".sql";
		readonly ListBox m_files = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
		readonly TextBox m_editor = new TextBox { Dock = DockStyle.Fill, Multiline = true, AcceptsReturn = true, AcceptsTab = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 10) };
		readonly DataGridView m_grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false };
		readonly ToolStripComboBox m_dataSources = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList, AutoSize = false, Width = 250 };
		readonly ToolStripComboBox m_propertyBags = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
		readonly ToolStripStatusLabel m_status = new ToolStripStatusLabel();
		string m_currentFile;
		bool m_modified;

		/// <param name="viewMode">What the expressions are (only data queries).</param>
		/// <param name="allowEdit">Whether expressions may be created, changed and saved.</param>
		public FormExpressionEditor(ExpressionEditorViewMode viewMode, bool allowEdit)
		{
			Text = "Query Designer";
			Size = new Size(1000, 700);
			StartPosition = FormStartPosition.CenterParent;
			ToolStrip tools = new ToolStrip();
			ToolStripButton btnNew = new ToolStripButton("New", null, (s, e) => NewFile()) { Enabled = allowEdit };
			ToolStripButton btnSave = new ToolStripButton("Save", null, (s, e) => SaveFile()) { Enabled = allowEdit };
			tools.Items.AddRange(new ToolStripItem[] { btnNew, btnSave, new ToolStripSeparator(), new ToolStripButton("Run", null, (s, e) => RunQuery()), new ToolStripLabel("Data source:"), m_dataSources, new ToolStripLabel("Parameters:"), m_propertyBags });
			m_editor.ReadOnly = !allowEdit;
			m_editor.TextChanged += (s, e) => m_modified = true;
			m_files.SelectedIndexChanged += (s, e) => OpenFile();
			SplitContainer queryAndResult = new SplitContainer { Orientation = Orientation.Horizontal, Size = new Size(800, 650), SplitterDistance = 250, Dock = DockStyle.Fill };
			queryAndResult.Panel1.Controls.Add(m_editor);
			queryAndResult.Panel2.Controls.Add(m_grid);
			SplitContainer main = new SplitContainer { Size = new Size(1000, 650), SplitterDistance = 200, FixedPanel = FixedPanel.Panel1, Dock = DockStyle.Fill };
			main.Panel1.Controls.Add(m_files);
			main.Panel2.Controls.Add(queryAndResult);
			StatusStrip statusStrip = new StatusStrip();
			statusStrip.Items.Add(m_status);
			Controls.Add(main);
			Controls.Add(tools);
			Controls.Add(statusStrip);
		}

		public DataSourceList DataSourceList { get; set; }

		/// <summary>
		/// The folder holding the expression files.
		/// </summary>
		public string ExpressionDir { get; set; }

		/// <summary>
		/// The folder holding the property bags: files of <c>name=value</c> lines giving the query parameters.
		/// </summary>
		public string PropertyBagsDir { get; set; }

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (DataSourceList != null)
				m_dataSources.Items.AddRange(DataSourceList.ToArray());
			if (m_dataSources.Items.Count > 0)
				m_dataSources.SelectedIndex = 0;
			m_propertyBags.Items.Add("(none)");
			if (Directory.Exists(PropertyBagsDir))
				m_propertyBags.Items.AddRange(Directory.GetFiles(PropertyBagsDir).Select(Path.GetFileName).OrderBy(n => n).ToArray());
			m_propertyBags.SelectedIndex = 0;
			ListFiles(null);
		}

		void ListFiles(string select)
		{
			m_files.Items.Clear();
			if (Directory.Exists(ExpressionDir))
				m_files.Items.AddRange(Directory.GetFiles(ExpressionDir, "*" + QueryExtension).Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToArray());
			m_files.SelectedItem = select;
		}

		/// <summary>
		/// Offers to save unsaved changes; false when the user cancels.
		/// </summary>
		bool ConfirmSave(MessageBoxButtons buttons)
		{
			if (!m_modified || m_currentFile == null || m_editor.ReadOnly)
				return true;
			DialogResult answer = MessageBox.Show("Save changes to " + Path.GetFileName(m_currentFile) + "?", "QUESTION", buttons, MessageBoxIcon.Question);
			if (answer == DialogResult.Yes)
				SaveFile();
			return answer != DialogResult.Cancel;
		}

		void OpenFile()
		{
			ConfirmSave(MessageBoxButtons.YesNo);
			m_currentFile = m_files.SelectedItem == null ? null : Path.Combine(ExpressionDir, m_files.SelectedItem + QueryExtension);
			m_editor.Text = m_currentFile == null ? "" : File.ReadAllText(m_currentFile);
			m_modified = false;
			m_status.Text = m_currentFile ?? "";
		}

		void NewFile()
		{
			string name = "";
			if (!DialogTools.PromptInput("Name of the new query", "New query", false, ref name) || name.Trim().Length == 0)
				return;
			string file = Path.Combine(ExpressionDir, name.Trim() + QueryExtension);
			if (File.Exists(file))
			{
				DialogTools.ShowAlertBox("A query of that name exists already: " + file);
				return;
			}
			Directory.CreateDirectory(ExpressionDir);
			File.WriteAllText(file, "");
			ListFiles(name.Trim());
		}

		void SaveFile()
		{
			if (m_currentFile == null)
				return;
			File.WriteAllText(m_currentFile, m_editor.Text);
			m_modified = false;
			m_status.Text = "Saved " + m_currentFile;
		}

		/// <summary>
		/// The name/value pairs of the chosen property bag (none when "(none)" is chosen).
		/// </summary>
		Dictionary<string, string> ReadPropertyBag()
		{
			Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			if (m_propertyBags.SelectedIndex > 0)
			{
				foreach (string line in File.ReadAllLines(Path.Combine(PropertyBagsDir, (string)m_propertyBags.SelectedItem)))
				{
					int eq = line.IndexOf('=');
					if (eq > 0 && !line.TrimStart().StartsWith("#"))
						values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
				}
			}
			return values;
		}

		/// <summary>
		/// Runs the selected text of the editor (all of it when nothing is selected) and shows the rows it returns.
		/// </summary>
		void RunQuery()
		{
			DataSource dataSource = m_dataSources.SelectedItem as DataSource;
			if (dataSource == null)
			{
				DialogTools.ShowAlertBox("Choose a data source first.");
				return;
			}
			string sql = m_editor.SelectionLength > 0 ? m_editor.SelectedText : m_editor.Text;
			Cursor = Cursors.WaitCursor;
			try
			{
				Dictionary<string, string> values = ReadPropertyBag();
				DataTable result = dataSource.Query(sql, new Regex(@"\{([\w.]+)\}"), m =>
				{
					string value;
					return values.TryGetValue(m.Groups[1].Value, out value) ? value : null;
				});
				// Columns the reader marks read-only (e.g. of views) leave the grid blank under Mono.
				foreach (DataColumn column in result.Columns)
					column.ReadOnly = false;
				m_grid.DataSource = result;
				m_status.Text = result.Rows.Count + " rows";
			}
			catch (Exception ex)
			{
				m_status.Text = ex.Message;
				DialogTools.ShowAlertBox("Query failed: " + ex.Message);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			e.Cancel = !ConfirmSave(MessageBoxButtons.YesNoCancel);
		}
	}
}
