// Stand-in for the EWS Managed API's ExchangeService (an Exchange server): the mailboxes are folders under a
// root directory, the environment variable EWS_MAILBOX_ROOT (default: <local app data>/EwsMailboxes), each named
// by its SMTP address. A mail folder is a directory, an item one .eml file; ".index" in a folder keeps the
// items' message flags (1 = read), "contacts.txt" in a mailbox its contacts and distribution lists, one per line:
// display name TAB address [TAB members separated by ';', each "address" or "ROUTINGTYPE:address"].
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public class ExchangeService
    {
        /// <summary>
        /// The directories of the well-known folders below the mailbox's (MsgFolderRoot).
        /// </summary>
        internal static readonly Dictionary<WellKnownFolderName, string> WellKnownDirs = new Dictionary<WellKnownFolderName, string>
        {
            { WellKnownFolderName.MsgFolderRoot, "" }, { WellKnownFolderName.Inbox, "Inbox" }, { WellKnownFolderName.SentItems, "Sent Items" },
            { WellKnownFolderName.DeletedItems, "Deleted Items" }, { WellKnownFolderName.Drafts, "Drafts" }, { WellKnownFolderName.JunkEmail, "Junk Email" },
            { WellKnownFolderName.Outbox, "Outbox" }, { WellKnownFolderName.Notes, "Notes" }, { WellKnownFolderName.Journal, "Journal" },
            { WellKnownFolderName.Calendar, "Calendar" }, { WellKnownFolderName.Contacts, "Contacts" }, { WellKnownFolderName.Tasks, "Tasks" },
        };

        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
        }

        public Uri Url { get; set; }

        public ExchangeCredentials Credentials { get; set; }

        public ImpersonatedUserId ImpersonatedUserId { get; set; }

        public IDictionary<string, string> HttpHeaders { get; } = new Dictionary<string, string>();

        public bool UseDefaultCredentials { get; set; }

        internal static string Root
        {
            get { return Environment.GetEnvironmentVariable("EWS_MAILBOX_ROOT") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EwsMailboxes"); }
        }

        /// <summary>
        /// The mailbox directory's name for an address, or for a bare user name the first "user@..." mailbox; null if none.
        /// </summary>
        internal static string FindMailbox(string address)
        {
            if (address.Length > 0 && Directory.Exists(Path.Combine(Root, address)))
                return address;
            if (address.Contains("@") || !Directory.Exists(Root))
                return null;
            return Directory.GetDirectories(Root, address + "@*").Select(Path.GetFileName).FirstOrDefault();
        }

        /// <summary>
        /// The mailbox directory's name for an address (null: the logged-on user's); creates its missing well-known folders.
        /// </summary>
        internal string MailboxName(string address)
        {
            if (Url == null)
                throw new InvalidOperationException("The Url property on the ExchangeService object must be set.");
            address = address ?? ImpersonatedUserId?.Id ?? (Credentials as WebCredentials)?.User ?? Environment.UserName;
            string name = FindMailbox(address);
            if (name == null)
                throw new DirectoryNotFoundException("The mailbox " + address + " does not exist in " + Root + ".");
            foreach (string dir in WellKnownDirs.Values)
                Directory.CreateDirectory(Path.Combine(Root, name, dir));
            return name;
        }

        /// <summary>
        /// A folder's id: its path below the root, '/'-separated, beginning with the mailbox's name.
        /// </summary>
        internal string IdOf(FolderId folderId)
        {
            if (folderId.UniqueId != null)
                return folderId.UniqueId;
            return (MailboxName(folderId.Mailbox?.Address) + "/" + WellKnownDirs[folderId.WellKnownName]).TrimEnd('/');
        }

        internal static string FullPath(string id)
        {
            return Path.Combine(Root, id.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// The message flags of a folder's items by file name.
        /// </summary>
        internal static Dictionary<string, int> ReadIndex(string dir)
        {
            Dictionary<string, int> flags = new Dictionary<string, int>();
            string file = Path.Combine(dir, ".index");
            if (File.Exists(file))
            {
                foreach (string[] line in File.ReadAllLines(file).Select(l => l.Split('\t')).Where(l => l.Length == 2))
                    flags[line[0]] = int.Parse(line[1]);
            }
            return flags;
        }

        /// <summary>
        /// Stores a mail as a new item of the folder.
        /// </summary>
        internal void Store(FolderId folderId, byte[] mime, int flags)
        {
            string dir = FullPath(IdOf(folderId));
            string name = Guid.NewGuid().ToString("N") + ".eml";
            File.WriteAllBytes(Path.Combine(dir, name), mime);
            File.AppendAllText(Path.Combine(dir, ".index"), name + "\t" + flags + "\n");
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view)
        {
            string id = IdOf(parentFolderId);
            return new FindFoldersResults(Directory.GetDirectories(FullPath(id)).Select(Path.GetFileName).OrderBy(n => n)
                .Take(view.PageSize).Select(n => Folder.Load(this, id + "/" + n)));
        }

        private IEnumerable<string[]> Contacts()
        {
            string file = Path.Combine(Root, MailboxName(null), "contacts.txt");
            return File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split('\t')).Where(c => c.Length > 1) : new string[0][];
        }

        public NameResolutionCollection ResolveName(string nameToResolve)
        {
            return ResolveName(nameToResolve, ResolveNameSearchLocation.DirectoryThenContacts, false);
        }

        /// <summary>
        /// The contacts whose display name or address begins with the name (an "SMTP:" prefix is ignored).
        /// </summary>
        public NameResolutionCollection ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails)
        {
            string name = nameToResolve.StartsWith("SMTP:", StringComparison.OrdinalIgnoreCase) ? nameToResolve.Substring(5) : nameToResolve;
            return new NameResolutionCollection(Contacts().Where(c => c.Take(2).Any(s => s.StartsWith(name, StringComparison.OrdinalIgnoreCase)))
                .Select(c => new NameResolution(new Mailbox(c[1]), returnContactDetails ? new Contact(c[0]) : null)).ToList());
        }

        public ExpandGroupResults ExpandGroup(string address)
        {
            string[] group = Contacts().FirstOrDefault(c => c.Length > 2 && c.Take(2).Any(s => string.Equals(s, address, StringComparison.OrdinalIgnoreCase)));
            if (group == null)
                throw new ArgumentException("No distribution list " + address + " is among the contacts.");
            ExpandGroupResults results = new ExpandGroupResults();
            foreach (string member in group[2].Split(';').Select(m => m.Trim()).Where(m => m.Length > 0))
            {
                int colon = member.IndexOf(':');
                results.Members.Add(colon > 0 ? new EmailAddress(null, member.Substring(colon + 1), member.Substring(0, colon)) : new EmailAddress(member));
            }
            return results;
        }

        /// <summary>
        /// Gives the id with the mailbox it belongs to (its primary SMTP address).
        /// </summary>
        public AlternateIdBase ConvertId(AlternateIdBase id, IdFormat destinationFormat)
        {
            AlternateId alt = (AlternateId)id;
            return new AlternateId(destinationFormat, alt.UniqueId, alt.UniqueId.Split('/')[0]);
        }
    }
}
