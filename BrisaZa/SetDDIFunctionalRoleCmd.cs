using System;


using System.Management.Automation;

namespace BrisaZa
{
    /// <summary>
    /// Saves a functional role to the system configuration
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "DDIFunctionalRole" )]
    public class SetDDIFunctionalRoleCmd : DDIPSCmdlet
    {
        /// <summary>
        /// The name of this role
        /// </summary>
        [Parameter(Mandatory = true)]
        public String Name { get; set; }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            var config = base.GetServerConfig();

            config.FunctionalRole = Name;
            config.Save();
        }
    }
}
