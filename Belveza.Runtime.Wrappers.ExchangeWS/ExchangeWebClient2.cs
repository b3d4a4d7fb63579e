/*
 * Wraps an Exchange Web Services connection for one account. The constructors store or build a
 * config, and Init fills in the user name, domain and mail address. Init then chooses either
 * app-only OAuth against Office 365 or password/default process credentials, and finds the
 * endpoint from an explicit URL or by autodiscover. All later calls go through the single
 * ExchangeService built there, and sending, mail-address lookup and special-folder binding act on
 * the config's SharedMailboxAddress when it is set. ResolveFolder walks slash-separated paths from
 * a well-known root and can remember its results in per-mailbox caches guarded by one lock object.
 * A static constructor installs a process-wide certificate check whose leniency is controlled by
 * IgnoreAutoDiscoverSSLError.
 */
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Net.Security;
using System.IO;
using System.DirectoryServices.AccountManagement;

namespace Belveza.Runtime.Wrappers.ExchangeWS
{
    //http://blogs.msdn.com/b/exchangedev/archive/2012/06/19/ews-basic-samples-for-visual-studio-2012-are-available-for-download.aspx
    public class ExchangeWebClient2
    {

        /// <summary>
        /// The process-wide certificate callback reads this on each validation, so changing it
        /// later still affects connections opened afterwards. When true, chain errors limited to
        /// self-signed untrusted roots are accepted, and so is any policy error other than a chain
        /// error.
        /// </summary>
        public static bool IgnoreAutoDiscoverSSLError { get; set; } = false;

        /// <summary>
        /// Runs once before the class is first used and replaces ServicePointManager's global
        /// callback. The rule in CertificateValidationCallBack then applies to every HTTPS
        /// connection validated through that mechanism, and any callback set earlier by other code
        /// is overwritten.
        /// </summary>
        static ExchangeWebClient2()
        {
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CertificateValidationCallBack);
        }

        /// <summary>
        /// Fixed endpoint used whenever the config selects app-only OAuth; autodiscover is not used
        /// in that mode.
        /// </summary>
        public const string OFFICE365_URL = "https://outlook.office365.com/EWS/Exchange.asmx";
        /// <summary>
        /// Chooses the wrapper ResolveEmailAddress puts around the address after the display name:
        /// Round gives parentheses, Square gives angle brackets.
        /// </summary>
        public enum MailBrackets {Round, Square }

        #region members

        /// <summary>
        /// Created once in Init and used by every request; exposed through Service.
        /// </summary>
        private ExchangeService m_service = null;
        private bool m_specialFoldersFilled = false;
        private Dictionary<string, WellKnownFolderName> m_specialFolders = new Dictionary<string, WellKnownFolderName>();
        private IExchangeWebConfig m_config = null;

        /// <summary>
        /// Folder caches, one per mailbox, keyed by mailbox address or by "nomb" for the caller's
        /// own mailbox. This dictionary and every write into a cache happen under m_syncObject.
        /// </summary>
        private Dictionary<string, ExchangeFolderCache> m_folderCacheDic = new Dictionary<string, ExchangeFolderCache>();
        /// <summary>
        /// Default for ResolveFolder when its useFolderCache argument is null; starts off.
        /// </summary>
        private bool m_useFolderCache = false;
        private object m_syncObject = new object();

        #endregion members

        #region constructor

        /// <summary>
        /// Keeps the given config object itself, so the changes Init makes (user name split,
        /// filled-in mail address) are written back into it. The constructor makes network calls
        /// and can throw.
        /// </summary>
        public ExchangeWebClient2(IExchangeWebConfig wc)
        {
            m_config = wc;
            Init();
        }

        /// <summary>
        /// Passes no user name, so Init uses the mail address as the user name, and no URL, so the
        /// endpoint comes from autodiscover.
        /// </summary>
        public ExchangeWebClient2(string mailAddress, string password)
            : this(mailAddress, null, password, null)
        {
           
        }

