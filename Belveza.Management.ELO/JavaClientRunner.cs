/*
 * Decides whether the client is running by looking for its JVM processes by name. It can
 * optionally consider only processes in the caller's session, and optionally require a main window
 * title matching the logged-in regex from JavaClientGlobals.
 */
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace Belveza.Management.ELO
{
    /// <summary>
    /// Helper class for java client
    /// </summary>
    public static class JavaClientRunner
    {
        /// <summary>
        /// Is client running
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="checkWindowTitle"></param>
        /// <returns></returns>
        public static bool IsClientRunning(bool currentUser = true, bool checkWindowTitle = true)
        {
            int currentSessionID = Process.GetCurrentProcess().SessionId;

            bool retVal = false;
            string[] processNamesToCheck = { "ELOJavaClient", "ELOJavaClientw" };

            // Each process name that has processes in scope overwrites the result, so the last
            // such name decides; names with none leave the result unchanged.
            foreach(var processToCheck in processNamesToCheck)
            {
                Process[] procs = Process.GetProcessesByName(processToCheck);
                if (procs != null && procs.Length != 0)
                {
                    if (currentUser)
                    {
                        // java process only for this session
                        procs = procs.Where(i => i.SessionId == currentSessionID).ToArray();
                    }

                    if (procs.Length > 0)
                    {
                        // Only the first process of a name is checked; an empty title, as for a
                        // process without a main window, fails the title match.
                        string title = procs[0].MainWindowTitle;
                        retVal = true;

                        if (checkWindowTitle)
                        {
                            Regex r = new Regex(JavaClientGlobals.MainWindowTitleLoggedIn);
                            Match match = r.Match(title);
                            retVal = match.Success;
                        }
                    }
                }
            }
        
            return retVal;
        }

    }
}
