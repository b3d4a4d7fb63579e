/*
 * Calls HTTP script functions on localhost at a port read from the current user's client
 * preferences. CallHttpScript gets that port from GetScriptHttpPort, builds the URL from it and
 * the function name, and returns the response body as text.
 */
using Microsoft.Win32;
using Belveza.Net.WebClient;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belveza.Management.ELO
{
    /// <summary>
    /// Helper class for java client
    /// </summary>
    public class JavaClientScriptCaller
    {
        /// <summary>
        /// Get script port http
        /// </summary>
        /// <returns></returns>
        public static int? GetScriptHttpPort()
        {
            int? scriptPort = null;


            // Registry key names are case-insensitive, so this is the same key other classes open
            // with ELO Digital Office; only the current user's hive is read.
            using (var jClient = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\JavaSoft\Prefs\Elo Digital Office\eloenterprise"))
            {
                if (jClient != null)
                {
                    // The port is stored as text and returned only when it parses as an integer; a
                    // missing or non-numeric value gives null.
                    var portName = Convert.ToString(jClient.GetValue("socketserverport"));
                    if (!string.IsNullOrEmpty(portName))
                    {
                        if (int.TryParse(portName, out var foundPort))
                        {
                            scriptPort = foundPort;
                        }
                    }
                }
            }

            return scriptPort;
        }

        /// <summary>
        /// Calls the client script (http) and returns reponse string
        /// </summary>
        /// <param name="functionName"></param>
        /// <param name="parameters"></param>
        public static string CallHttpScript(string functionName, Dictionary<string, string> parameters = null)
        {
            string response = null;
            var scriptPort = JavaClientScriptCaller.GetScriptHttpPort();
            if (!functionName.StartsWith("http"))
                functionName = "http" + functionName;

            // A missing, zero or negative port raises ArgumentException instead of returning null.
            if (scriptPort.HasValue && scriptPort.Value > 0)
            {

                var finalUrl = string.Format("http://localhost:{0}/script/{1}", scriptPort.Value, functionName);

                using (var wc = new WebClient6())
                {
                    if (parameters != null)
                    {
                        foreach (var key in parameters.Keys)
                        {
                            // Parameters go into the WebClient's own QueryString, which is
                            // appended to the URL on download.
                            wc.QueryString.Add(key, parameters[key]);
                        }

                        response = wc.DownloadString(finalUrl);
                    }
                    else
                    {
                        response = wc.DownloadString(finalUrl);
                    }
                }
            }
            else
            {
                throw new ArgumentException("Script port cannot be extracted from registry. Possibly ELO JavaClient is not running");
            }

            return response;
        }


    }
}
