/*
 * Writes repository configurations from the server configuration, filtered first by type and then
 * optionally by alias. The type test uses the ELO and SAP switches. The alias test accepts either
 * the repository's own alias or, for a SAPRepository, any entry in its comma-separated
 * SAPRepositories list.
 */
using Belveza.ECM.Formats.Xml;
using Belveza.Ftp4Elo.Configuration;
using System;


using System.Management.Automation;

namespace BrisaZa
{
    /// <summary>
    /// Loads and returns names repository configurations
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "DDIRepository"), OutputType(typeof(RepositoryBase))]
    public class GetDDIRepositoryCmd : DDIPSCmdlet
    {
        /// <summary>
        /// Whether to return ELO repositories or not
        /// </summary>
        [Parameter(Mandatory = false)]
        public SwitchParameter ELO { get; set; }

        /// <summary>
        /// Whether to return SAP repositories or not
        /// </summary>
        [Parameter(Mandatory = false)]
        public SwitchParameter SAP { get; set; }

        /// <summary>
        /// Filter the configurations by alias name
        /// </summary>
        [Parameter(Mandatory = false)]
        public String AliasName { get; set; }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            var c = base.GetServerConfig();

            if (c != null)
            {
                foreach (var item in c.Repositories)
                {
                    Boolean write = false;

                    // With neither switch, every repository passes the type test. With both, a
                    // repository of either type passes. With one, only that type passes.
                    if (!ELO.IsPresent && !SAP.IsPresent)
                    {
                        write = true;
                    }
                    else if (ELO.ToBool() && item is Repository)
                    {
                        write = true;
                    }
                    else if (SAP.ToBool() && item is SAPRepository)
                    {
                        write = true;
                    }

                    if (write)
                    {
                        // An empty or absent AliasName leaves the type result unchanged. The
                        // direct comparison below is case-sensitive, while the list comparison
                        // ignores case.
                        if (!String.IsNullOrEmpty(AliasName))
                        {
                            if ( item.AliasName != AliasName )
                            {
                                write = false;

                                // maybe there's a special repository and this is one of its SAP aliases
                                SAPRepository sapr = item as SAPRepository;

                                // Only SAPRepository items have the alias list to fall back on; a
                                // plain Repository whose alias differs is dropped.
                                if (sapr != null && !String.IsNullOrEmpty(sapr.SAPRepositories))
                                {
                                    // Entries are not trimmed. For the list "A, B", the second
                                    // entry is " B" with a leading space, so -AliasName B does not
                                    // match it, while -AliasName a matches "A" because case is
                                    // ignored.
                                    var tmp = sapr.SAPRepositories.Split(new char[] { ',' });

                                    for (int i = 0; i < tmp.Length; i++)
                                    {
                                        if ( String.Compare(AliasName, tmp[i], true) == 0 )
                                        {
                                            write = true;
                                            break;
                                        }
                                    }
                                }
                            }                       
                        }
                    }

                    if (write)
                        WriteObject(item);
                }
            }
            else
            {
                this.WriteWarning("No valid server configuration found");
            }
        }
    }
}
