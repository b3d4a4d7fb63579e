namespace Belveza.Runtime.Wrappers.ExchangeWS.UI
{
    partial class FolderTree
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FolderTree));
            this.tvExplorer = new System.Windows.Forms.TreeView();
            this.ilOutlook = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // tvExplorer
            // 
            this.tvExplorer.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tvExplorer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvExplorer.ImageIndex = 4;
            this.tvExplorer.ImageList = this.ilOutlook;
            this.tvExplorer.Location = new System.Drawing.Point(0, 0);
            this.tvExplorer.Name = "tvExplorer";
            this.tvExplorer.SelectedImageIndex = 4;
            this.tvExplorer.Size = new System.Drawing.Size(238, 419);
            this.tvExplorer.TabIndex = 1;
            this.tvExplorer.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvExplorer_BeforeExpand);
            this.tvExplorer.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvExplorer_AfterSelect);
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
            // FolderTree
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tvExplorer);
            this.Name = "FolderTree";
            this.Size = new System.Drawing.Size(238, 419);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TreeView tvExplorer;
        private System.Windows.Forms.ImageList ilOutlook;
    }
}
