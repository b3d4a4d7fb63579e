/*
 * Registers, detects and removes a custom URL protocol under HKEY_CLASSES_ROOT that opens a given
 * executable. Register writes the protocol key with its description, the URL Protocol marker and a
 * shell\open\command line. IsRegistered and Delete look only at whether the protocol key exists.
 */
using Microsoft.Win32;
using System.Reflection;

namespace Belveza.Management.ELO
{
    public class ShellHandlerRegistry
    {
        string m_protocol =null;
        string m_exeName = null;
        string m_description = null;

        public ShellHandlerRegistry(string protocol, string desc = null, string exeName = null)
        {
            if (string.IsNullOrEmpty(exeName))
            {
                // Without an executable, the entry assembly's own path is used, so the running
                // program handles the protocol.
                exeName = Assembly.GetEntryAssembly().Location;
            }
            if (string.IsNullOrEmpty(desc))
            {
                desc = "URL: " + protocol + " URL handler";
            }

            m_protocol = protocol;
            m_exeName = exeName;
            m_description = desc;
        }

        public string Protocol { get { return m_protocol; } }

        public void Delete()
        {
            if (this.IsRegistered())
            {
                Registry.ClassesRoot.DeleteSubKeyTree(m_protocol ,false);
            }

        }

        public bool IsRegistered()
        {
            var retVal = false;

           using (var key = Registry.ClassesRoot.OpenSubKey(m_protocol))
           {
                if(key != null)
                {
                    retVal = true;
                }
                
           }

            return retVal;
        }

        public void Register()
        {
            using (var key = Registry.ClassesRoot.CreateSubKey(m_protocol))
            {
                key.SetValue("", m_description);
                // The empty URL Protocol value is what marks the key as a URL protocol rather than
                // a plain class.
                key.SetValue("URL Protocol", "");

                using (var commandKey = key.CreateSubKey("shell\\open\\command"))
                {
                    
                    // Both the executable and %1 are quoted; Windows substitutes the full URL for
                    // %1, so a path with spaces and the URL each arrive as one argument.
                    var path = "\"" + m_exeName + "\" \"%1\"";

                    commandKey.SetValue("", path);

                }
            }

        }

        public override string ToString()
        {
            return m_protocol;
        }
    }
}
