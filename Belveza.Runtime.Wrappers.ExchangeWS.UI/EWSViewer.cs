/*
 * A form that shows the folder tree beside the item grid and lets the user export selected
 * messages, copy the selected folder's path, or close while keeping a chosen path. Constructing it
 * with a config replaces the shared client list with one new client before InitializeComponent, so
 * the tree fills from that client when it loads. Selecting a folder puts a '/'-joined path on the
 * status-bar button. FolderPath returns that same string, so a caller can read it after the form
 * closes with OK.
 */
using System;
using System.Windows.Forms;
using Microsoft.Exchange.WebServices.Data;
using DevExpress.XtraBars;
using DevExpress.Utils;
using Belveza.Runtime.Wrappers.ExchangeWS.ExportImport;
using DevExpress.XtraEditors;
using Belveza.Forms;
using System.ComponentModel;

namespace Belveza.Runtime.Wrappers.ExchangeWS.UI
{
    public partial class EWSViewer : DevExpress.XtraEditors.XtraForm
    {
        private string m_subscriptionId = string.Empty;
        private string m_subscriptionWatermark = string.Empty;

        public EWSViewer()
            : this(null)
        { }

        /// <summary>
        /// With a null config the shared list is left as it is, so the tree shows whatever clients
        /// were already registered.
        /// </summary>
        public EWSViewer( ExchangeWebConfig wc)
        {
            ExchangeWebClient2 mailClient = null;
            if ( wc != null)
            {
                mailClient = new ExchangeWebClient2(wc);
            
                AppEngine.MailClients.Clear();
                AppEngine.MailClients.Add( mailClient);
            }

            InitializeComponent();
        }

        private void miExportEml_ItemClick(object sender, ItemClickEventArgs e)
        {
            var selMsgs = this.itemGrid1.GetSelectedMessages();

            if (selMsgs.Length > 0)
            {
                var downloadConfig = new EWSMailDownloaderConfig();
                var downloadSession = new EWSMailDownloadSession(downloadConfig, null, null);

                downloadConfig.setWriteMetaFiles(true);

                var expo = downloadSession.getMailExporter();
                var t = folderTree1.SelectedItem;
                var sep = "\\";

                // The tree path stops at the nearest well-known ancestor and a leading backslash
                // is added here, e.g. selecting Projects under Inbox gives \Inbox\Projects.
                string folderPath = sep + this.folderTree1.GetSelectedFolderTreeString(true, sep);

                using (var fbd = new FolderBrowserDialog())
                {
                    if ( fbd.ShowDialog() == DialogResult.OK)
                    {
                        int processedCount = 0;
                        downloadConfig.setTargetDir(fbd.SelectedPath);
                        foreach ( var em in selMsgs)
                        {
                            // Every message gets the same folder path, the selected folder's total
                            // item count and the grid client's mail address. processedCount counts
                            // calls that returned without throwing.
                            expo.ProcessEmailMessage(em, folderPath, null, t.FolderObject.TotalCount, this.itemGrid1.CurrentWebClient.GetMailAddress(false));
                            processedCount++;
                        }

                        DialogTools.ShowInfoBox($"{processedCount.ToString()} emails have been exported.");
                    }
                }
            }
        }

        private void tmrCheckMail_Tick(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Only tags holding a folder update the caption; this path uses '/' while export uses a
        /// backslash.
        /// </summary>
        private void folderTree1_FolderSelected(object sender, ItemExchangeTag tag)
        {
            if ( tag.FolderObject != null)
            {
                string sepa = "/";
                string tmpFolderPath = this.folderTree1.GetSelectedFolderTreeString(true, sepa);
                this.btnFolderPath.Caption = tmpFolderPath;
            }
        }

        private void miCopyFolderPath_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Closing with OK tells the caller to read FolderPath, which is still computed from
            // the tree's current selection.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        [Browsable(false)]
        public string FolderPath
        {
            get
            {
                // Any exception while building the path yields an empty string instead of reaching
                // the caller.
                try
                {
                    string sepa = "/";
                    string folderPath = this.folderTree1.GetSelectedFolderTreeString(true, sepa);
                    return folderPath;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        private void btnFolderPath_ItemClick(object sender, ItemClickEventArgs e)
        {
            string sepa = "/";
            string folderPath = this.folderTree1.GetSelectedFolderTreeString(true, sepa);

            // The path is empty when nothing is selected or the selected node carries no
            // ItemExchangeTag.
            if (!String.IsNullOrEmpty(folderPath))
            {
                Clipboard.SetText(folderPath);
                DevExpress.XtraEditors.XtraMessageBox.Show("Path has been copied to clipboard");
            }
            else
            {
                DevExpress.XtraEditors.XtraMessageBox.Show("No folder selected");
            }
        }
    }
}
