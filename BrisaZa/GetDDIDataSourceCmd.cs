/*
 * Looks up one data source by name in the server configuration and writes the lookup result to the
 * pipeline.
 */
using Belveza.Ftp4Elo.Configuration;
using System;


using System.Management.Automation;

namespace BrisaZa
{
    /// <summary>
    /// Queries DDI data sources by name
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "DDIDataSource"), OutputType(typeof(DataSource))]
    public class GetDDIDataSourceCmd : DDIPSCmdlet
    {
        /// <summary>
        /// Name to search
        /// </summary>
        [Parameter( Mandatory = false )]
        public String Name { get; set; }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            ServerConfig c = base.GetServerConfig();
            
            if ( c != null )
            {
                // Name may be null when not supplied; whatever GetByName returns, including null,
                // is written as a single object.
                WriteObject(  c.DataSources.GetByName(Name) );
            }
        }
    }
}
