/*
 * Shows the branding's product name, the version and the vendor name in a fixed dialog closed by
 * one OK button.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Belveza.Ftp4Elo.Configuration.UI.Forms
{
	/// <summary>
	/// Product, version and vendor of the program.
	/// </summary>
	public class FormAbout : Form
	{
		public FormAbout()
		{
			Branding branding = Branding.GetBranding();
			Version version;
			try
			{
				version = VersionHelper.GetPackageVersion();
			}
			catch (Exception)
			{
				// Used when the package version can't be read; without an entry assembly, this
				// assembly's version is shown.
				version = (Assembly.GetEntryAssembly() ?? typeof(FormAbout).Assembly).GetName().Version;
			}
			Text = "About " + branding.ProductName;
			ClientSize = new Size(360, 170);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			Padding = new Padding(12);
			string text = branding.ProductName + "\r\nVersion " + version + "\r\n\r\n" + branding.VendorName;
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
			Controls.Add(new Label { Text = text, Dock = DockStyle.Fill });
			Controls.Add(ok);
			// OK is both accept and cancel button, so Enter and Esc both close the dialog.
			AcceptButton = CancelButton = ok;
		}
	}
}
