/*
 * Inserts or replaces an import job in the server configuration, saves it when -Commit is given,
 * and writes the stored job to the pipeline.
 */
using Belveza.Ftp4Elo.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;

namespace BrisaZa
{
    /// <summary>
    /// Adds an import job to the server configuration
    /// </summary>
    [Cmdlet( VerbsData.Import, "DDIImportJob"), OutputType(typeof(ImportDir))]
    public class ImportDDIImportJobCmd : DDIPSCmdlet
    {
        /// <summary>
        /// The job that's being imported
        /// </summary>
        [Parameter(Mandatory = true)]
        public ImportDir Job { get; set; }

        /// <summary>
        /// Whether the command should commit upon finishing
        /// </summary>
        [Parameter(Mandatory = false)]
        public SwitchParameter Commit { get; set; }


        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            var config = base.GetServerConfig();

            // An existing entry is matched by Id ignoring case, or else by the job's alias. At
            // most one matching entry is removed before the new one is added.
            var exists = config.ImportDirectories.FirstOrDefault(i => String.Compare(i.Id, Job.Id, true) == 0);

            if ( exists == null )
                exists = config.ImportDirectories.GetByAliasName(Job.Alias);
                
            if ( exists != null ) 
            {
                config.ImportDirectories.Remove( exists );
            }

            // The configuration receives this clone rather than the Job instance that was passed
            // in, and the clone is what is written out.
            var liveClone = Job.Clone() as ImportDir;
            
            config.ImportDirectories.Add(liveClone);

            // Without -Commit, the change exists only in the in-memory configuration, which a
            // caller can pass through -ServerConfig to later commands and save there.
            if (Commit.ToBool())
            {
                config.Save();
            }

            WriteObject(liveClone);
        }
    }
}
