using Belveza.Ftp4Elo.Configuration;
using System;
using System.IO;
using System.Management.Automation;

namespace BrisaZa
{
    /// <summary>
    /// This is the base class for the DDI command set
    /// </summary>
    public abstract class DDIPSCmdlet : PSCmdlet
    {
        [Parameter( Mandatory = false)]
        public String HomeDir { get;  set; }

        [Parameter( Mandatory = false)]
        public Boolean MakeBackupOnSave { get; set; } = false;

        /// <summary>
        /// Target server configuration
        /// </summary>
        [Parameter(Mandatory = false)]
        public ServerConfig ServerConfig { get; set; } 

        /// <summary>
        /// Loads and returns the server config based on the value
        /// of the HomeDir parameter. If no such parameter is given 
        /// the HomeDir value is probed on DDI.HomeDir environment variable
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Exception">Fires if HomeDir could not be determined</exception>
        public ServerConfig GetServerConfig()
        {
            
            // The loaded configuration is cached on the ServerConfig property, so later calls in
            // the same cmdlet reuse it without reading the file again.
            if (ServerConfig == null)
            {
                if ( String.IsNullOrEmpty(HomeDir) )
                {
                    // An explicit HomeDir parameter wins; the environment variable is only read
                    // when the parameter is null or empty.
                    HomeDir = System.Environment.GetEnvironmentVariable("DDI.HomeDir");

                    if ( String.IsNullOrEmpty(HomeDir) )
                        throw new Exception("HomeDir not present as environment variable and not specified (DDI.HomeDir)");
                }

                // The home directory is created on demand, so a missing directory never fails
                // here.
                if (!Directory.Exists(HomeDir))
                    Directory.CreateDirectory(HomeDir);

                String confDir = Path.Combine(HomeDir, "res", "conf");
                String serverXML = Path.Combine(confDir, "server.xml");

                ServerConfig full = null;

                // When res\conf\server.xml does not exist, an empty configuration bound to that
                // path is returned instead of an error.
                if (File.Exists(serverXML))
                    full = ServerConfig.FromFile(serverXML);
                else
                    full = new ServerConfig(serverXML);

                full.AutoBackup = MakeBackupOnSave;

                ServerConfig = full;
                return full;
            }           
            else
                return ServerConfig;
        }
    }
}
