/*
 * Creates or updates an import directory entry keyed by alias from the given parameters, then
 * saves the configuration at once.
 */
using Belveza.Ftp4Elo.Configuration;
using System;


using System.Management.Automation;

namespace BrisaZa
{
    /// <summary>
    /// Writes (or overwrite) and import dir
    /// </summary>
    [Cmdlet( VerbsCommon.Set, "DDIImportDir")]
    public class SetDDIImportDirCmd : DDIPSCmdlet
    {

        [Parameter(Mandatory = true)]
        public String Alias { get; set;  }


        [Parameter(Mandatory = false )]
        public String RepositoryId { get; set; }

        [Parameter(Mandatory = false )]
        public String Path { get; set; }

        [Parameter(Mandatory = false)]
        public Boolean Enabled { get; set; }

        [Parameter(Mandatory = false)]
        public String SAPRepositoryId { get; set; }

        [Parameter(Mandatory = false)]
        public String Description { get; set; } = null;

        /// <summary>
        /// When actions are piped one by one, ProcessRecord runs once per item with a one-element
        /// array, clearing the list and saving each time, so the saved list ends up holding the
        /// last piped action. Passing an array to -Actions keeps all of them.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipeline = true)]
        public Belveza.Ftp4Elo.Configuration.Action[] Actions { get; set; }
        

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            var config = base.GetServerConfig();

            var existing = config.ImportDirectories.GetByAliasName(Alias);

            if (existing == null)
            {
                existing = new ImportDir();
                // The new entry is added to the collection before it is filled in; the assignments
                // below act on that same object.
                config.ImportDirectories.Add(existing);
            }

            // Every field is overwritten, so an omitted parameter clears the stored value: Enabled
            // becomes false and the strings become null.
            existing.Alias          = Alias;
            existing.Enabled        = Enabled;
            existing.Path           = Path;
            existing.RepositoryID   = RepositoryId;
            existing.SAPRepositoryID = SAPRepositoryId;
            existing.Description    = Description;
            
            // The action list is replaced only when Actions is supplied; otherwise the existing
            // actions are kept.
            if ( Actions != null)
            {
                existing.Actions.Clear();

                foreach ( var a in Actions)
                {
                    existing.Actions.Add(a);
                }
            }

            config.Save();
        }
    }
}
