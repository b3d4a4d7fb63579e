namespace Belveza.Runtime.Wrappers.ExchangeWS.UI
{
    partial class EWSViewer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EWSViewer));
            this.ilOutlook = new System.Windows.Forms.ImageList(this.components);
            this.splitterControl1 = new DevExpress.XtraEditors.SplitterControl();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.itemGrid1 = new Belveza.Runtime.Wrappers.ExchangeWS.UI.ItemGrid();
            this.barManager1 = new DevExpress.XtraBars.BarManager(this.components);
            this.bar2 = new DevExpress.XtraBars.Bar();
            this.miCopyFolderPath = new DevExpress.XtraBars.BarButtonItem();
            this.miExportEml = new DevExpress.XtraBars.BarButtonItem();
            this.bar3 = new DevExpress.XtraBars.Bar();
            this.btnFolderPath = new DevExpress.XtraBars.BarButtonItem();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.tmrCheckMail = new System.Windows.Forms.Timer(this.components);
            this.folderTree1 = new Belveza.Runtime.Wrappers.ExchangeWS.UI.FolderTree();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
            this.SuspendLayout();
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
            // splitterControl1
            // 
            this.splitterControl1.Location = new System.Drawing.Point(284, 22);
            this.splitterControl1.Name = "splitterControl1";
            this.splitterControl1.Size = new System.Drawing.Size(5, 573);
            this.splitterControl1.TabIndex = 1;
            this.splitterControl1.TabStop = false;
            // 
            // panelControl1
            // 
            this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl1.Controls.Add(this.itemGrid1);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControl1.Location = new System.Drawing.Point(289, 22);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(659, 573);
            this.panelControl1.TabIndex = 2;
            // 
            // itemGrid1
            // 
            this.itemGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.itemGrid1.Location = new System.Drawing.Point(0, 0);
            this.itemGrid1.Name = "itemGrid1";
            this.itemGrid1.Size = new System.Drawing.Size(659, 573);
            this.itemGrid1.TabIndex = 0;
            // 
            // barManager1
            // 
            this.barManager1.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.bar2,
            this.bar3});
            this.barManager1.DockControls.Add(this.barDockControlTop);
            this.barManager1.DockControls.Add(this.barDockControlBottom);
            this.barManager1.DockControls.Add(this.barDockControlLeft);
            this.barManager1.DockControls.Add(this.barDockControlRight);
            this.barManager1.Form = this;
            this.barManager1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.miExportEml,
            this.miCopyFolderPath,
            this.btnFolderPath});
            this.barManager1.MainMenu = this.bar2;
            this.barManager1.MaxItemId = 3;
            this.barManager1.StatusBar = this.bar3;
            // 
            // bar2
            // 
            this.bar2.BarName = "Main menu";
            this.bar2.DockCol = 0;
            this.bar2.DockRow = 0;
            this.bar2.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.bar2.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.miCopyFolderPath),
            new DevExpress.XtraBars.LinkPersistInfo(this.miExportEml)});
            this.bar2.OptionsBar.MultiLine = true;
            this.bar2.OptionsBar.UseWholeRow = true;
            this.bar2.Text = "Main menu";
            // 
            // miCopyFolderPath
            // 
            this.miCopyFolderPath.Caption = "Select folder path";
            this.miCopyFolderPath.Id = 1;
            this.miCopyFolderPath.Name = "miCopyFolderPath";
            this.miCopyFolderPath.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.miCopyFolderPath_ItemClick);
            // 
            // miExportEml
            // 
            this.miExportEml.Caption = "Export";
            this.miExportEml.Id = 0;
            this.miExportEml.Name = "miExportEml";
            this.miExportEml.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.miExportEml_ItemClick);
            // 
            // bar3
            // 
            this.bar3.BarName = "Status bar";
            this.bar3.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Bottom;
            this.bar3.DockCol = 0;
            this.bar3.DockRow = 0;
            this.bar3.DockStyle = DevExpress.XtraBars.BarDockStyle.Bottom;
            this.bar3.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.btnFolderPath)});
            this.bar3.OptionsBar.AllowQuickCustomization = false;
            this.bar3.OptionsBar.DrawDragBorder = false;
            this.bar3.OptionsBar.UseWholeRow = true;
            this.bar3.Text = "Status bar";
            // 
            // btnFolderPath
            // 
            this.btnFolderPath.Caption = "Path";
            this.btnFolderPath.Id = 2;
            this.btnFolderPath.Name = "btnFolderPath";
            this.btnFolderPath.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.btnFolderPath_ItemClick);
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
            this.barDockControlTop.Manager = this.barManager1;
            this.barDockControlTop.Size = new System.Drawing.Size(948, 22);
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point(0, 595);
            this.barDockControlBottom.Manager = this.barManager1;
            this.barDockControlBottom.Size = new System.Drawing.Size(948, 25);
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point(0, 22);
            this.barDockControlLeft.Manager = this.barManager1;
            this.barDockControlLeft.Size = new System.Drawing.Size(0, 573);
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point(948, 22);
            this.barDockControlRight.Manager = this.barManager1;
            this.barDockControlRight.Size = new System.Drawing.Size(0, 573);
            // 
            // tmrCheckMail
            // 
            this.tmrCheckMail.Interval = 10000;
            this.tmrCheckMail.Tick += new System.EventHandler(this.tmrCheckMail_Tick);
            // 
            // folderTree1
            // 
            this.folderTree1.AssociatedGrid = this.itemGrid1;
            this.folderTree1.AutoLoad = true;
            this.folderTree1.Dock = System.Windows.Forms.DockStyle.Left;
            this.folderTree1.Location = new System.Drawing.Point(0, 22);
            this.folderTree1.Name = "folderTree1";
            this.folderTree1.Size = new System.Drawing.Size(284, 573);
            this.folderTree1.TabIndex = 4;
            this.folderTree1.FolderSelected += new Belveza.Runtime.Wrappers.ExchangeWS.UI.FolderSelectedEventHandler(this.folderTree1_FolderSelected);
            // 
            // EWSViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(948, 620);
            this.Controls.Add(this.panelControl1);
            this.Controls.Add(this.splitterControl1);
            this.Controls.Add(this.folderTree1);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Name = "EWSViewer";
            this.Text = "EWS Vierwer";
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private DevExpress.XtraEditors.SplitterControl splitterControl1;
        private DevExpress.XtraEditors.PanelControl panelControl1;
        private DevExpress.XtraBars.BarManager barManager1;
        private DevExpress.XtraBars.Bar bar2;
        private DevExpress.XtraBars.Bar bar3;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraBars.BarButtonItem miExportEml;
        private System.Windows.Forms.ImageList ilOutlook;
        private System.Windows.Forms.Timer tmrCheckMail;
        private FolderTree folderTree1;
        private ItemGrid itemGrid1;
        private DevExpress.XtraBars.BarButtonItem miCopyFolderPath;
        private DevExpress.XtraBars.BarButtonItem btnFolderPath;
    }
}
