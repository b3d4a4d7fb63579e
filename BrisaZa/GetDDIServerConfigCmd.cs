/*
 * Returns a server configuration from an explicit file when FileName is given, and otherwise from
 * the base cmdlet's home-directory lookup.
 */
using Belveza.Ftp4Elo.Configuration;
using System.IO;
using System.Management.Automation;

namespace BrisaZa
{
    /// <summary>
    /// Returns server configuration from any source
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "DDIServerConfig"), OutputType(typeof(ServerConfig))]
    public class GetDDIServerConfigCmd : DDIPSCmdlet
    {
        /// <summary>
        /// The file name of a specific config (full file)
        /// </summary>
        [Parameter( Mandatory = false)]
        public string FileName { get; set; }


        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            ServerConfig c = null;

            if ( !string.IsNullOrEmpty(FileName))
            {
                // An existing file is parsed. A missing file yields a new, empty configuration
                // bound to that path. Unlike the base lookup, this branch creates no directory and
                // leaves AutoBackup unset.
                if (File.Exists(FileName))
                {
                    c = ServerConfig.FromFile(FileName);
                }
                else
                {
                    c = new ServerConfig()
                    {
                        FileName = FileName,
                    };
                }
            }
            else
            {
                // In this branch HomeDir, the DDI.HomeDir environment variable, the ServerConfig
                // parameter and MakeBackupOnSave take effect.
                c = this.GetServerConfig();
            }

            WriteObject(c);
        }
    }
}
