/*
 * Finds the installed client by following its ProgId to a CLSID in HKEY_CLASSES_ROOT, and from
 * there to the LocalServer32 command line. The first token of that command line locates a server
 * executable. The client executable is then looked for two folders above the one holding that
 * server executable, and its product version fills the returned JavaClientInfo. A missing key or
 * file leaves the matching fields at their defaults instead of throwing.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Belveza.Management.ELO
{
    /// <summary>
    /// Helper for javaclient
    /// </summary>
    public static class JavaClientHelper
    {
        /// <summary>
        /// Tries to find the clientexe and client version
        /// </summary>
        /// <returns></returns>
        public static JavaClientInfo GetClientInfo(bool returnVersion = true)
        {
            var javaClientInfo = new JavaClientInfo();

            using (var keyCLSID = Registry.ClassesRoot.OpenSubKey(JavaClientGlobals.ProgId + @"\CLSID"))
            {
                if (keyCLSID != null)
                {
                    var clsid = keyCLSID.GetValue(string.Empty) as string;

                    if (returnVersion)
                    {
                        // Without a CLSID or LocalServer32 key there is no command line, and the
                        // client counts as not installed.
                        using (var keyLocalServer32 = Registry.ClassesRoot.OpenSubKey($@"CLSID\{clsid}\LocalServer32"))
                        {
                            var cmdLine = keyLocalServer32?.GetValue(string.Empty) as string;

                            if (!string.IsNullOrEmpty(cmdLine))
                            {
                                // SplitArgs handles a quoted path containing spaces, so args[0] is
                                // the executable path without its quotes.
                                string[] args = CommandLineHelper.SplitArgs(cmdLine);

                                if (args.Length > 0)
                                {
                                    var localServerExe = args[0];
                                    if (File.Exists(localServerExe))
                                    {
                                        // Three GetDirectoryName calls climb from the server exe:
                                        // D:\a\b\c\srv.exe gives D:\a, so the client is expected
                                        // at D:\a\ELOClient.exe.
                                        var clientExe = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(localServerExe)));

                                        clientExe = Path.Combine(clientExe, "ELOClient.exe");

                                        if (File.Exists(clientExe))
                                        {
                                            var clientVersionInfo = FileVersionInfo.GetVersionInfo(clientExe);
                                            javaClientInfo.ClientVersion = clientVersionInfo.ProductVersion.ToString();
                                            javaClientInfo.ClientExe = clientExe;
                                            javaClientInfo.IsInstalled = true;
                                        }
                                        else
                                        {
                                            // Set only when the server executable exists but the
                                            // derived client executable does not; IsInstalled
                                            // stays false in that case.
                                            javaClientInfo.IsClientExeMissing = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without the version lookup, the presence of the ProgId's CLSID key alone
                        // counts as installed; the CLSID value itself is not checked.
                        javaClientInfo.IsInstalled = true;
                    }
                }
            }

            return javaClientInfo;
        }
    }
}