        /// <summary>
        /// The password passes through the ExchangeWebConfig setter, which stores it encrypted;
        /// Init decrypts it when building credentials.
        /// </summary>
        public ExchangeWebClient2(string mailAddress, string userName, string password, string url)
        {
            m_config = new ExchangeWebConfig(mailAddress, userName, password, url);
            Init();
        }

        #endregion constructor

        /// <summary>
        /// Drops the caches of all mailboxes, so the next ResolveFolder for any path walks the
        /// server again. Cached ids are never rechecked against the server, so this is how renamed,
        /// moved or deleted folders are forgotten.
        /// </summary>
        public void ClearFolderCache()
        {
            lock(m_syncObject)
            {
                m_folderCacheDic.Clear();
            }
        }

        #region init

        /// <summary>
        /// Called from the constructors, so an override runs before a derived constructor body. The
        /// order matters: names are settled first, credentials are set before autodiscover because
        /// autodiscover reuses them, and the service Url must be set before any other method sends
        /// a request.
        /// </summary>
        protected virtual void Init()
        {
            // An empty user name falls back to the mail address; if both are empty it stays empty.
            if (string.IsNullOrEmpty(m_config.UserName)) m_config.UserName = m_config.MailAddress;
            // This only matters when a user name was supplied without an address, because the step
            // above already filled an empty user name. A name containing '@' then also serves as
            // the mail address.
            if (string.IsNullOrEmpty(m_config.MailAddress) && m_config.UserName != null && m_config.UserName.Contains("@")) m_config.MailAddress = m_config.UserName;
            // Splits DOMAIN\name into UserDomain and UserName: for example CORP\svc gives domain
            // CORP and user svc. Any text after a second backslash is dropped.
            if (m_config.UserName != null && m_config.UserName.Contains("\\"))
            {
                m_config.UserDomain = m_config.UserName.Split(new char[] { '\\' })[0];
                m_config.UserName = m_config.UserName.Split(new char[] { '\\' })[1];
            }

            m_service = new ExchangeService(ExchangeVersion.Exchange2015);

            // App-only OAuth path, taken when tenant id, app id and client secret are all set. A
            // client-credentials token is fetched once here, and the user name is the SMTP address
            // to impersonate, so it has to be a mailbox address.
            if (m_config.IsAdvancedAuth)
            {
                IConfidentialClientApplication app = ConfidentialClientApplicationBuilder.Create(m_config.AppId)
                                                  .WithClientSecret(m_config.ClientSecret)
                                                  .WithTenantId(m_config.TenantId)
                                                  .Build();

                // The .default scope requests the application permissions already granted to the
                // app for Exchange Online.
                string[] ewsScopes = new string[] { "https://outlook.office365.com/.default" };

                var authTask = app.AcquireTokenForClient(ewsScopes)
                                .ExecuteAsync();
                // Blocks until the token arrives; a failure surfaces here, out of the constructor,
                // as an AggregateException.
                authTask.Wait();
                m_service.Url = new Uri(OFFICE365_URL);
                m_service.Credentials = new OAuthCredentials(authTask.Result.AccessToken);
                // Impersonation and the anchor-mailbox header name the same user so that requests
                // are routed to that mailbox.
                m_service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, m_config.UserName);
                m_service.HttpHeaders.Add("X-AnchorMailbox", m_config.UserName);
            }
            else
            {

                // Set only when no password is configured and the process's own Windows
                // credentials are used; only then may the mail address be taken from the
                // directory.
                bool isDomainuser = false;
                // With a password, WebCredentials carry the user name, plus the domain when the
                // name had a domain prefix.
                if (!string.IsNullOrEmpty(m_config.GetPasswordDecrypted()))
                {
                    if (!string.IsNullOrEmpty(m_config.UserDomain))
                        m_service.Credentials = new WebCredentials(m_config.UserName, m_config.GetPasswordDecrypted(), m_config.UserDomain);
                    else
                        m_service.Credentials = new WebCredentials(m_config.UserName, m_config.GetPasswordDecrypted());

                }
                else
                {
                    m_service.UseDefaultCredentials = true;
                    isDomainuser = true;
                }


                // Impersonation is optional here, whereas the OAuth path always applies it.
                if (m_config.ImpersonateUser)
                    m_service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, m_config.UserName);
                // Without an explicit URL the endpoint comes from autodiscover, which needs a mail
                // address to build the autodiscover host name.
                if (string.IsNullOrEmpty(m_config.Url))
                {
                    //https://msdn.microsoft.com/en-us/library/office/dd633719(v=exchg.80).aspx
                    if (string.IsNullOrEmpty(m_config.MailAddress))
                    {
                        // The current directory user's e-mail address is used only with default
                        // credentials on a machine that has a DNS domain; otherwise a missing
                        // address throws.
                        if (isDomainuser)
                        {
                            string userDnsDomain = Environment.GetEnvironmentVariable("USERDNSDOMAIN");
                            if(!string.IsNullOrEmpty(userDnsDomain))
                            {
                                m_config.MailAddress = UserPrincipal.Current.EmailAddress; 
                            }
                        }
                        if (string.IsNullOrEmpty(m_config.MailAddress))
                            throw new ArgumentException("No mail address or EWS endpoint has been specified. Cannot perform AutoDiscover...");
                    }
                    // Takes the part after '@', so an address without '@' throws
                    // IndexOutOfRangeException. The autodiscover host is that domain prefixed with
                    // "autodiscover.", under the autodiscover.svc path.
                    string hostname = m_config.MailAddress.Split(new char[] { '@' })[1];
                    AutodiscoverService autoDiscoverService = new AutodiscoverService(ExchangeVersion.Exchange2010_SP2);
                    autoDiscoverService.Url = new Uri(@"https://autodiscover." + hostname + @"/autodiscover/autodiscover.svc");
                    // Reuses the credentials chosen above, so this has to stay after they are set.
                    autoDiscoverService.Credentials = m_service.Credentials;

                    // Directory (SCP) lookup is turned off, and redirects are followed only when
                    // RedirectionUrlValidationCallback accepts them, that is, only to https
                    // targets.
                    autoDiscoverService.EnableScpLookup = false;
                    autoDiscoverService.RedirectionUrlValidationCallback = new AutodiscoverRedirectionUrlValidationCallback(RedirectionUrlValidationCallback);
                    autoDiscoverService.PreAuthenticate = true;
                    autoDiscoverService.TraceEnabled = m_config.TraceAutoDiscover;
                    // Queries by UserName, which after the domain split may be a bare account name
                    // rather than an address.
                    GetUserSettingsResponse response = autoDiscoverService.GetUserSettings(m_config.UserName,
                        UserSettingName.ExternalMailboxServer);
                    // If no setting comes back, m_service.Url stays unset.
                    if (response.Settings.Count >= 1)
                    {
                        string url = (string)response.Settings[UserSettingName.ExternalMailboxServer];
                        m_service.Url = new Uri(url);
                    }
                }
                else
                {
                    m_service.Url = new Uri(m_config.Url);
                }
            }
        }

        
        /// <summary>
        /// Accepts a certificate that has no policy errors. For chain errors each chain status is
        /// checked: an untrusted root on a self-signed certificate (subject equals issuer) is
        /// tolerated, and any other non-NoError status rejects at once. If only tolerated statuses
        /// remain, the result is IgnoreAutoDiscoverSSLError. Any other policy error also returns
        /// the flag, so with the flag off only certificates with no errors pass.
        /// </summary>
        protected static bool CertificateValidationCallBack(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // If the certificate is a valid, signed certificate, return true.
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }

            // If there are errors in the certificate chain, look at each error to determine the cause.
            if ((sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                // A null chain or status list skips the per-status check, and the result is the
                // flag.
                if (chain != null && chain.ChainStatus != null)
                {
                    foreach (X509ChainStatus status in chain.ChainStatus)
                    {
                        if ((certificate.Subject == certificate.Issuer) &&
                           (status.Status == X509ChainStatusFlags.UntrustedRoot))
                        {
                            // Self-signed certificates with an untrusted root are valid. 
                            continue;
                        }
                        else
                        {
                            if (status.Status != X509ChainStatusFlags.NoError)
                            {
                                // If there are any other errors in the certificate chain, the certificate is invalid,
                                // so the method returns false.
                                return false;
                            }
                        }
                    }
                }

                // When processing reaches this line, the only errors in the certificate chain are 
                // untrusted root errors for self-signed certificates, as default Exchange server
                // installations have. They are accepted only when IgnoreAutoDiscoverSSLError is set.
                return IgnoreAutoDiscoverSSLError;
            }
            else
            {
                return IgnoreAutoDiscoverSSLError; 
            }
        }

        public void CreateFolder(WellKnownFolderName baseFolder)
        {
        }

        /// <summary>
        /// Expands the group on the server and keeps only members whose routing type matches,
        /// ignoring case; null, empty or "*" keeps every member.
        /// </summary>
        public string[] ExpandDistributionList(string groupEmailAddress, string routingType = "SMTP")
        {
            List<string> rt = new List<string>();

            ExpandGroupResults results = m_service.ExpandGroup(groupEmailAddress);
            foreach (EmailAddress ea in results.Members)
            {
                if (!string.IsNullOrEmpty(routingType) && routingType != "*")
                {
                    if (string.Compare(ea.RoutingType, routingType, true) != 0)
                        continue;
                }
                rt.Add(ea.Address);
            }
            return rt.ToArray();
        }

        /// <summary>
        /// Finds the address to act as: the shared mailbox address if set, else the configured mail
        /// address, else a server lookup. The lookup, also run when forceQuery is set, binds the
        /// Inbox and converts its id to learn the owning mailbox's address, which is then stored in
        /// the config. With a shared mailbox set, forceQuery still returns that shared address.
        /// </summary>
        public string GetMailAddress(bool forceQuery = false)
        {
            string rt = SharedMailboxAddress;
            if (string.IsNullOrEmpty(rt) && !string.IsNullOrEmpty(m_config.MailAddress)) rt = m_config.MailAddress;
            if (string.IsNullOrEmpty(rt) || forceQuery)
            {
                Mailbox mbox = GetMailbox();
                if (mbox != null)
                {
                    rt = mbox.Address;
                }
                else
                {
                    Folder inbox = Folder.Bind(m_service, WellKnownFolderName.Inbox);
                    AlternateId altId = new AlternateId(IdFormat.EwsId, inbox.Id.UniqueId, m_config.UserName);
                    AlternateIdBase casid = m_service.ConvertId(altId, IdFormat.EwsId);
                    Mailbox mbox2 = ((AlternateId)casid).Mailbox;
                    rt = mbox2.Address;
                    m_config.MailAddress = rt;
                }
            }
            return rt;
        }

        /// <summary>
        /// Returns null when no shared mailbox is configured. Methods that take a Mailbox, such as
        /// ResolveFolder, treat null as the caller's own mailbox.
        /// </summary>
        public Mailbox GetMailbox()
        {
            if (!string.IsNullOrEmpty(this.SharedMailboxAddress))
            {
                Mailbox mbox = new Mailbox(m_config.SharedMailboxAddress);
                return mbox;
            }
            else
                return null;
        }

        /// <summary>
        /// Loads only the MIME content property from the server, one request per call, and returns
        /// the item's raw MIME bytes.
        /// </summary>
        public byte[] GetMIMEData(Item msg)
        {
            PropertySet p = new PropertySet(ItemSchema.MimeContent);
            msg.Load(p);
            return msg.MimeContent.Content;
        }

        /// <summary>
        /// Follows an autodiscover redirect only when the target URL's scheme is https; a malformed
        /// URL makes the Uri constructor throw.
        /// </summary>
        protected static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            bool result = false;
            Uri redirectionUri = new Uri(redirectionUrl);

            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Binds the folder with its id plus the string MAPI property whose tag is 26293. Returns
        /// that property's text, or null when the server does not return it.
        /// </summary>
        public string GetFolderPath(FolderId folderId)
        {
            ExtendedPropertyDefinition extendPropDef;

            extendPropDef = new ExtendedPropertyDefinition(26293, MapiPropertyType.String);

            PropertySet ps = new PropertySet(BasePropertySet.IdOnly);

            ps.Add(extendPropDef);

            Folder fld = Folder.Bind(m_service, folderId, ps);

            string folderPath = null;
            if (fld.TryGetProperty(extendPropDef, out object pathRequestObj))
            {
                folderPath = Convert.ToString(pathRequestObj);
            }
            return folderPath;
        }

        /// <summary>
        /// Resolves the name against the directory, and against contacts too when
        /// includeContactName is set, and uses only the first match. No match, or any exception
        /// while resolving or formatting, returns null.
        /// </summary>
        public string ResolveEmailAddress(string mailboxName, bool includeContactName = false, MailBrackets brackets = MailBrackets.Round)
        {
            string smtpAdress = null;
            try
            {
                NameResolutionCollection ncCol = null;
                if (includeContactName)
                    ncCol = m_service.ResolveName(mailboxName, ResolveNameSearchLocation.DirectoryThenContacts, includeContactName);
                else
                    ncCol = m_service.ResolveName(mailboxName);

                if (ncCol.Count > 0)
                {
                    smtpAdress = ncCol[0].Mailbox.Address;
                    if (smtpAdress.StartsWith("SMTP:"))
                    {
                        smtpAdress = smtpAdress.Replace("SMTP:", "");
                    }
                    // The display name is put in front, so Square gives "Name <addr>" and Round
                    // gives "Name (addr)".
                    if (includeContactName)
                    {
                        if(brackets == MailBrackets.Round)
                            smtpAdress = ncCol[0].Contact.DisplayName + " (" + smtpAdress + ")";
                        else
                            smtpAdress = ncCol[0].Contact.DisplayName + " <" + smtpAdress + ">";
                    }
                }
            }
            catch (Exception)
            {
            }
            return smtpAdress;
        }

        /// <summary>
        /// Turns a path such as "Inbox/Projects/Archive" into a folder id. The first segment must
        /// name a WellKnownFolderName member, ignoring case, or Enum.Parse throws
        /// ArgumentException. Each later segment is matched by display name, ignoring case, among
        /// the direct children of the folder found so far, and the first match wins. A missing
        /// segment is created when create is true; otherwise an Exception names it. Only a fully
        /// resolved id is cached.
        /// </summary>
        public FolderId ResolveFolder(string folderPath, Mailbox mb = null, bool create = false, bool? useFolderCache = null)
        {          
            // A null argument falls back to the instance-wide UseFolderCache setting.
            if (!useFolderCache.HasValue)
            {
                useFolderCache = m_useFolderCache;
            }

            ExchangeFolderCache efc = null;
            if (useFolderCache.Value)
            {
                // The caller's own mailbox uses the fixed key "nomb"; other mailboxes are keyed by
                // address, compared case-sensitively.
                string mbAddress = mb == null ? "nomb" : mb.Address;
                lock (m_syncObject)
                {
                    if (m_folderCacheDic.ContainsKey(mbAddress))
                    {
                        efc = m_folderCacheDic[mbAddress];
                    }
                    else
                    {
                        m_folderCacheDic.Add(mbAddress, efc=new ExchangeFolderCache());
                    }
                }
                // A hit returns without any server call.
                if (efc.ContainsKey(folderPath))
                {
                    return efc[folderPath];
                }
               
            }

            string[] folders = folderPath.Split(new char[] { '/' });
            
            FolderId fid = null;

            // One FindFolders page is searched per level, with the page size set to
            // Int32.MaxValue.
            FolderView view = new FolderView(Int32.MaxValue);

            for (int i = 0; i < folders.Length; i++)
            {

                if (i == 0)
                {
                    WellKnownFolderName wfn = (WellKnownFolderName)Enum.Parse(typeof(WellKnownFolderName), folders[i], true);
                    if (mb != null)
                        fid = new FolderId(wfn, mb);
                    else
                        fid = new FolderId(wfn);
                }
                else
                {
                    // Lists the children of the current folder; fid is already set because the
                    // first segment produced it.
                    FindFoldersResults findResults = m_service.FindFolders(fid, view);
                    bool folder_found = false;

                    foreach (Folder fld in findResults)
                    {
                        if (string.Compare(fld.DisplayName, folders[i], true) == 0)
                        {
                            fid = fld.Id;
                            folder_found = true;
                            break;
                        }
                    }
                    if (!folder_found)
                    {
                        if (create)
                        {
                            // The new folder is saved under the current parent, and its id becomes
                            // the parent for the next segment, so a whole missing chain is created
                            // in order.
                            Folder newFolder = new Folder(m_service);
                            newFolder.DisplayName = folders[i];
                            newFolder.Save(fid);
                            fid = newFolder.Id;
                        }
                        else
                        {
                            throw new Exception("Cannot find folder " + folders[i]);
                        }
                    }
                }
            }

            // efc is non-null only when caching was on, so uncached calls leave the caches
            // untouched.
            if (efc != null)
            {
                lock (m_syncObject)
                {
                    efc[folderPath] = fid;
                }
            }

            return fid;
        }

        /// <summary>
        /// FileMode.Create overwrites an existing file; the file is closed once the write finishes
        /// or fails.
        /// </summary>
        public void SaveAsEml(Item msg, string fileName)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                SaveAsEml(msg, fs);
            }
        }

        /// <summary>
        /// Writes the MIME bytes at the stream's current position and leaves the stream open for
        /// the caller.
        /// </summary>
        public void SaveAsEml(Item msg, Stream stm)
        {
            byte[] content = GetMIMEData(msg);
            stm.Write(content, 0, content.Length);
        }

        public void SendEmail(string subject, string body, string[] to)
        {
            SendEmail(subject, body, to, null, null, null);
        }

        public void SendEmail(string subject, string body, string[] to, string[] fileNames)
        {
            SendEmail(subject, body, to, null, null, fileNames);
        }

        /// <summary>
        /// Builds and sends a message. to must be non-null, while null cc, bcc or fileNames are
        /// skipped; each file name is attached by path.
        /// </summary>
        public void SendEmail(string subject, string body, string[] to, string[] cc, string[] bcc, string[] fileNames)
        {
            EmailMessage msg = new EmailMessage(m_service);
            msg.Subject = subject;
            msg.Body = body;

            foreach (string t in to)
            {
                msg.ToRecipients.Add(t);
            }

            if (cc != null)
            {
                foreach (string t in cc)
                {
                    msg.CcRecipients.Add(t);
                }
            }
            if (bcc != null)
            {
                foreach (string t in bcc)
                {
                    msg.BccRecipients.Add(t);
                }
            }


            if (fileNames != null)
            {
                foreach (String filename in fileNames)
                {
                    msg.Attachments.AddFileAttachment(filename);
                }
            }
            SendEmail(msg);
        }

        /// <summary>
        /// With a shared mailbox set, the message is sent from it and its copy is saved in that
        /// mailbox's Sent Items; otherwise the copy goes to the sender's own Sent Items.
        /// </summary>
        public void SendEmail(EmailMessage msg)
        {
            if (!string.IsNullOrEmpty(m_config.SharedMailboxAddress))
            {
                msg.From = new EmailAddress(m_config.SharedMailboxAddress);
                Mailbox mbx = new Mailbox(m_config.SharedMailboxAddress);
                FolderId fid = new FolderId(WellKnownFolderName.SentItems, mbx);
                msg.SendAndSaveCopy(fid);
            }
            else
            {
                msg.SendAndSaveCopy();
            }
        }

        /// <summary>
        /// Gives access to the underlying service for operations this class does not wrap; it
        /// carries the credentials, URL and impersonation set in Init.
        /// </summary>
        public ExchangeService Service
        {
            get { return m_service; }
        }

     
        /// <summary>
        /// Reads the current shared mailbox address on each call, so the same call binds a
        /// different mailbox after SharedMailboxAddress changes.
        /// </summary>
        public Folder GetSpecialFolder(WellKnownFolderName folder)
        {
            return GetSpecialFolder(folder, SharedMailboxAddress);
        }

        public Folder GetInboxFolder()
        {
            return this.GetSpecialFolder(WellKnownFolderName.Inbox, this.SharedMailboxAddress);
        }

        /// <summary>
        /// An empty mailboxName binds the folder in the authenticated user's own mailbox.
        /// FolderSchema.WellKnownFolderName is requested on top of the first-class properties so
        /// callers can read which special folder was bound.
        /// </summary>
        public Folder GetSpecialFolder(WellKnownFolderName folder, string mailboxName)
        {
            FolderId inbox = null;
            Folder inboxFolder = null;
            if (!string.IsNullOrEmpty(mailboxName))
                inbox = new FolderId(folder, mailboxName);
            else
                inbox = new FolderId(folder);
            PropertySet p = new PropertySet(BasePropertySet.FirstClassProperties);
            p.Add(FolderSchema.WellKnownFolderName);
            inboxFolder = Folder.Bind(m_service, inbox, p);

            return inboxFolder;
        }

        /// <summary>
        /// Reads and writes the config directly, so setting it also changes the config object given
        /// to the constructor.
        /// </summary>
        public string SharedMailboxAddress
        {
            get
            {
                return m_config.SharedMailboxAddress;
            }

            set
            {
                m_config.SharedMailboxAddress = value;
            }
        }

        /// <summary>
        /// Opens the file with FileShare.None, so no other reader or writer can open it until the
        /// upload finishes.
        /// </summary>
        public void UploadEmail(FolderId targetFolderId, string fileName)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, System.IO.FileShare.None))
            {
                UploadEmail(targetFolderId, fs);
            }
        }

        /// <summary>
        /// Copies from the stream's current position to its end into memory before uploading.
        /// </summary>
        public void UploadEmail(FolderId targetFolderId, Stream stm)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                stm.CopyTo(ms);
                UploadEmail(targetFolderId, ms.ToArray());
            }
        }

        /// <summary>
        /// Saves the MIME bytes as a new item in the target folder without sending it. The content
        /// is tagged with the UTF-8 charset, and the integer extended property with tag 0xE07 is
        /// set to 1 so it is stored with the item.
        /// </summary>
        public void UploadEmail(FolderId targetFolderId, byte[] emailData)
        {
            EmailMessage msg = new EmailMessage(m_service);

            msg.MimeContent = new MimeContent("UTF-8", emailData);

            ExtendedPropertyDefinition ets = new ExtendedPropertyDefinition(0xE07, MapiPropertyType.Integer);

            msg.SetExtendedProperty(ets, 1); //https://msdn.microsoft.com/en-us/library/office/ff975379(v=exchg.80).aspx

            msg.Save(targetFolderId);
        }

        /// <summary>
        /// Returns the name as Init left it, so a DOMAIN\name input comes back without its domain
        /// prefix.
        /// </summary>
        public string UserName
        {
            get
            {
                return m_config.UserName;
            }
        }

        /// <summary>
        /// Only changes the default for later ResolveFolder calls; existing cache entries are kept.
        /// </summary>
        public bool UseFolderCache
        {
            get
            {
                return m_useFolderCache;
            }

            set
            {
                m_useFolderCache = value;
            }
        }
    #endregion code

}
}
