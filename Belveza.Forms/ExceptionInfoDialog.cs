/*
 * Builds an error window with the exception's message on top, its full text in a read-only
 * monospace box filling the middle, and a Close button at the bottom.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Belveza.Forms
{
	/// <summary>
	/// Shows an exception's message with its full text (type, stack trace, inner exceptions).
	/// </summary>
	public class ExceptionInfoDialog : Form
	{
		public ExceptionInfoDialog(Exception exception)
		{
			Text = "Error";
			Size = new Size(700, 450);
			StartPosition = FormStartPosition.CenterScreen;
			Padding = new Padding(8);
			// "\r\n" is reduced to "\n" before each "\n" becomes Environment.NewLine; in the other
			// order "\r\n" would become "\r\r\n".
			TextBox details = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 9), Text = exception.ToString().Replace("\r\n", "\n").Replace("\n", Environment.NewLine) };
			Label message = new Label { Dock = DockStyle.Top, Height = 48, Text = exception.Message };
			Button close = new Button { Text = "Close", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
			Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 32, Padding = new Padding(0, 6, 0, 0) };
			buttons.Controls.Add(close);
			// The Fill box is added first so the Top and Bottom controls, added later, take their
			// edges first and the box gets the rest.
			Controls.Add(details);
			Controls.Add(message);
			Controls.Add(buttons);
			// Enter and Escape both press Close.
			AcceptButton = close;
			CancelButton = close;
		}
	}
}
