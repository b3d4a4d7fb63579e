using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace Belveza.Forms
{
	/// <summary>
	/// Saves a picture of a form when Ctrl+Shift+S is pressed on it.
	/// </summary>
	public class ScreenCapture : IMessageFilter
	{
		const int WM_KEYDOWN = 0x100;
		const Keys HotKey = Keys.Control | Keys.Shift | Keys.S;
		readonly Form m_form;

		ScreenCapture(Form form)
		{
			m_form = form;
		}

		/// <summary>
		/// Watches the form's key presses (whichever child has the focus) for <see cref="HotKey"/>.
		/// </summary>
		public static void RegisterHotKey(Form form)
		{
			ScreenCapture capture = new ScreenCapture(form);
			Application.AddMessageFilter(capture);
			form.Disposed += (s, e) => Application.RemoveMessageFilter(capture);
		}

		public bool PreFilterMessage(ref Message m)
		{
			if (m.Msg != WM_KEYDOWN || ((Keys)(long)m.WParam | Control.ModifierKeys) != HotKey || Control.FromChildHandle(m.HWnd)?.FindForm() != m_form)
				return false;
			string file = Save(m_form);
			DialogTools.ShowInfoBox("Screenshot saved to " + file);
			return true;
		}

		/// <summary>
		/// Copies the form's area of the screen into a PNG file <c>&lt;form type&gt;_&lt;timestamp&gt;.png</c> in the user's home folder; returns its path.
		/// </summary>
		static string Save(Form form)
		{
			string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), form.GetType().Name + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png");
			Rectangle r = form.Bounds;
			using (Bitmap bmp = new Bitmap(r.Width, r.Height))
			{
				using (Graphics g = Graphics.FromImage(bmp))
					g.CopyFromScreen(r.Location, Point.Empty, r.Size);
				bmp.Save(file, ImageFormat.Png);
			}
			return file;
		}
	}
}
