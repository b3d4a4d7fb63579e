using Belveza.Ftp4Elo.Configuration;
using System;

using System.Linq;

using System.Management.Automation;

namespace BrisaZa
{
    /// <summary>
    /// Saves and repository to the configuration
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "DDIRepository")]
    [OutputType(typeof(RepositoryBase))]
    public class SetDDIRepositoryCmd : DDIPSCmdlet
    {
      
        [Parameter(Mandatory = false)]
        public String UserName { get; set; }

        /// <summary>
        /// The password for connection
        /// </summary>
        [Parameter(Mandatory = false)]
        public String Password { get; set; }

        [Parameter(Mandatory = false)]
        public String EndPointURL { get; set; }

        /// <summary>
        /// The alias name to set these data with
        /// </summary>
        [Parameter(Mandatory = false)]
        public String AliasName { get; set; }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            ServerConfig c = base.GetServerConfig();

            if ( c != null )
            {
                // Repositories are matched by alias, ignoring case; the endpoint, user name and
                // password are assigned.
                var existingRepo = c.Repositories.Where(i => String.Compare(i.AliasName, 
                    AliasName, true) == 0).FirstOrDefault();

                if (existingRepo == null)
                {
                    this.WriteWarning("No repository found with alias name " + AliasName);
                    return;
                }

                // Other repository settings remain as they were; the change is not saved here.
                existingRepo.EndPointURL = EndPointURL;
                existingRepo.UserName = UserName;
                existingRepo.Password = Password;

                WriteObject(existingRepo);
            }
        }
    }
}
