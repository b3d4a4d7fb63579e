using System;
using System.IO;
using System.Reflection;
using Belveza.Ftp4Elo.Configuration;

// In the program's namespace so it wins over System.Windows.Forms.Shortcut there.
namespace FTP4ELOConfig
{
    /// <summary>
    /// A desktop link to the running program.
    /// </summary>
    public static class Shortcut
    {
        /// <summary>
        /// Creates "PRODUCT Configuration" on the desktop, starting the program in the current directory:
        /// a .lnk (WScript.Shell) on Windows, a .desktop entry running it with mono elsewhere
        /// (in $XDG_DESKTOP_DIR or ~/Desktop). An existing link is kept unless overwrite. Returns the link's path.
        /// </summary>
        public static string MakeDesktopLink(bool overwrite)
        {
            string exe = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location;
            string name = Branding.GetBranding().ProductName + " Configuration";
            string cwd = Environment.CurrentDirectory;
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            string desktop = (windows ? null : Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR")) ?? Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string link = Path.Combine(desktop, name + (windows ? ".lnk" : ".desktop"));
            if (File.Exists(link) && !overwrite)
                return link;
            Directory.CreateDirectory(desktop);
            if (windows)
            {
                Type shellType = Type.GetTypeFromProgID("WScript.Shell");
                object shell = Activator.CreateInstance(shellType);
                object lnk = shellType.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { link });
                Type lnkType = lnk.GetType();
                lnkType.InvokeMember("TargetPath", BindingFlags.SetProperty, null, lnk, new object[] { exe });
                lnkType.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, lnk, new object[] { cwd });
                lnkType.InvokeMember("Save", BindingFlags.InvokeMethod, null, lnk, null);
            }
            else
            {
                File.WriteAllText(link, "[Desktop Entry]\nType=Application\nName=" + name + "\nExec=mono \"" + exe + "\"\nPath=" + cwd + "\nTerminal=false\n");
            }
            return link;
        }
    }
}
