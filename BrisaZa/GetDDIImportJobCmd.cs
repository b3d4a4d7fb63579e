/*
 * Lists import jobs from the server configuration by passing all four optional filter parameters
 * to the collection's Filter method and writing each match to the pipeline.
 */
using Belveza.Ftp4Elo.Configuration;
using System;


using System.Management.Automation;

namespace BrisaZa
{
    /// <summary>
    /// Query for import jobs
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "DDIImportJob"), OutputType(typeof(ImportDir))]
    public class GetDDIImportJobCmd : DDIPSCmdlet
    {
        [Parameter( Mandatory = false)]
        public String AliasName { get; set; }

        [Parameter(Mandatory = false)]
        public String Description { get; set; } = null;

        /// <summary>
        /// Filter last modified
        /// </summary>
        [Parameter(Mandatory = false)]
        public DateTime? LastModified { get; set; } = null;

        /// <summary>
        /// Filter ImportAction
        /// </summary>
        [Parameter(Mandatory = false)]
        public String ImportAction { get; set; } = null;

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            ServerConfig c = base.GetServerConfig();

            if ( c != null )
            {                
                // Parameters the caller omits arrive as null, and Filter decides how a null filter
                // behaves.
                var all = c.ImportDirectories.Filter(AliasName, Description, LastModified, ImportAction);
                // Each job is written on its own so that downstream commands receive separate
                // objects. WriteObject on the whole result would instead emit one collection
                // object.
                foreach ( var i in all)
                {
                    WriteObject(i);
                }
            }
        }
    }
}
