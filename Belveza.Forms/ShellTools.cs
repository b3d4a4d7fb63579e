using System;
using System.Diagnostics;

namespace Belveza.Forms
{
	/// <summary>
	/// Opens documents, folders and URLs with the desktop's handler.
	/// </summary>
	public static class ShellTools
	{
		/// <summary>
		/// Opens the file, folder or URL through the shell on Windows and through xdg-open elsewhere
		/// (Mono's shell execute does not hand these on to xdg-open).
		/// </summary>
		public static Process Open(string target)
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				return Process.Start(target);
			return Process.Start(new ProcessStartInfo("xdg-open", "\"" + target + "\"") { UseShellExecute = false });
		}
	}
}
