using Belveza.Ftp4Elo.Configuration;
using System;

using System.Linq;
using System.Management.Automation;

namespace BrisaZa
{
    /// <summary>
    /// Sets the working import job in the server configuration
    /// </summary>
    [ Cmdlet( VerbsCommon.Select, "DDIImportJob")]
    public class SelectDDIImportJobCmd : DDIPSCmdlet
    {
        /// <summary>
        /// The alias name to look for
        /// </summary>
        [Parameter(Mandatory = true, Position = 0)]
        public String AliasName { get; set; } = null;
       

        /// <summary>
        /// Writes the import job with that alias.
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            WriteObject(base.GetServerConfig().ImportDirectories.GetByAliasName(AliasName));
        }
    }
}
