/*
 * Copies an import job inside the server configuration loaded by the base cmdlet, and saves the
 * configuration only when CopyImportDir reports success.
 */
using Belveza.Ftp4Elo.Configuration;
using System;


using System.Management.Automation;

namespace BrisaZa
{
    [Cmdlet(VerbsCommon.Copy, "DDIImportJob")]
    public class CopyDDIImportJobCmd : DDIPSCmdlet
    {
        [Parameter(Mandatory = true, Position = 0)]
        public String SrcName { get; set; }
        [Parameter(Mandatory = false, Position = 1)]
        public String DstName { get; set; } = null;

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            ServerConfig c = base.GetServerConfig();

            if (!String.IsNullOrEmpty(SrcName))
            {
                // The third argument is always false here; a false return skips Save, so the file
                // stays as it was.
                if ( c.CopyImportDir(SrcName, DstName, false) )
                {
                    c.Save();                    
                }
            }
        }
    }
}
