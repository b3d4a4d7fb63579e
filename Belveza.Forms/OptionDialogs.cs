using System.Collections;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Belveza.Forms
{
	/// <summary>
	/// A prompt over a list of options with OK and Cancel.
	/// </summary>
	public class OptionDialog : Form
	{
		readonly Label m_prompt = new Label { Dock = DockStyle.Top, Height = 28 };

		protected OptionDialog()
		{
			Size = new Size(450, 350);
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			ShowInTaskbar = false;
			DialogTools.AddOkCancel(this);
			Padding = new Padding(8);
			Controls.Add(m_prompt);
		}

		public string PromptText
		{
			get { return m_prompt.Text; }
			set { m_prompt.Text = value; }
		}

		/// <summary>
		/// Puts the options control below the prompt, filling the rest of the dialog; it has the focus when the dialog opens.
		/// </summary>
		protected void AddOptionsControl(Control control)
		{
			control.Dock = DockStyle.Fill;
			Controls.Add(control);
			control.BringToFront();
			ActiveControl = control;
		}

		/// <summary>
		/// A check list over the captions of the table; OK writes the checks back to the table.
		/// </summary>
		public static CheckButtonDialog CreateCheckButtonDialog(string title, string prompt, ObjectDataTable table)
		{
			CheckButtonDialog dlg = new CheckButtonDialog { Text = title, PromptText = prompt };
			DataRow[] rows = table.Rows.Cast<DataRow>().ToArray();
			dlg.SetOptions(rows.Select(r => (string)r[ObjectDataTable.CaptionColumn]).ToArray());
			for (int i = 0; i < rows.Length; i++)
				dlg.m_list.SetItemChecked(i, (bool)rows[i][ObjectDataTable.CheckColumn]);
			dlg.FormClosed += (s, e) =>
			{
				if (dlg.DialogResult == DialogResult.OK)
					for (int i = 0; i < rows.Length; i++)
						rows[i][ObjectDataTable.CheckColumn] = dlg.m_list.GetItemChecked(i);
			};
			return dlg;
		}
	}

	/// <summary>
	/// Options to check any number of.
	/// </summary>
	public class CheckButtonDialog : OptionDialog
	{
		internal readonly CheckedListBox m_list = new CheckedListBox { CheckOnClick = true, IntegralHeight = false };

		public CheckButtonDialog()
		{
			AddOptionsControl(m_list);
		}

		public void SetOptions(string[] options)
		{
			m_list.Items.Clear();
			m_list.Items.AddRange(options);
		}

		/// <summary>
		/// The indexes (boxed ints) of the checked options.
		/// </summary>
		public object[] SelectedValues => m_list.CheckedIndices.Cast<int>().Cast<object>().ToArray();
	}

	/// <summary>
	/// One choice among the rows of <see cref="DataSource"/> (a DataTable or DataRow[]), each shown by its <see cref="DisplayMember"/> column.
	/// </summary>
	public class RadioButtonDialog : OptionDialog
	{
		readonly FlowLayoutPanel m_panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
		readonly ToolTip m_toolTip = new ToolTip();
		DataRow[] m_rows = new DataRow[0];

		public RadioButtonDialog()
		{
			AddOptionsControl(m_panel);
		}

		public string DisplayMember { get; set; }

		/// <summary>
		/// The column shown as the tooltip of each option.
		/// </summary>
		public string ValueMember { get; set; }

		public object DataSource { get; set; }

		public int SelectedOptionIndex => m_panel.Controls.Cast<RadioButton>().ToList().FindIndex(r => r.Checked);

		public object SelectedOptionRow => SelectedOptionIndex < 0 ? null : m_rows[SelectedOptionIndex];

		protected override void OnLoad(System.EventArgs e)
		{
			m_rows = (DataSource is DataTable table ? table.Rows : (IEnumerable)DataSource ?? new DataRow[0]).Cast<DataRow>().ToArray();
			m_panel.Controls.Clear();
			foreach (DataRow row in m_rows)
			{
				RadioButton option = new RadioButton { Text = row[DisplayMember].ToString(), AutoSize = true, Checked = m_panel.Controls.Count == 0 };
				if (!string.IsNullOrEmpty(ValueMember))
					m_toolTip.SetToolTip(option, row[ValueMember].ToString());
				m_panel.Controls.Add(option);
			}
			base.OnLoad(e);
		}
	}
}
