/*
 * A user control that lazily builds a tree of Exchange folders for every client in the shared list
 * and reports which folder is selected. On load, when AutoLoad is set, each client gets a root
 * node for its message-folder root, filled one level deep. A child folder that has subfolders gets
 * one placeholder node, which is swapped for the real children when that node is first expanded.
 * Each real node's Tag is an ItemExchangeTag; selecting a node passes it to the FolderSelected
 * event and the associated grid, and the path methods walk these tags back up the parent chain.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Exchange.WebServices.Data;

namespace Belveza.Runtime.Wrappers.ExchangeWS.UI
{
    public partial class FolderTree : DevExpress.XtraEditors.XtraUserControl
    {
        public event FolderSelectedEventHandler FolderSelected;

        public FolderTree()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds from scratch. Each client's root label shows its mail address, and the first
        /// root is scrolled into view.
        /// </summary>
        private void fillTree()
        {
            tvExplorer.Nodes.Clear();
            TreeNode fri = null;
            foreach (var mc in AppEngine.MailClients)
            {
                var mainNode = new TreeNode( $"Postfach [{mc.GetMailAddress( true)}]");
                tvExplorer.Nodes.Add( mainNode);
                fillNode( mainNode, null, mc);
                if (fri == null) fri = mainNode;
            }

            if (fri != null) fri.EnsureVisible();
        }

        /// <summary>
        /// An optional grid that is refreshed with the tag of each selected folder; when null,
        /// selection only raises the event.
        /// </summary>
        private ItemGrid m_associatedGrid = null;

        [Browsable( true)]
        public ItemGrid AssociatedGrid { get { return m_associatedGrid; } set { m_associatedGrid = value; } }

        /// <summary>
        /// When false nothing is loaded and the tree stays empty, since fillTree is only called
        /// from OnLoad.
        /// </summary>
        private bool m_autoLoad = true;
        [Browsable(true)]
        public bool AutoLoad { get { return m_autoLoad; } set { m_autoLoad = value; } }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if ( m_autoLoad)
                fillTree();
        }

        /// <summary>
        /// Adds one level of child folders under parentNode. A null parentFolder marks the top
        /// call: the client's message-folder root is fetched and tagged, its node gets the mailbox
        /// icon, and the node is expanded at the end. At most 1000 children are requested, with no
        /// paging.
        /// </summary>
        private void fillNode(TreeNode parentNode, Folder parentFolder, ExchangeWebClient2 client)
        {
            var rootFolder = false;
            if (parentFolder == null)
            {
                parentFolder = client.GetSpecialFolder(WellKnownFolderName.MsgFolderRoot);
                parentNode.Tag = parentFolder;
                parentNode.ImageKey = "mailbox";
                parentNode.SelectedImageKey = "mailbox";
                parentNode.Tag = new ItemExchangeTag(client, parentFolder);
                rootFolder = true;
            }

            FolderView fv = new FolderView(1000);

            // The well-known name and total count are requested with the first-class properties;
            // the icon switch below reads the name, and export reads TotalCount.
            fv.PropertySet = new PropertySet(BasePropertySet.FirstClassProperties); 
            fv.PropertySet.Add(FolderSchema.WellKnownFolderName);
            fv.PropertySet.Add(FolderSchema.TotalCount);

            var sr = parentFolder.FindFolders(fv);

            foreach (Folder f in sr)
            {
                TreeNode newNode = new TreeNode();
                newNode.Text = f.DisplayName;
                newNode.Tag = new ItemExchangeTag(client, f);
                parentNode.Nodes.Add(newNode);

                // A placeholder with a string Tag marks the node as not yet loaded; BeforeExpand
                // recognizes it by that string tag.
                if (f.ChildFolderCount > 0)
                {
                    TreeNode dummy = new TreeNode();
                    dummy.Text = "Loading...";
                    dummy.Tag = "dummy";
                    newNode.Nodes.Add(dummy);
                }

                // Well-known folders choose an icon by name. Journal, Outbox and names not listed
                // leave the key empty, so the folder-type checks and then the generic folder icon
                // apply.
                if ( f.WellKnownFolderName.HasValue)
                {
                    switch( f.WellKnownFolderName.Value)
                    {
                        case WellKnownFolderName.Inbox:
                            newNode.ImageKey = "inbox";
                            break;

                        case WellKnownFolderName.JunkEmail:
                            newNode.ImageKey = "junk";
                            break;

                        case WellKnownFolderName.DeletedItems:
                            newNode.ImageKey = "trash";
                            break;

                        case WellKnownFolderName.Drafts:
                            newNode.ImageKey = "drafts";
                            break;

                        case WellKnownFolderName.Notes:
                            newNode.ImageKey = "notes";
                            break;

                        case WellKnownFolderName.SentItems:
                            newNode.ImageKey = "sentitems";
                            break;

                        case WellKnownFolderName.Journal:
                            break;

                        case WellKnownFolderName.Outbox:
                            break;
                    }
                }

                if (string.IsNullOrEmpty(newNode.ImageKey)) {
                    if (f is TasksFolder) newNode.ImageKey = "tasks";
                    else if (f is CalendarFolder) newNode.ImageKey = "calendar";
                    else if (f is ContactsFolder) newNode.ImageKey = "contacts";
                }

                if (string.IsNullOrEmpty(newNode.ImageKey))
                {
                    newNode.ImageKey = "folder";
                }

                // Any exception while reading the unread count leaves the node in normal weight
                // with no count. With 3 unread, 'Inbox' becomes a bold 'Inbox (3)'.
                try
                {
                    if ( f.UnreadCount > 0)
                    {
                        newNode.NodeFont = new System.Drawing.Font(tvExplorer.Font, System.Drawing.FontStyle.Bold);
                        newNode.Text += " (" + f.UnreadCount.ToString() + ")";
                    }
                }
                catch ( Exception)
                {
                    
                }
                

                // Mirroring the key keeps the icon the same when the node is selected.
                newNode.SelectedImageKey = newNode.ImageKey;
            }

            if (rootFolder ) parentNode.Expand();
        }

        private void tvExplorer_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            var folder = e.Node;
            if ( folder == null) return;

            // Only a node whose single child is the string-tagged placeholder is loaded. A filled
            // node expands as it is, so each folder is fetched at most once per fillTree.
            if ( folder.Nodes.Count == 1 && folder.Nodes[0].Tag is string)
            {
                folder.Nodes.Clear();
                var folderTag = (ItemExchangeTag)folder.Tag;

                this.fillNode(folder, folderTag.FolderObject, folderTag.Client);
            }
        }

        private void tvExplorer_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Nodes without an ItemExchangeTag are ignored. The event fires before the grid
            // refreshes.
            if (e.Node != null && e.Node.Tag is ItemExchangeTag)
            {
               
                if (FolderSelected != null) FolderSelected.Invoke(this, (ItemExchangeTag)e.Node.Tag);

                if (m_associatedGrid != null)  m_associatedGrid.RefreshDataSource( (ItemExchangeTag)e.Node.Tag);   
            }
        }

        [Browsable(false)]
        public ItemExchangeTag SelectedItem
        {
            get
            {
                // Null when nothing is selected or the selected node's tag is not an
                // ItemExchangeTag.
                if (tvExplorer.SelectedNode != null) return tvExplorer.SelectedNode.Tag as ItemExchangeTag;
                else return null;
            }
        }

        /// <summary>
        /// Collects tags from the selected node up through its parents. It stops at the first
        /// untagged node or, when breakOnWellKnownFolder is true, right after adding the first
        /// well-known folder, then reverses the list so it reads from the top. With Inbox &gt;
        /// Projects &gt; Archive selected, the walk gathers Archive, Projects, Inbox and returns
        /// Inbox, Projects, Archive.
        /// </summary>
        public ItemExchangeTag[] GetSelectedFolderTree( bool breakOnWellKnownFolder = true)
        {
            var tree = new List<ItemExchangeTag>();
            for (var pNode = tvExplorer.SelectedNode; pNode != null; pNode = pNode.Parent)
            {
                var item = pNode.Tag as ItemExchangeTag;
                if (item == null) break;
                tree.Add(item);

                if (item.IsWellKnownFolder && breakOnWellKnownFolder)
                {
                    break;
                }
            }

            tree.Reverse();
            return tree.ToArray();
        }

        /// <summary>
        /// Joins each tag's ToString, so well-known folders appear by enum name and other folders
        /// by display name. The result is an empty string when the selected node has no tag.
        /// </summary>
        public string GetSelectedFolderTreeString( bool breakOnWellKnownFolder = true, string sepa = "/")
        {
            var tree = this.GetSelectedFolderTree(breakOnWellKnownFolder);
            return string.Join(sepa, tree.Select(i => i.ToString()).ToArray());
        }

    }
}
