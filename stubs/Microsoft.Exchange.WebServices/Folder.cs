// Stand-in for the EWS Managed API's folders (Folder, FolderId, views and results): a folder is a directory
// of the local mailbox tree (see ExchangeService).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public class Folder
    {
        public Folder(ExchangeService service)
        {
            Service = service;
        }

        internal ExchangeService Service { get; }

        public FolderId Id { get; private set; }

        public string DisplayName { get; set; }

        public WellKnownFolderName? WellKnownFolderName { get; private set; }

        public int TotalCount { get; private set; }

        public int UnreadCount { get; private set; }

        public int ChildFolderCount { get; private set; }

        /// <summary>
        /// Reads a folder with its counts; the kind follows the well-known name (Calendar, Contacts, Tasks).
        /// </summary>
        internal static Folder Load(ExchangeService service, string id)
        {
            string dir = ExchangeService.FullPath(id);
            if (!Directory.Exists(dir))
                throw new DirectoryNotFoundException("The folder " + id + " does not exist.");
            string rel = id.Contains("/") ? id.Substring(id.IndexOf('/') + 1) : "";
            WellKnownFolderName? wk = ExchangeService.WellKnownDirs.Where(p => p.Value == rel).Select(p => (WellKnownFolderName?)p.Key).FirstOrDefault();
            Folder f = wk == Data.WellKnownFolderName.Calendar ? new CalendarFolder(service) : wk == Data.WellKnownFolderName.Contacts ? new ContactsFolder(service)
                : wk == Data.WellKnownFolderName.Tasks ? new TasksFolder(service) : new Folder(service);
            Dictionary<string, int> flags = ExchangeService.ReadIndex(dir);
            string[] items = Directory.GetFiles(dir, "*.eml").Select(Path.GetFileName).ToArray();
            f.Id = new FolderId(id);
            f.DisplayName = rel.Length == 0 ? "Top of Information Store" : Path.GetFileName(dir);
            f.WellKnownFolderName = wk;
            f.TotalCount = items.Length;
            f.UnreadCount = items.Count(n => !flags.TryGetValue(n, out int v) || (v & 1) == 0);
            f.ChildFolderCount = Directory.GetDirectories(dir).Length;
            return f;
        }

        public static Folder Bind(ExchangeService service, WellKnownFolderName name)
        {
            return Load(service, service.IdOf(new FolderId(name)));
        }

        public static Folder Bind(ExchangeService service, FolderId id, PropertySet propertySet)
        {
            return Load(service, service.IdOf(id));
        }

        /// <summary>
        /// Creates the folder under the parent.
        /// </summary>
        public void Save(FolderId parentFolderId)
        {
            string parent = Service.IdOf(parentFolderId);
            // An existing folder of that name is reused silently here; EWS fails with
            // ErrorFolderExists.
            Directory.CreateDirectory(Path.Combine(ExchangeService.FullPath(parent), DisplayName));
            Id = new FolderId(parent + "/" + DisplayName);
        }

        /// <summary>
        /// Knows PR_FOLDER_PATHNAME (0x66B5): the display names below the mailbox, each after U+FFFE.
        /// </summary>
        public bool TryGetProperty(PropertyDefinitionBase propertyDefinition, out object value)
        {
            value = null;
            // Every other property gives false in this stub, even ones EWS has loaded.
            if ((propertyDefinition as ExtendedPropertyDefinition)?.Tag != 0x66B5)
                return false;
            value = string.Concat(Id.UniqueId.Split('/').Skip(1).Select(p => "\uFFFE" + p));
            return true;
        }

        public FindFoldersResults FindFolders(FolderView view)
        {
            return Service.FindFolders(Id, view);
        }

        /// <summary>
        /// The folder's mails, newest first.
        /// </summary>
        public FindItemsResults<Item> FindItems(ItemView view)
        {
            string dir = ExchangeService.FullPath(Id.UniqueId);
            Dictionary<string, int> flags = ExchangeService.ReadIndex(dir);
            return new FindItemsResults<Item>(Directory.GetFiles(dir, "*.eml").Select(f => EmailMessage.Load(Service, Id.UniqueId + "/" + Path.GetFileName(f), flags))
                .OrderByDescending(m => m.DateTimeReceived).Skip(view.Offset).Take(view.PageSize));
        }
    }

    public class CalendarFolder : Folder
    {
        public CalendarFolder(ExchangeService service) : base(service)
        {
        }
    }

    public class ContactsFolder : Folder
    {
        public ContactsFolder(ExchangeService service) : base(service)
        {
        }
    }

    public class TasksFolder : Folder
    {
        public TasksFolder(ExchangeService service) : base(service)
        {
        }
    }

    public class FolderId
    {
        public FolderId(WellKnownFolderName folderName)
        {
            WellKnownName = folderName;
        }

        public FolderId(WellKnownFolderName folderName, Mailbox mailbox)
        {
            WellKnownName = folderName;
            Mailbox = mailbox;
        }

        internal FolderId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        /// <summary>
        /// The folder's path below the mailbox root; null for a well-known name not yet bound.
        /// </summary>
        public string UniqueId { get; }

        internal WellKnownFolderName WellKnownName { get; }

        internal Mailbox Mailbox { get; }
    }

    public class FolderView
    {
        public FolderView(int pageSize)
        {
            PageSize = pageSize;
        }

        internal int PageSize { get; }

        public PropertySet PropertySet { get; set; }
    }

    public class ItemView
    {
        public ItemView(int pageSize, int offset, OffsetBasePoint offsetBasePoint)
        {
            PageSize = pageSize;
            Offset = offset;
        }

        internal int PageSize { get; }

        internal int Offset { get; }
    }

    public enum OffsetBasePoint
    {
        Beginning,
    }

    public sealed class FindFoldersResults : List<Folder>
    {
        internal FindFoldersResults(IEnumerable<Folder> folders) : base(folders)
        {
        }
    }

    public sealed class FindItemsResults<T> : List<T>
    {
        internal FindItemsResults(IEnumerable<T> items) : base(items)
        {
        }
    }
}
