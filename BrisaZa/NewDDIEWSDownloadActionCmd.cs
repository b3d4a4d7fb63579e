/*
 * Builds an EWSDownloadAction from its parameters and writes it to the pipeline. It never calls
 * GetServerConfig, so the inherited HomeDir, ServerConfig and MakeBackupOnSave parameters have no
 * effect here and nothing is saved.
 */
using Belveza.Ftp4Elo.Configuration;
using System;
using System.Management.Automation;

namespace BrisaZa
{
    /// <summary>
    /// Creates new EWSDownloadActions
    /// </summary>
    [Cmdlet("New", "DDIEWSDownloadAction")]
    public class NewDDIEWSDownloadActionCmd : DDIPSCmdlet
    {
        /// <summary>
        /// Boolean parameters, unlike switches, must be given a value in PowerShell, as in
        /// -Attachments $true. When omitted they keep the false default.
        /// </summary>
        [Parameter(Mandatory = false)]
        public Boolean Attachments { get; set; } = false;

        [Parameter(Mandatory = false)]
        public String ClientId { get; set; }

        [Parameter(Mandatory = false)]
        public String ClientSecret { get; set; }

        [Parameter(Mandatory = false)]
        public String LogFile { get; set; }

        /// <summary>
        /// Nullable, so an omitted MaxItems reaches the action as null rather than zero.
        /// </summary>
        [Parameter(Mandatory = false)]
        public Nullable<int> MaxItems { get; set; }

        [Parameter(Mandatory = false)]
        public String UserName { get; set; }

        [Parameter(Mandatory = false)]
        public String UserDomain { get; set; }

        /// <summary>
        /// Kept as a plain string and copied unchanged into the action, like ClientSecret.
        /// </summary>
        [Parameter(Mandatory = false)]
        public String Password { get; set; }

        [Parameter(Mandatory = false)]
        public String Mailbox { get; set; }   
        
        [Parameter(Mandatory = false)]
        public Boolean Impersonate { get; set; } = false;

        [Parameter(Mandatory = false)]
        public Boolean MetaFiles{ get; set; } = false;

        /// <summary>
        /// A url or email address
        /// </summary>
        [Parameter(Mandatory = false)]
        public String EWSUrl { get; set; }

        [Parameter(Mandatory = false)]
        public String MoveFolder { get; set; }

        [Parameter(Mandatory = false)]
        public String SearchFolder { get; set; }

        [Parameter(Mandatory = false)]
        public String TenantId { get; set; }

        /// <summary>
        /// No initializer is given, so WriteSignalFiles and TagMails default to false like the
        /// other Boolean options.
        /// </summary>
        [Parameter(Mandatory = false)]
        public Boolean WriteSignalFiles { get; set; }

        [Parameter(Mandatory = false)]
        public Boolean TagMails { get; set; }

        [Parameter(Mandatory = false)]
        public Boolean Recursive { get; set; } = false;


        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // Each parameter is copied one to one into the new action. String parameters that are
            // not supplied stay null, and no value is validated or combined with another.
            EWSDownloadAction action = new EWSDownloadAction();
            action.Attachments = Attachments;
            action.ClientId = ClientId;
            action.ClientSecret = ClientSecret;
            action.UserName = UserName;
            action.Password = Password;
            action.Impersonate = Impersonate;
            action.EWSUrl = EWSUrl;
            action.LogFile = LogFile;
            action.MaxItems = MaxItems;
            action.UserDomain = UserDomain;
            action.TenantId = TenantId;
            action.Mailbox = Mailbox;
            action.MetaFiles = MetaFiles;
            action.WriteSignalFiles = WriteSignalFiles;
            action.TagMails = TagMails;
            action.SearchFolder = SearchFolder;
            action.MoveFolder = MoveFolder;
            action.Recursive = Recursive;

            WriteObject(action);
        }
    }
}
