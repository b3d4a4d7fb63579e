using System;
using System.Drawing;
using System.Windows.Forms;

namespace Belveza.Forms
{
	/// <summary>
	/// A control hosted in a <see cref="ModalDialog"/> that decides when OK may be pressed and whether the dialog may close.
	/// </summary>
	public interface IModalDialogControl
	{
		bool OkEnabled { get; }

		event EventHandler OkEnabledChanged;

		/// <summary>
		/// Called with the result the dialog is closing with; false keeps it open.
		/// </summary>
		bool OnDialogClose(ref DialogResult result);
	}

	/// <summary>
	/// A dialog showing <see cref="MainControl"/> in a titled group, with OK and Cancel.
	/// </summary>
	public class ModalDialog : Form
	{
		readonly GroupBox m_group = new GroupBox { Dock = DockStyle.Fill };
		Button m_ok;
		Control m_mainControl;

		public ModalDialog()
		{
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			ShowInTaskbar = false;
			Padding = new Padding(8);
			Controls.Add(m_group);
			DialogTools.AddOkCancel(this);
			m_ok = (Button)AcceptButton;
		}

		public string TextGroupControl
		{
			get { return m_group.Text; }
			set { m_group.Text = value; }
		}

		/// <summary>
		/// The hosted control; the dialog is sized to fit it.
		/// </summary>
		public Control MainControl
		{
			get { return m_mainControl; }
			set
			{
				m_group.Controls.Clear();
				m_mainControl = value;
				if (value == null)
					return;
				Size size = value.Size;
				value.Dock = DockStyle.Fill;
				m_group.Controls.Add(value);
				ClientSize = new Size(size.Width + 30, size.Height + 80);
				if (value is IModalDialogControl dialogControl)
				{
					m_ok.Enabled = dialogControl.OkEnabled;
					dialogControl.OkEnabledChanged += (s, e) => m_ok.Enabled = dialogControl.OkEnabled;
				}
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (m_mainControl is IModalDialogControl dialogControl)
			{
				DialogResult result = DialogResult;
				e.Cancel = !dialogControl.OnDialogClose(ref result);
				DialogResult = e.Cancel ? DialogResult.None : result;
			}
		}
	}
}
