/*
 * A WinForms user control lists the items of one Exchange folder a page at a time in a DevExpress
 * banded grid and lets the user drag selected items out. RefreshDataSource binds a folder and
 * client, and the Prev/Next buttons move the page through the private refreshDataSource, which
 * shares the stored folder, client and offset with them. The grid's unbound columns fill each cell
 * from the bound EmailMessage rows. Mouse handlers turn a left-press plus movement into a drag
 * carrying ItemExchangeTag objects, which a DragItem subscriber may replace. A timer defers band
 * resizing until after a resize.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using Microsoft.Exchange.WebServices.Data;

namespace Belveza.Runtime.Wrappers.ExchangeWS.UI
{
    public class ItemGrid : DevExpress.XtraEditors.XtraUserControl
    {
        public event ItemSelectedEventHandler ItemSelected;
        public event DragItemEventHandler DragItem;

        #region Member Variables
        /// <summary>
        /// Page size: both the number of items fetched per request and the step the Prev/Next
        /// buttons move the offset by.
        /// </summary>
        private int m_maxItems = 50;
        private ExchangeWebClient2 m_client = null;
        private FolderId m_currentFolderId = null;
        private Folder m_folder = null;
        /// <summary>
        /// Zero-based index of the first item on the current page, reset to 0 whenever a new folder
        /// is bound.
        /// </summary>
        private int m_offsetIndex = 0;
        /// <summary>
        /// Hit info of the last plain left-press on a data row; non-null means a drag may start on
        /// the next mouse move.
        /// </summary>
        private GridHitInfo m_downHitInfo = null;

        #endregion // Member Variables

        #region Controls
        private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox repositoryItemImageComboBox1;
        private DevExpress.XtraEditors.PanelControl panelControl2;
        private DevExpress.XtraEditors.PanelControl panelControl3;
        private DevExpress.XtraEditors.SimpleButton cmdNext;
        private DevExpress.XtraEditors.SimpleButton cmdPrev;
        private DevExpress.XtraEditors.LabelControl lblPageIndex;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox repositoryItemImageComboBox2;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox repositoryItemImageComboBox3;
        private DevExpress.XtraGrid.GridControl gcEmails;
        private DevExpress.XtraGrid.Views.BandedGrid.AdvBandedGridView advBandedGridView1;
        private DevExpress.XtraGrid.Views.BandedGrid.GridBand gridBand1;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcolIsRead;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox repositoryItemImageComboBox4;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcolSenderName;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcolDate;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcolAttachment;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcolDisplayName;
        private System.Windows.Forms.ImageList ilOutlook;
        private System.Windows.Forms.Timer tmrResize;
        private System.ComponentModel.IContainer components = null;
        #endregion // Controls


        #region Construktor/Dispose

        public ItemGrid()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion // Construktor/Dispose

        #region PagingControls
        private void cmdPrev_Click(object sender, EventArgs e)
        {
            // A null folder tells refreshDataSource to reuse the stored folder and client and
            // shift the offset by this amount.
            refreshDataSource(null, null, -m_maxItems); 
        }

        private void cmdNext_Click(object sender, EventArgs e)
        {
            refreshDataSource(null, null, m_maxItems);
        }
        #endregion // PagingControls

        #region DataSource
        /// <summary>
        /// Binds a folder and shows its first page. If tnt.FolderObject is null, the stored folder
        /// is kept and its current page is reloaded, because addIndex is 0.
        /// </summary>
        public void RefreshDataSource(ItemExchangeTag tnt)
        {
            refreshDataSource(tnt.FolderObject, tnt.Client, 0);
        }

        /// <summary>
        /// A non-null folder starts a fresh listing at offset 0. A null folder pages the stored
        /// folder by addIndex. Either way, one page is fetched, the label and buttons are updated,
        /// and the grid is rebound.
        /// </summary>
        private void refreshDataSource(Microsoft.Exchange.WebServices.Data.Folder folder, ExchangeWebClient2 client, int addIndex)
        {
            try
            {
                if (folder != null)
                {
                    m_currentFolderId = folder.Id;
                    m_offsetIndex = 0;
                    m_folder = folder;
                    m_client = client;
                }
                else
                {
                    folder = m_folder;
                    client = m_client;
                    m_offsetIndex += addIndex;
                }



                int maxItems = folder.TotalCount;
                int offsetIndex = m_offsetIndex;
                int maxItemsOffset = m_maxItems;

                // More items exist past this page when the remainder exceeds the page size. With
                // 120 items and page size 50: offset 50 leaves 70 > 50, so Next is enabled; offset
                // 100 leaves 20, so it is disabled.
                bool nextEnabled = maxItems - offsetIndex > maxItemsOffset;
                // The server does the paging: at most maxItemsOffset items are returned, starting
                // offsetIndex items from the folder's beginning.
                FindItemsResults<Item> result = m_folder.FindItems(new ItemView(maxItemsOffset, offsetIndex, OffsetBasePoint.Beginning));



                // The upper bound is either offset plus page size or, on the last page, the total.
                // With 120 items at offset 100 the label reads 101 to 120 of 120; at offset 50 it
                // reads 51 to 100.
                if (maxItems == 0)
                    lblPageIndex.Text = "Keine Elemente";
                else
                    lblPageIndex.Text = string.Format("Element {0} bis {1} von {2}", offsetIndex + 1,
                        maxItems - offsetIndex > maxItemsOffset ? offsetIndex + maxItemsOffset : offsetIndex + maxItems - offsetIndex, maxItems);

                cmdPrev.Enabled = offsetIndex != 0;
                cmdNext.Enabled = nextEnabled;




                // The results are copied into a BindingList so the grid gets a plain bindable list
                // of this page's items.
                BindingList<Item> items = new BindingList<Item>();
                foreach (Item item in result)
                {
                    items.Add(item);
                }
                gcEmails.DataSource = items;

             

            }
            catch (Exception x)
            {
                x.ToString();
                // The page stays where it was, and the caller learns of the failure.
                m_offsetIndex -= addIndex;
                throw;
            }
        }
        #endregion // DataSource

        #region Properties

        /// <summary>
        /// Returns the client from the last folder binding, or null before any. The attribute hides
        /// it from the designer's property grid.
        /// </summary>
        [Browsable(false)]
        public ExchangeWebClient2 CurrentWebClient
        {
            get
            {
                return m_client;
            }
        }
        #endregion // Properties

        #region GridActions

        /// <summary>
        /// Only selected rows that are EmailMessage instances are returned, so other item types are
        /// skipped; with no such selection the array is empty.
        /// </summary>
        public EmailMessage[] GetSelectedMessages()
        {
            List<EmailMessage> result = new List<EmailMessage>();
            foreach (int i in advBandedGridView1.GetSelectedRows())
            {
                object row = advBandedGridView1.GetRow(i);
                if (row is EmailMessage)
                {
                    result.Add((EmailMessage)row);
                }
            }
            return result.ToArray();
        }

        #region Events
        /// <summary>
        /// Every visible column is unbound, so each cell value comes from here. FieldNames are
        /// matched, not column names: the gcolDisplayName column has FieldName "gcolSubject" and
        /// shows the subject. A cell left unset stays empty, including when reading a property
        /// throws.
        /// </summary>
        private void advBandedGridView1_CustomUnboundColumnData(object sender, CustomColumnDataEventArgs e)
        {
            if (e.IsGetData)
            {
                try
                {
                    object row = e.Row;
                    if (row is EmailMessage)
                    {
                        EmailMessage mailItem = (EmailMessage)row;

                        WellKnownFolderName? wellKnownName = m_folder.WellKnownFolderName;
                        if (e.Column.FieldName == "gcolSenderName")
                        {
                            string senderName = string.Empty;
                            // In the Sent Items folder the sender column shows the recipients
                            // (DisplayTo), since the sender is the mailbox owner.
                            if (wellKnownName != null && wellKnownName.Value == WellKnownFolderName.SentItems)
                                senderName = mailItem.DisplayTo;
                            else if (mailItem.From != null)
                                senderName = mailItem.From.ToString();

                            if (!string.IsNullOrEmpty(senderName))
                                e.Value = senderName;
                        }
                        else if (e.Column.FieldName == "gcolDate")
                        {
                            e.Value = mailItem.DateTimeReceived;
                        }
                        else if (e.Column.FieldName == "gcolSubject")
                        {
                            e.Value = mailItem.Subject;
                        }
                        else if (e.Column.FieldName == "gcolIsRead")
                        {
                            // These values are looked up in repositoryItemImageComboBox4: 1 maps
                            // to image 7 ("mail") and 3 to image 14 ("mail_unread"). The format
                            // condition "[gcolIsRead] = 3" also bolds the sender of unread items.
                            if (mailItem.IsRead)
                                e.Value = 1;
                            else
                                e.Value = 3;
                        }
                        else if (e.Column.FieldName == "gcolAttachment")
                        {
                            // Value 0 maps to image 0 ("attachment"). Without attachments the cell
                            // stays empty and shows no icon.
                            if (mailItem.HasAttachments)
                                e.Value = 0;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            else if (e.IsSetData)
            {
            }
        }

        private void gcEmails_Resize(object sender, EventArgs e)
        {
            // Resizing is deferred: the timer (50 ms) does the band resize on its next tick
            // instead of on every resize event.
            tmrResize.Enabled = true;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Forces an initial band sizing once the control is loaded.
            gcEmails_Resize(gcEmails, new EventArgs());
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            gcEmails_Resize(gcEmails, new EventArgs());
        }

        private void tmrResize_Tick(object sender, EventArgs e)
        {
            tmrResize.Enabled = false;
            Size size = gcEmails.ClientSize;
            // Fits the single band to the grid's client width, less 40 pixels, so its columns
            // follow the control's width.
            gridBand1.Resize(size.Width - 40);
        }

        private void advBandedGridView1_FocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
        {
            object selectedRow = advBandedGridView1.GetRow(e.FocusedRowHandle);
        }

        private void advBandedGridView1_MouseDown(object sender, MouseEventArgs e)
        {
            GridView view = sender as GridView;
            m_downHitInfo = null;

            GridHitInfo hitInfo = view.CalcHitInfo(new Point(e.X, e.Y));
            // Clicks with Ctrl or Shift held are left to multi-selection and never arm a drag.
            if (Control.ModifierKeys != Keys.None)
                return;
            if (e.Button == MouseButtons.Left && hitInfo.RowHandle >= 0)
                m_downHitInfo = hitInfo;
        }

        private void advBandedGridView1_MouseMove(object sender, MouseEventArgs e)
        {
            GridView view = sender as GridView;
            // A drag starts only after the pointer leaves the system drag rectangle centred on the
            // press point. With a 4x4 drag size and a press at (100,50), the rectangle is (98,48)
            // to (102,52).
            if (e.Button == MouseButtons.Left && m_downHitInfo != null)
            {
                Size dragSize = SystemInformation.DragSize;
                Rectangle dragRect = new Rectangle(
                                        new Point(
                                            m_downHitInfo.HitPoint.X - dragSize.Width / 2, 
                                            m_downHitInfo.HitPoint.Y - dragSize.Height / 2), dragSize);
                if (!dragRect.Contains(new Point(e.X, e.Y)))
                {
                    int[] selectedRows = view.GetSelectedRows();
                    ItemExchangeTag[] result = new ItemExchangeTag[selectedRows.Length];
                    for (int i = 0; i < selectedRows.Length; i++)
                    {
                        // One tag is built per selected row, each carrying the stored client and
                        // folder with the item.
                        result[i] = new ItemExchangeTag(m_client, m_folder, (Item)view.GetRow(selectedRows[i]));
                    }
                    object dragData = result;

                    if (DragItem != null)
                    {
                        DragItemEventArgs args = new DragItemEventArgs();
                        args.ItemTags = result;
                        DragItem(this, args);
                        // A DragItem subscriber may replace the payload through DragObject;
                        // otherwise the ItemExchangeTag array is dragged.
                        if (args.DragObject != null)
                            dragData = args.DragObject;
                    }

                    gcEmails.DoDragDrop(dragData, DragDropEffects.Copy);
                    // Clearing the press info means one press yields at most one drag. Marking the
                    // event handled keeps the grid from acting on this move itself.
                    m_downHitInfo = null;
                    DevExpress.Utils.DXMouseEventArgs.GetMouseArgs(e).Handled = true;
                }
            }
        }

        private void advBandedGridView1_InvalidValueException(object sender, InvalidValueExceptionEventArgs e)
        {
            // Suppresses the grid's error display for bad cell values; the columns are read-only
            // anyway.
            e.ExceptionMode = ExceptionMode.Ignore;
        }

        private void advBandedGridView1_InvalidRowException(object sender, DevExpress.XtraGrid.Views.Base.InvalidRowExceptionEventArgs e)
        {
            // Row validation errors are likewise ignored, so no error dialog is shown.
            e.ExceptionMode = ExceptionMode.Ignore;
        }
        #endregion // Events

        #endregion // GridActions

        #region Component Designer generated code

        /// <summary>
        /// Designer layout: the band holds the read icon, sender and date on its first line, and
        /// subject and attachment icon on a second line (RowIndex 1). The paging buttons sit in a
        /// bottom panel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ItemGrid));
            DevExpress.XtraGrid.StyleFormatCondition styleFormatCondition1 = new DevExpress.XtraGrid.StyleFormatCondition();
            this.gcolSenderName = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.repositoryItemImageComboBox1 = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.panelControl2 = new DevExpress.XtraEditors.PanelControl();
            this.panelControl3 = new DevExpress.XtraEditors.PanelControl();
            this.cmdNext = new DevExpress.XtraEditors.SimpleButton();
            this.ilOutlook = new System.Windows.Forms.ImageList(this.components);
            this.cmdPrev = new DevExpress.XtraEditors.SimpleButton();
            this.lblPageIndex = new DevExpress.XtraEditors.LabelControl();
            this.repositoryItemImageComboBox2 = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.repositoryItemImageComboBox3 = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.gcEmails = new DevExpress.XtraGrid.GridControl();
            this.advBandedGridView1 = new DevExpress.XtraGrid.Views.BandedGrid.AdvBandedGridView();
            this.gridBand1 = new DevExpress.XtraGrid.Views.BandedGrid.GridBand();
            this.gcolIsRead = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.repositoryItemImageComboBox4 = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.gcolDate = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.gcolAttachment = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.gcolDisplayName = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.tmrResize = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageComboBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).BeginInit();
            this.panelControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl3)).BeginInit();
            this.panelControl3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageComboBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageComboBox3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gcEmails)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.advBandedGridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageComboBox4)).BeginInit();
            this.SuspendLayout();
            // 
            // gcolSenderName
            // 
            this.gcolSenderName.Caption = "Sender";
            this.gcolSenderName.FieldName = "gcolSenderName";
            this.gcolSenderName.Name = "gcolSenderName";
            this.gcolSenderName.OptionsColumn.AllowEdit = false;
            this.gcolSenderName.OptionsColumn.ShowCaption = false;
            this.gcolSenderName.UnboundType = DevExpress.Data.UnboundColumnType.String;
            this.gcolSenderName.Visible = true;
            this.gcolSenderName.Width = 428;
            // 
            // repositoryItemImageComboBox1
            // 
            this.repositoryItemImageComboBox1.AutoHeight = false;
            this.repositoryItemImageComboBox1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemImageComboBox1.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            this.repositoryItemImageComboBox1.EditFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            this.repositoryItemImageComboBox1.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", 0, 0),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", 1, 7),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", 2, 8),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", 3, 14)});
            this.repositoryItemImageComboBox1.Name = "repositoryItemImageComboBox1";
            // 
            // panelControl2
            // 
            this.panelControl2.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl2.Controls.Add(this.panelControl3);
            this.panelControl2.Controls.Add(this.lblPageIndex);
            this.panelControl2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelControl2.Location = new System.Drawing.Point(0, 483);
            this.panelControl2.Name = "panelControl2";
            this.panelControl2.Size = new System.Drawing.Size(692, 25);
            this.panelControl2.TabIndex = 2;
            // 
            // panelControl3
            // 
            this.panelControl3.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl3.Controls.Add(this.cmdNext);
            this.panelControl3.Controls.Add(this.cmdPrev);
            this.panelControl3.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelControl3.Location = new System.Drawing.Point(619, 0);
            this.panelControl3.Name = "panelControl3";
            this.panelControl3.Size = new System.Drawing.Size(73, 25);
            this.panelControl3.TabIndex = 3;
            // 
            // cmdNext
            // 
            this.cmdNext.ImageIndex = 16;
            this.cmdNext.ImageList = this.ilOutlook;
            this.cmdNext.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
            this.cmdNext.Location = new System.Drawing.Point(38, 3);
            this.cmdNext.Name = "cmdNext";
            this.cmdNext.Size = new System.Drawing.Size(24, 18);
            this.cmdNext.TabIndex = 4;
            this.cmdNext.Click += new System.EventHandler(this.cmdNext_Click);
            // 
            // ilOutlook
            // 
            this.ilOutlook.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilOutlook.ImageStream")));
            this.ilOutlook.TransparentColor = System.Drawing.Color.Fuchsia;
            this.ilOutlook.Images.SetKeyName(0, "attachment");
            this.ilOutlook.Images.SetKeyName(1, "calendar");
            this.ilOutlook.Images.SetKeyName(2, "contacts");
            this.ilOutlook.Images.SetKeyName(3, "drafts");
            this.ilOutlook.Images.SetKeyName(4, "folder");
            this.ilOutlook.Images.SetKeyName(5, "inbox");
            this.ilOutlook.Images.SetKeyName(6, "junk");
            this.ilOutlook.Images.SetKeyName(7, "mail");
            this.ilOutlook.Images.SetKeyName(8, "mail_reply");
            this.ilOutlook.Images.SetKeyName(9, "mailbox");
            this.ilOutlook.Images.SetKeyName(10, "notes");
            this.ilOutlook.Images.SetKeyName(11, "sentitems");
            this.ilOutlook.Images.SetKeyName(12, "tasks");
            this.ilOutlook.Images.SetKeyName(13, "trash");
            this.ilOutlook.Images.SetKeyName(14, "mail_unread");
            this.ilOutlook.Images.SetKeyName(15, "arrow_left");
            this.ilOutlook.Images.SetKeyName(16, "arrow_right");
            // 
            // cmdPrev
            // 
            this.cmdPrev.ImageIndex = 15;
            this.cmdPrev.ImageList = this.ilOutlook;
            this.cmdPrev.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
            this.cmdPrev.Location = new System.Drawing.Point(8, 3);
            this.cmdPrev.Name = "cmdPrev";
            this.cmdPrev.Size = new System.Drawing.Size(24, 18);
            this.cmdPrev.TabIndex = 3;
            this.cmdPrev.Click += new System.EventHandler(this.cmdPrev_Click);
            // 
            // lblPageIndex
            // 
            this.lblPageIndex.Location = new System.Drawing.Point(6, 6);
            this.lblPageIndex.Name = "lblPageIndex";
            this.lblPageIndex.Size = new System.Drawing.Size(58, 13);
            this.lblPageIndex.TabIndex = 0;
            this.lblPageIndex.Text = "#pageindex";
            // 
            // repositoryItemImageComboBox2
            // 
            this.repositoryItemImageComboBox2.AutoHeight = false;
            this.repositoryItemImageComboBox2.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemImageComboBox2.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            this.repositoryItemImageComboBox2.EditFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            this.repositoryItemImageComboBox2.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", 0, 0),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", 1, 7),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", 2, 8),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", 3, 14)});
            this.repositoryItemImageComboBox2.Name = "repositoryItemImageComboBox2";
            // 
            // repositoryItemImageComboBox3
            // 
            this.repositoryItemImageComboBox3.AutoHeight = false;
            this.repositoryItemImageComboBox3.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemImageComboBox3.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            this.repositoryItemImageComboBox3.EditFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            this.repositoryItemImageComboBox3.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", 0, 0),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", 1, 7),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", 2, 8),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", 3, 14)});
            this.repositoryItemImageComboBox3.Name = "repositoryItemImageComboBox3";
            // 
            // gcEmails
            // 
            this.gcEmails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gcEmails.EmbeddedNavigator.Buttons.Append.Visible = false;
            this.gcEmails.EmbeddedNavigator.Buttons.CancelEdit.Visible = false;
            this.gcEmails.EmbeddedNavigator.Buttons.Edit.Visible = false;
            this.gcEmails.EmbeddedNavigator.Buttons.EndEdit.Visible = false;
            this.gcEmails.EmbeddedNavigator.Buttons.First.Visible = false;
            this.gcEmails.EmbeddedNavigator.Buttons.Last.Visible = false;
            this.gcEmails.EmbeddedNavigator.Buttons.Remove.Visible = false;
            this.gcEmails.Location = new System.Drawing.Point(0, 0);
            this.gcEmails.MainView = this.advBandedGridView1;
            this.gcEmails.Name = "gcEmails";
            this.gcEmails.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemImageComboBox4});
            this.gcEmails.Size = new System.Drawing.Size(692, 483);
            this.gcEmails.TabIndex = 3;
            this.gcEmails.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.advBandedGridView1});
            this.gcEmails.Resize += new System.EventHandler(this.gcEmails_Resize);
            // 
            // advBandedGridView1
            // 
            this.advBandedGridView1.Appearance.FocusedRow.BackColor = System.Drawing.Color.SkyBlue;
            this.advBandedGridView1.Appearance.FocusedRow.Options.UseBackColor = true;
            this.advBandedGridView1.Appearance.HideSelectionRow.BackColor = System.Drawing.Color.SkyBlue;
            this.advBandedGridView1.Appearance.HideSelectionRow.Options.UseBackColor = true;
            this.advBandedGridView1.Appearance.SelectedRow.BackColor = System.Drawing.Color.SkyBlue;
            this.advBandedGridView1.Appearance.SelectedRow.Options.UseBackColor = true;
            this.advBandedGridView1.Bands.AddRange(new DevExpress.XtraGrid.Views.BandedGrid.GridBand[] {
            this.gridBand1});
            this.advBandedGridView1.Columns.AddRange(new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn[] {
            this.gcolDisplayName,
            this.gcolSenderName,
            this.gcolDate,
            this.gcolIsRead,
            this.gcolAttachment});
            this.advBandedGridView1.FooterPanelHeight = 10;
            styleFormatCondition1.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            styleFormatCondition1.Appearance.Options.UseFont = true;
            styleFormatCondition1.Column = this.gcolSenderName;
            styleFormatCondition1.Condition = DevExpress.XtraGrid.FormatConditionEnum.Expression;
            styleFormatCondition1.Expression = "[gcolIsRead] = 3";
            this.advBandedGridView1.FormatConditions.AddRange(new DevExpress.XtraGrid.StyleFormatCondition[] {
            styleFormatCondition1});
            this.advBandedGridView1.GridControl = this.gcEmails;
            this.advBandedGridView1.Name = "advBandedGridView1";
            this.advBandedGridView1.OptionsMenu.EnableFooterMenu = false;
            this.advBandedGridView1.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.advBandedGridView1.OptionsSelection.MultiSelect = true;
            this.advBandedGridView1.OptionsView.ShowGroupPanel = false;
            this.advBandedGridView1.OptionsView.ShowVerticalLines = DevExpress.Utils.DefaultBoolean.False;
            this.advBandedGridView1.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.advBandedGridView1_FocusedRowChanged);
            this.advBandedGridView1.InvalidRowException += new DevExpress.XtraGrid.Views.Base.InvalidRowExceptionEventHandler(this.advBandedGridView1_InvalidRowException);
            this.advBandedGridView1.CustomUnboundColumnData += new DevExpress.XtraGrid.Views.Base.CustomColumnDataEventHandler(this.advBandedGridView1_CustomUnboundColumnData);
            this.advBandedGridView1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.advBandedGridView1_MouseDown);
            this.advBandedGridView1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.advBandedGridView1_MouseMove);
            this.advBandedGridView1.InvalidValueException += new DevExpress.XtraEditors.Controls.InvalidValueExceptionEventHandler(this.advBandedGridView1_InvalidValueException);
            // 
            // gridBand1
            // 
            this.gridBand1.Caption = "gridBand1";
            this.gridBand1.Columns.Add(this.gcolIsRead);
            this.gridBand1.Columns.Add(this.gcolSenderName);
            this.gridBand1.Columns.Add(this.gcolDate);
            this.gridBand1.Columns.Add(this.gcolAttachment);
            this.gridBand1.Columns.Add(this.gcolDisplayName);
            this.gridBand1.Name = "gridBand1";
            this.gridBand1.OptionsBand.ShowCaption = false;
            this.gridBand1.VisibleIndex = 0;
            this.gridBand1.Width = 537;
            // 
            // gcolIsRead
            // 
            this.gcolIsRead.Caption = "bandedGridColumn1";
            this.gcolIsRead.ColumnEdit = this.repositoryItemImageComboBox4;
            this.gcolIsRead.FieldName = "gcolIsRead";
            this.gcolIsRead.MinWidth = 27;
            this.gcolIsRead.Name = "gcolIsRead";
            this.gcolIsRead.OptionsColumn.AllowEdit = false;
            this.gcolIsRead.OptionsColumn.AllowSize = false;
            this.gcolIsRead.OptionsColumn.FixedWidth = true;
            this.gcolIsRead.OptionsColumn.ShowCaption = false;
            this.gcolIsRead.UnboundType = DevExpress.Data.UnboundColumnType.Integer;
            this.gcolIsRead.Visible = true;
            this.gcolIsRead.Width = 27;
            // 
            // repositoryItemImageComboBox4
            // 
            this.repositoryItemImageComboBox4.AutoHeight = false;
            this.repositoryItemImageComboBox4.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemImageComboBox4.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            this.repositoryItemImageComboBox4.EditFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            this.repositoryItemImageComboBox4.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", 0, 0),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", 1, 7),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", 2, 8),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", 3, 14)});
            this.repositoryItemImageComboBox4.Name = "repositoryItemImageComboBox4";
            this.repositoryItemImageComboBox4.SmallImages = this.ilOutlook;
            // 
            // gcolDate
            // 
            this.gcolDate.AppearanceCell.Options.UseTextOptions = true;
            this.gcolDate.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.gcolDate.Caption = "Date";
            this.gcolDate.FieldName = "gcolDate";
            this.gcolDate.MinWidth = 70;
            this.gcolDate.Name = "gcolDate";
            this.gcolDate.OptionsColumn.AllowEdit = false;
            this.gcolDate.OptionsColumn.FixedWidth = true;
            this.gcolDate.OptionsColumn.ShowCaption = false;
            this.gcolDate.UnboundType = DevExpress.Data.UnboundColumnType.DateTime;
            this.gcolDate.Visible = true;
            this.gcolDate.Width = 70;
            // 
            // gcolAttachment
            // 
            this.gcolAttachment.Caption = "bandedGridColumn2";
            this.gcolAttachment.ColumnEdit = this.repositoryItemImageComboBox4;
            this.gcolAttachment.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            this.gcolAttachment.FieldName = "gcolAttachment";
            this.gcolAttachment.MinWidth = 27;
            this.gcolAttachment.Name = "gcolAttachment";
            this.gcolAttachment.OptionsColumn.AllowEdit = false;
            this.gcolAttachment.OptionsColumn.AllowSize = false;
            this.gcolAttachment.OptionsColumn.FixedWidth = true;
            this.gcolAttachment.OptionsColumn.ShowCaption = false;
            this.gcolAttachment.RowIndex = 1;
            this.gcolAttachment.UnboundType = DevExpress.Data.UnboundColumnType.Integer;
            this.gcolAttachment.Visible = true;
            this.gcolAttachment.Width = 27;
            // 
            // gcolDisplayName
            // 
            this.gcolDisplayName.AppearanceCell.ForeColor = System.Drawing.SystemColors.GrayText;
            this.gcolDisplayName.AppearanceCell.Options.UseForeColor = true;
            this.gcolDisplayName.Caption = "Display name";
            this.gcolDisplayName.FieldName = "gcolSubject";
            this.gcolDisplayName.Name = "gcolDisplayName";
            this.gcolDisplayName.OptionsColumn.AllowEdit = false;
            this.gcolDisplayName.OptionsColumn.ShowCaption = false;
            this.gcolDisplayName.RowIndex = 1;
            this.gcolDisplayName.UnboundType = DevExpress.Data.UnboundColumnType.String;
            this.gcolDisplayName.Visible = true;
            this.gcolDisplayName.Width = 510;
            // 
            // tmrResize
            // 
            this.tmrResize.Interval = 50;
            this.tmrResize.Tick += new System.EventHandler(this.tmrResize_Tick);
            // 
            // ItemGrid
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gcEmails);
            this.Controls.Add(this.panelControl2);
            this.Name = "ItemGrid";
            this.Size = new System.Drawing.Size(692, 508);
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageComboBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).EndInit();
            this.panelControl2.ResumeLayout(false);
            this.panelControl2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl3)).EndInit();
            this.panelControl3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageComboBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageComboBox3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gcEmails)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.advBandedGridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageComboBox4)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion // Component Designer generated code
	}
}
