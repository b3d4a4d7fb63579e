using System.Drawing;
using System.Windows.Forms;
using Belveza.Forms;

namespace Belveza.Ftp4Elo.Configuration.UI.Forms
{
	/// <summary>
	/// Edits the properties of an object in a dialog.
	/// </summary>
	public static class PropertyEditor
	{
		/// <summary>
		/// Shows the object's properties in a property grid; true when closed with OK.
		/// </summary>
		public static bool Edit(object obj, string title)
		{
			using (ModalDialog dlg = new ModalDialog { Text = title, TextGroupControl = obj.GetType().Name })
			{
				dlg.MainControl = new PropertyGrid { SelectedObject = obj, Size = new Size(460, 420) };
				return dlg.ShowDialog() == DialogResult.OK;
			}
		}
	}
}
