/*
 * Main ribbon window of the configuration editor. It connects a tree-and-dock-panel dashboard to
 * the shared server configuration and config store, and hosts commands for saving, exporting and
 * importing configuration, collecting support data, installing updates and launching developer
 * tools. The constructor fills the caption placeholders with branding names, hands the tree root,
 * dock manager and configuration to the dashboard, and follows its FlagsChanged event so
 * New/Edit/Delete match the current context. Both stores raise IsDirtyChanged into one handler
 * that marks the title and enables Save, and OnClosing reuses the Save handler when the user
 * agrees. Dock layout is kept in a workspace file: OnFormClosed writes each hosted control's class
 * name or JSON reference into its panel's Text, and OnLoad reads those texts back to rebuild the
 * controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using Belveza.Forms;
using Belveza.Ftp4Elo.Configuration;
using Belveza.Ftp4Elo.Configuration.UI;
using Belveza.Ftp4Elo.Configuration.UI.Controls;
using Belveza.Ftp4Elo.Configuration.UI.Forms;
using Belveza.Diagnostics.Loggers.Log4j;
using Belveza.Runtime.InteropServices.MAPI;
using Belveza.Ftp4lo.Configuration.Reporting;
using Belveza.Parsers.Expressions;
using CYMEVEL.Data.Common;
namespace FTP4ELOConfig
{
	/// <summary>
	/// Program.ServerConfig and the dashboard's static ConfigStore are the two stores whose dirty
	/// state this form tracks; every save, dirty-marker and close decision checks both of them.
	/// </summary>
	public class FormMain : DevExpress.XtraBars.Ribbon.RibbonForm
	{
		private DevExpress.XtraBars.Ribbon.RibbonControl ribbon;
		private DevExpress.XtraBars.Ribbon.RibbonPage rpMain;
		private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup1;
		private DevExpress.XtraBars.Ribbon.RibbonStatusBar ribbonStatusBar;
		private System.Windows.Forms.TreeView tvExplorer;
		private DevExpress.XtraBars.BarStaticItem barStaticItem1;
		private DevExpress.XtraBars.BarStaticItem lblFileName;
		private DevExpress.XtraBars.BarButtonItem iExit;
		private DevExpress.XtraBars.BarEditItem barEditItem1;
		private DevExpress.XtraBars.BarEditItem btnSiteLink;
		private DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit repositoryItemPictureEdit1;
		private DevExpress.XtraBars.BarButtonItem btnSave;
		private DevExpress.Utils.ImageCollection imageCollection1;
		private DevExpress.Utils.ImageCollection imageCollection2;
		private DevExpress.XtraBars.Ribbon.RibbonPageGroup rpGrpExit;
		private DevExpress.XtraBars.BarButtonItem btnClose;
		private ImageList ilTreeView;
		private System.Windows.Forms.Timer tmrInitSockets;
		private DevExpress.XtraBars.BarButtonItem btnAbout;
		private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup3;
		private DevExpress.XtraBars.BarButtonItem btnInternet;
		private DevExpress.XtraBars.BarButtonItem btnNew;
		private DevExpress.XtraBars.BarButtonGroup barButtonGroup1;
		private DevExpress.XtraBars.BarButtonGroup barButtonGroup2;
		private DevExpress.XtraBars.PopupMenu popupMenu1;
		private DevExpress.XtraBars.BarButtonItem barButtonItem1;
		private DevExpress.XtraBars.BarButtonItem btnEdit;
		private DevExpress.XtraBars.BarButtonItem btnDelete;
		private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup4;
		private DevExpress.XtraBars.BarSubItem miExport;
		private DevExpress.XtraBars.BarButtonItem miExportConfigAsZip;
		private DevExpress.XtraBars.BarButtonGroup barButtonGroup3;
		private DevExpress.XtraBars.BarButtonItem btnSupport;
		private DevExpress.XtraBars.Ribbon.RibbonPageGroup rgSupport;
		private DevExpress.XtraBars.BarButtonItem btnUpdate;
		private DevExpress.XtraBars.BarButtonItem miDocumentation;
		private DevExpress.XtraBars.BarButtonItem miExportEnvAsText;
		private DevExpress.XtraBars.BarButtonItem miExportImportJobs;
		private DevExpress.XtraBars.Ribbon.RibbonPage rpDevelopment;
		private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup5;
		private DevExpress.XtraBars.BarButtonItem btnAdjustEclipseLibraries;
		private DevExpress.XtraBars.BarButtonItem btnOpenEclipse;
		private DevExpress.XtraBars.BarSubItem mnuDevLinks;
		private DevExpress.XtraBars.Ribbon.RibbonPageGroup rpgDevLinks;
		private DevExpress.XtraBars.Docking.DockManager dockManager1;
		private DevExpress.XtraBars.Docking.DockPanel dockPanel1;
		private DevExpress.XtraBars.Docking.ControlContainer dockPanel1_Container;
		private DevExpress.XtraBars.StandaloneBarDockControl standaloneBarDockControl1;
		private DevExpress.XtraBars.BarSubItem miImport;
		private DevExpress.XtraBars.BarButtonItem miImportImportJob;
		private DevExpress.Utils.WorkspaceManager workspaceManager1;
		private DevExpress.XtraBars.BarButtonItem btnEncodePassword;
		private DevExpress.XtraBars.Ribbon.RibbonPageGroup rpgUtils;
		private BarButtonItem btnQueryDesigner;
		private DevExpress.XtraBars.Ribbon.RibbonPageGroup rbgGroup;
		private BarButtonItem btnDownloadJDK;
		private DevExpress.XtraBars.BarButtonItem btnPowerShell;
		private DevExpress.XtraBars.Ribbon.RibbonPageGroup rpgPowerShell;

		#region members
		/// <summary>
		/// Created once in the constructor and then used by every context-action handler (New,
		/// Edit, Delete), by the flag handler and by the import-job menu items.
		/// </summary>
		private Ftp4EloConfigDashboard m_ftp4EloDashboard = null;
		/// <summary>
		/// Layout file name passed to the workspace manager both when loading in OnLoad and when
		/// saving in OnFormClosed, so the layout saved on close is the one restored on the next
		/// start.
		/// </summary>
		private string file = "layout.xml";
		/// <summary>
		/// The same workspace name is used for Load, Apply, Capture and Save; if the names
		/// differed, the captured layout would not be the one applied on the next start.
		/// </summary>
		private string workspaceName1 = "Default";
		private System.ComponentModel.IContainer components = null;
		#endregion
		#region construct/init/exit

		public FormMain()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			ScreenCapture.RegisterHotKey(this);
			// Uses the size produced by InitializeComponent as the lower bound, so the window can
			// grow but never shrink below its designed layout.
			this.MinimumSize = this.Size;
			// Replaces the "#filename" designer caption in the status bar with the path of the
			// loaded server configuration.
			lblFileName.Caption = Program.ServerConfig.FileName;
			ilTreeView.Images.Add("mainicon",new System.Drawing.Icon(this.Icon,16,16));

			m_ftp4EloDashboard = new Ftp4EloConfigDashboard();
			// The designer sets Text to "{0} Config", so this Format fills the placeholder exactly
			// once. It has to run before the dirty handler can append "*", because after
			// formatting no placeholder is left.
			this.Text = string.Format(this.Text,m_ftp4EloDashboard.Branding.ProductName);
			btnAbout.Caption = string.Format(btnAbout.Caption, m_ftp4EloDashboard.Branding.ProductName);
			btnInternet.Caption = string.Format(btnInternet.Caption, m_ftp4EloDashboard.Branding.VendorName);
			// Root of the navigation tree. It uses the icon just added under the key "mainicon"
			// for both the normal and the selected state.
			TreeNode nodeRoot = tvExplorer.Nodes.Add(string.Format("{0} Configuration",m_ftp4EloDashboard.Branding.ProductName));
			nodeRoot.ImageKey = "mainicon";
			nodeRoot.SelectedImageKey = nodeRoot.ImageKey;
			// The dashboard receives the tree root, dock manager, configuration and this form, so
			// every later dashboard call works against these objects.
			m_ftp4EloDashboard.RootNode = nodeRoot;
			m_ftp4EloDashboard.DockManager = dockManager1;
			m_ftp4EloDashboard.DataSource = Program.ServerConfig;
			m_ftp4EloDashboard.MainForm = this;
			// Keeps the New/Edit/Delete buttons and the import-job export item in step with
			// whatever context the dashboard reports.
			m_ftp4EloDashboard.FlagsChanged += m_ftp4EloDashboard_FlagsChanged;

			nodeRoot.Expand();

			Bitmap logo = Belveza.Ftp4Elo.Configuration.Branding.GetBranding().GetVendorLogo();
			// Without a vendor logo, the embedded default image is used. A branded logo is shrunk
			// to a quarter of its size, e.g. 480x160 becomes 120x40, which fits the 120-pixel
			// EditWidth of btnSiteLink.
			if (logo == null)
				logo = global::FTP4ELOConfig.Properties.Resources.quanenia_blue;
			else
				logo = new Bitmap(logo, logo.Width / 4, logo.Height / 4);
			this.btnSiteLink.EditValue = logo;

			// Hides the support-tool button entirely when the dashboard reports the SupportTool
			// feature as unsupported; its click handler is then unreachable.
			if(!Ftp4EloConfigDashboard.GetInstance().SupportsFeature(FeatureList.SupportTool))
			{
				btnSupport.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
			}

			Program.ServerConfig.AutoBackup = true;
			// Both stores report into the same handler. That handler recomputes dirty state from
			// both stores, so it does not matter which store raised the event.
			Program.ServerConfig.IsDirtyChanged += new EventHandler(ServerConfig_IsDirtyChanged);
			Ftp4EloConfigDashboard.ConfigStore.IsDirtyChanged += new EventHandler(ServerConfig_IsDirtyChanged);

			// Developer links come from an embedded XML resource; btnDownloadJDK_ItemClick reads
			// the same resource again to find its "jvm" category.
			LinkFile links = LinkFile.FromResource("DeveloperLinks.xml");
			addUrlMenuItem(this.mnuDevLinks, links.Categories);
		}
		#endregion
		/// <summary>
		/// Cancelling the event keeps the user from closing the dock panel.
		/// </summary>
		private void PanelContainer1_ClosingPanel(object sender, DevExpress.XtraBars.Docking.DockPanelCancelEventArgs e)
		{
			e.Cancel = true;
		}
		protected override void OnShowMdiChildCaptionInParentTitle()
		{
			base.OnShowMdiChildCaptionInParentTitle();
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
		}
		/// <summary>
		/// Builds one submenu per link category under parentItem. It recurses into sub-categories
		/// first, so nested submenus appear above that category's own URL buttons. Each button
		/// keeps its LinkURL in Tag for Bbi_ItemClick.
		/// </summary>
		private void addUrlMenuItem(DevExpress.XtraBars.BarSubItem parentItem, IList<LinkCategory> cats)
		{
			foreach (LinkCategory cat in cats)
			{
				var categoryItem = new DevExpress.XtraBars.BarSubItem();
				categoryItem.Caption = cat.Name;
				categoryItem.Tag = cat;
				parentItem.AddItem(categoryItem);
				// An empty Categories list ends the recursion; the category's URLs are still added
				// below.
				if (cat.Categories.Count > 0)
				{
					// Recursively process sub-categories
					addUrlMenuItem(categoryItem, cat.Categories);
				}
				foreach (LinkURL url in cat.Urls)
				{
					var urlItem = new DevExpress.XtraBars.BarButtonItem();
					urlItem.Caption = url.Name;
					urlItem.Tag = url;
					urlItem.ItemClick += Bbi_ItemClick;
					categoryItem.AddItem(urlItem);
				}
			}
		}

		/// <summary>
		/// Opens the LinkURL stored in the clicked button's Tag. Items without a LinkURL tag, or
		/// links with neither a web nor a file target, are ignored silently.
		/// </summary>
		private void Bbi_ItemClick(object sender, ItemClickEventArgs e)
		{
			BarButtonItem bbi = e.Item as BarButtonItem;
			if (bbi != null)
			{
				LinkURL url = bbi.Tag as LinkURL;
				if (url != null)
				{
					if (url.HasWeb || url.HasFile)
					{
						try
						{
							ProcessStartInfo psi = new ProcessStartInfo();
							// When a link has both targets, the web address wins and the file is
							// ignored.
							if (url.HasWeb)
								psi.FileName = url.Web;
							else if (url.HasFile)
								psi.FileName = url.File;

							// Use shell execute for browsers and local files
							psi.UseShellExecute = true;
							// The empty using block disposes the returned process handle at once;
							// the opened program is not waited for.
							using (Process p = ShellTools.Open(psi.FileName)) { }
						}
						catch (Exception ex)
						{
							// An open failure becomes a warning box, so a broken link does not end
							// the menu command with an unhandled exception.
							XtraMessageBox.Show("Error while opening link: " + ex.Message, "PROBLEM", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}
					}
				}
			}
		}

#region event handlers
		/// <summary>
		/// Re-reads which actions the dashboard supports after its context changes. Buttons for
		/// unsupported actions are disabled, so their Execute handlers below cannot be reached.
		/// </summary>
		private void m_ftp4EloDashboard_FlagsChanged(object sender, EventArgs e)
		{
			IContextControl ctx = m_ftp4EloDashboard;
			btnNew.Enabled = ctx.SupportsAction(ContextAction.New);
			btnDelete.Enabled = ctx.SupportsAction(ContextAction.Delete);
			btnEdit.Enabled = ctx.SupportsAction(ContextAction.Edit);
			// Import-job export is enabled only while the dashboard's inner control is an
			// ImportDirListControl; for any other context the cast yields null.
			miExportImportJobs.Enabled = ((m_ftp4EloDashboard.InnerCtxControl) as ImportDirListControl) != null;
		}

		/// <summary>
		/// Keeps the title and Save button in step with both stores. For example, "Product Config"
		/// becomes "Product Config*" when either store turns dirty, and the asterisk is removed
		/// once both are clean. The EndsWith checks make repeated events idempotent.
		/// </summary>
		private void ServerConfig_IsDirtyChanged(object sender, EventArgs e)
		{
			bool isDirty = Program.ServerConfig.IsDirty || Ftp4EloConfigDashboard.ConfigStore.IsDirty;
			if (isDirty && !this.Text.EndsWith("*"))
				this.Text = this.Text + "*";
			else if ((!isDirty && this.Text.EndsWith("*")))
				this.Text = this.Text.Substring(0, this.Text.Length - 1);
			btnSave.Enabled = isDirty;
		}

		/// <summary>
		/// Double-clicking the application button goes through Close, so the unsaved-changes prompt
		/// in OnClosing still applies.
		/// </summary>
		private void ribbon_ApplicationButtonDoubleClick(object sender, EventArgs e)
		{
			Close();
		}

		private void btnSiteLink_ItemPress(object sender, ItemClickEventArgs e)
		{
			ShellTools.Open(m_ftp4EloDashboard.Branding.VendorURL);
		}

		private void btnClose_ItemClick(object sender, ItemClickEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Finishes any in-progress cell edit in the focused grid or list control before saving, so
		/// a value still held by the editor is written into the data first. Each store is then
		/// saved only if it is dirty.
		/// </summary>
		private void btnSave_ItemClick(object sender, ItemClickEventArgs e)
		{
			GridControl gc = this.ActiveControl as GridControl;
			Belveza.Ftp4Elo.Configuration.UI.Controls.ListControl lc = this.ActiveControl as Belveza.Ftp4Elo.Configuration.UI.Controls.ListControl;

			if (gc != null)
			{
				if (gc.FocusedView.IsEditing)
				{
					gc.FocusedView.CloseEditor();
				}
			}
			else if (lc != null)
			{
				lc.CloseEditor();
			}
			if (Program.ServerConfig.IsDirty) 
				Program.ServerConfig.Save();
			if (Ftp4EloConfigDashboard.ConfigStore.IsDirty)
				Ftp4EloConfigDashboard.ConfigStore.Save();
		}

		/// <summary>
		/// Base handling runs first, then the prompt appears only when either store is dirty. Yes
		/// saves through the Save handler, Cancel keeps the form open, and No falls through and
		/// closes without saving.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			if (Program.ServerConfig.IsDirty || Ftp4EloConfigDashboard.ConfigStore.IsDirty)
			{
				switch (XtraMessageBox.Show("Do you want to save changes?", "QUESTION", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
				{
					case DialogResult.Yes:
						btnSave_ItemClick(btnSave,new ItemClickEventArgs(btnSave,null));
						break;
					case DialogResult.Cancel:
						e.Cancel = true;
						break;
				}
			}
			
		}

		/// <summary>
		/// The timer starts enabled with a 50 ms interval from the designer; switching it off on
		/// the first tick makes it fire only once.
		/// </summary>
		private void tmrInitSockets_Tick(object sender, EventArgs e)
		{
			tmrInitSockets.Enabled = false;
		}

		private void btnAbout_ItemClick(object sender, ItemClickEventArgs e)
		{
			using(FormAbout about = new FormAbout())
			{
				about.ShowDialog();
			}

		}

		/// <summary>
		/// Opens the vendor URL from branding; an empty or missing URL produces a message box
		/// instead of an attempt to open nothing.
		/// </summary>
		private void btnInternet_ItemClick(object sender, ItemClickEventArgs e)
		{
			string url = m_ftp4EloDashboard.Branding.VendorURL;
			if (!string.IsNullOrEmpty(url))
				ShellTools.Open(url);
			else
				XtraMessageBox.Show("No vendor URL has been provided in branding.");
		}

		/// <summary>
		/// Delete, Edit and New all forward to the dashboard through IContextControl, which applies
		/// the action to its current context.
		/// </summary>
		private void btnDelete_ItemClick(object sender, ItemClickEventArgs e)
		{
			IContextControl ctx = m_ftp4EloDashboard;
			ctx.Execute(ContextAction.Delete);
		}

		private void btnEdit_ItemClick(object sender, ItemClickEventArgs e)
		{
			IContextControl ctx = m_ftp4EloDashboard;
			ctx.Execute(ContextAction.Edit);
		}

		private void btnNew_ItemClick(object sender, ItemClickEventArgs e)
		{
			IContextControl ctx = m_ftp4EloDashboard;
			ctx.Execute(ContextAction.New);
		}
		#endregion


		#region keydown
		private void FormMain_KeyUp(object sender, KeyEventArgs e)
		{
		}

		#endregion

		#region example code
		private void tvExplorer_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Control && e.KeyCode == Keys.E)
			{
				throw new Exception("Test Exception");
			}
		}

		#endregion

		/// <summary>
		/// Suggests a timestamped name such as ExportConfig_yyyyMMddHHmmss.zip and exports
		/// non-silently, so success is confirmed with a message box.
		/// </summary>
		private void miExportConfigAsZip_ItemClick(object sender, ItemClickEventArgs e)
		{
			using (SaveFileDialog sfd = new SaveFileDialog())
			{
				sfd.DefaultExt = "*.zip";
				sfd.FileName = "ExportConfig_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";
				sfd.Filter = "ZIP file (*.zip)|*.zip";
				if (sfd.ShowDialog() == DialogResult.OK)
				{
					exportConfigDirAsZip(sfd.FileName,false);
				}
			}
		}

		/// <summary>
		/// The exported directory is the folder that contains the server configuration file, not
		/// only the file itself.
		/// </summary>
		private void exportConfigDirAsZip(string fileName, bool silent)
		{
			string configDir = Path.GetDirectoryName(Program.ServerConfig.FileName);
			exportDirAsZip(configDir, fileName, silent);
		}

		/// <summary>
		/// Zips configDir into fileName. silent suppresses only the success message; build errors
		/// are always shown and not rethrown, so callers continue either way.
		/// </summary>
		private void exportDirAsZip(string configDir, string fileName, bool silent)
		{
			try
			{
				ZipConfigStore.Build(configDir, fileName, null);
				if (!silent)
				{
					XtraMessageBox.Show("ZIP file has been created!", "INFO", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			catch (System.Exception e)
			{
				XtraMessageBox.Show("Error while exporting to ZIP:\r\n\r\n" + e.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Collects optional support data into a timestamped temp folder and starts the external
		/// support tool with those files as arguments. It stops early with an error box when the
		/// tool executable is missing.
		/// </summary>
		private void btnSupport_ItemClick(object sender, ItemClickEventArgs e)
		{
			if(!File.Exists(Ftp4EloConfigDashboard.SupportToolPath))
			{
				XtraMessageBox.Show("Support tool not found. Search path:\r\n" + Ftp4EloConfigDashboard.SupportToolPath, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			string loggerConfigFile = Ftp4EloGlobals.LoggerConfigFile;
			string expectedLogFilePath = null;
			List<string> logFilesFound = new List<string>();
			// At most this many log files are offered; the count shown in the option caption
			// reflects the cap.
			int logFilesMax = 5;
			if (File.Exists(loggerConfigFile))
			{
				expectedLogFilePath = Log4jUtils.GetLogFilePath(loggerConfigFile);
				if (expectedLogFilePath != null)
				{
					// A path without ':' is treated as relative and resolved against the folder
					// three levels above the configuration file. For example, D:\a\b\c\cfg.xml
					// resolves against D:\a.
					if (!expectedLogFilePath.Contains(":"))
					{
						// Relative path from dedicated server
						expectedLogFilePath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Program.ServerConfig.FileName))), expectedLogFilePath);
					}
					expectedLogFilePath = Path.GetFullPath(expectedLogFilePath);
					string logDir = Path.GetDirectoryName(expectedLogFilePath);
					// The mask also catches rotated files. For example, server.log gives
					// "server*.*", which matches server.log and server.log.1.
					string logFileMask = Path.GetFileNameWithoutExtension(expectedLogFilePath) + "*.*";
					if (Directory.Exists(logDir))
					{
						FileInfo[] allFilesFound = (new DirectoryInfo(logDir)).GetFiles(logFileMask);
						// Sorting newest first means the cap below keeps the most recently written
						// files.
						Array.Sort(allFilesFound, (x, y) => y.LastWriteTime.CompareTo(x.LastWriteTime));
						foreach (FileInfo file in allFilesFound)
						{
							logFilesFound.Add(file.FullName);
							if (logFilesFound.Count >= logFilesMax)
								break;
						}
					}
				}
			}

			using (var dlg = new CheckButtonDialog())
			{
				List<string> selectedTempFiles = new List<string>();
				List<string> options = new List<string>();
				options.Add("Send current config");
				// The caption shows how many log files were found, e.g. "(3 files)"; it can read
				// 0, and choosing the option then adds nothing.
				options.Add(string.Format("Send recent log files ({0} files)", logFilesFound.Count));
				dlg.Text = "Support tool options";
				dlg.PromptText = "Export options";
				dlg.SetOptions(options.ToArray());
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					// The timestamp in the folder name keeps separate runs from sharing a folder;
					// the created files stay there for the support tool to pick up.
					string tempDir = Path.Combine(Path.GetTempPath(), "Ftp4EloSupport_" + DateTime.Now.ToString("yyyyMMddHHmmss"));
					if (!Directory.Exists(tempDir))
						Directory.CreateDirectory(tempDir);

					object[] checkedOptions = dlg.SelectedValues;
					foreach (object checkedOption in checkedOptions)
					{
						// SelectedValues hold option indexes: 0 is the configuration ZIP and 1 the
						// log-file ZIP, matching the order in which the options were added.
						int idx = (int)checkedOption;
						string filePath = null;
						switch (idx)
						{
							case 0:
								filePath = Path.Combine(tempDir, "Config.zip");
								// Silent export, so only errors interrupt the support flow.
								exportConfigDirAsZip(filePath, true);
								break;
							case 1: //log files
								// With no log files found, filePath stays null and no /file
								// argument is produced for this option.
								if (logFilesFound.Count > 0)
								{
									filePath = Path.Combine(tempDir, "LogFiles.zip");
									ZipUtils zipx = new ZipUtils();
									zipx.FileShareMode = FileShare.ReadWrite; //required because logfiles usually are opened yet
									zipx.ProcessFiles(logFilesFound.ToArray(), filePath, null);
								}
								break;
						}
						if (!string.IsNullOrEmpty(filePath))
						{
							// Each created archive becomes a quoted /file argument for the support
							// tool.
							selectedTempFiles.Add("/file \"" + filePath + "\"");
						}
					}

					using (Process p = new Process())
					{
						p.StartInfo.UseShellExecute = true;
						p.StartInfo.FileName = Ftp4EloConfigDashboard.SupportToolPath;
						p.StartInfo.Arguments = "/productname ftp4elo ";
						if (!string.IsNullOrEmpty(ConfigDashboard.LicenseeName))
						{
							// Double quotes in the licensee name are escaped as \" so the name
							// stays a single quoted argument, e.g. A"B becomes "A\"B".
							p.StartInfo.Arguments += string.Format("/customername \"{0}\" ", ConfigDashboard.LicenseeName.Replace("\"", "\\\""));
						}
						p.StartInfo.Arguments += string.Join(" ", selectedTempFiles.ToArray());
						// The tool is started through the shell and not waited for; disposing the
						// Process object only releases its handle.
						p.Start();
					}
				}
			}


		}

		/// <summary>
		/// Queries the update server for each configured channel, lists only versions newer than
		/// the running one, downloads the chosen package and either launches its bundled installer
		/// or reports where the file was saved. Any exception from the query or parsing ends in one
		/// warning box.
		/// </summary>
		private void btnUpdate_ItemClick(object sender, ItemClickEventArgs e)
		{
			string softwareSite = "https://updates.example/downloads/";
			ZipUtils zu = new ZipUtils();
			try
			{
				Version curVersion = null;
				try
				{
					// If the package version cannot be read, the entry assembly's own version is
					// used for the comparison instead.
					curVersion = VersionHelper.GetPackageVersion();
				}
				catch (Exception)
				{
					curVersion = this.GetType().Assembly.GetName().Version;
				}
				string homeDir = Ftp4EloConfigDashboard.HomePath;
				string versionFile = Path.Combine(homeDir, "version.txt");
				// A listing line is accepted only if it contains a four-part version followed by
				// "_" and eight digits, which are parsed as yyyyMMdd; non-matching lines are
				// skipped.
				Regex versionNameMatcher = new Regex(@"(?<Version>[0-9]+\.[0-9]+\.[0-9]+\.[0-9]+)_(?<DateTime>[0-9]{8})", RegexOptions.None);
				DataTable dt = new DataTable();
				dt.Columns.Add("Version", typeof(Version));
				dt.Columns.Add("DateTime", typeof(DateTime));
				dt.Columns.Add("FileName", typeof(string));
				dt.Columns.Add("Caption", typeof(string));
				dt.Columns.Add("URL", typeof(string));

				using (WebClient webClient = new WebClient())
				{
					string uri = softwareSite + @"dirlist.php?product=ddi4elo";
					List<string> subDirs = new List<string>();
					// UpdateChannel is a comma-separated list, e.g. "beta,stable", which gives two
					// queries. Without it, one query is sent with an empty subdir and no subdir
					// parameter.
					if (!string.IsNullOrEmpty(Program.UpdateChannel))
					{
						subDirs.AddRange(Program.UpdateChannel.Split(new char[] { ',' }));
					}
					else
					{
						subDirs.Add(string.Empty);
					}
					foreach(string subDir in subDirs)
					{
						string updateUri = uri;
						if (!string.IsNullOrEmpty(subDir))
						{
							updateUri += "&subdir=" + subDir;
						}
						string result = webClient.DownloadString(updateUri);
						// Lines are split on '\n' and trimmed, so a CR from CRLF line endings does
						// not reach the regex.
						string[] versions = result.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
						for (int i = 0; i < versions.Length; i++)
						{
							versions[i] = versions[i].Trim();
							if (!string.IsNullOrEmpty(versions[i]))
							{
								Match versionMatch = versionNameMatcher.Match(versions[i]);
								if (versionMatch.Success)
								{
									Version fileVersion = new Version(versionMatch.Groups["Version"].Value);
									DateTime fileDateTime = DateTime.ParseExact(versionMatch.Groups["DateTime"].Value, "yyyyMMdd", null);
									string fileDescr = fileVersion.ToString() + " [" + fileDateTime.ToShortDateString() + ", " + subDir + "]";
									string fileUrl = softwareSite + @"ddi4elo/" + subDir + "/" + versions[i];
									if (fileVersion.CompareTo(curVersion) > 0)
									{
										dt.Rows.Add(new object[] { fileVersion, fileDateTime, versions[i], fileDescr, fileUrl });
									}
								}
							}
						}
					}
				}
				if (dt.Rows.Count > 0)
				{
					// Rows are ordered newest date first. SelectedOptionIndex indexes into this
					// same array, so the dialog must show the rows in this order.
					DataRow[] availableVersions = dt.Select(null, "DateTime DESC");
					using (var customDlg = new RadioButtonDialog())
					{
						customDlg.Text = "Download new version";
						customDlg.PromptText = customDlg.Text;
						customDlg.ValueMember = "FileName";
						customDlg.DisplayMember = "Caption";
						customDlg.DataSource = availableVersions;
						if (customDlg.ShowDialog() == DialogResult.OK)
						{
							var dr = availableVersions[customDlg.SelectedOptionIndex];
							var srcFileName = (string)dr["URL"];
							// perform download
							using (StatusDialog dlg = StatusDialog.CreateFileDownloadDialog(new string[] { srcFileName }))
							{
								dlg.ShowDialog();
								string parameters = string.Empty;
								parameters += "--postopenexe \"" + Assembly.GetEntryAssembly().Location + "\" ";
								parameters += "--servicename \"" + Ftp4EloConfigDashboard.ServiceName + "\" ";
								// The trailing backslash is trimmed because a quoted path ending
								// in \" would make the closing quote an escaped quote in Windows
								// command-line parsing.
								parameters += "--targetdir \"" + homeDir.TrimEnd('\\') + "\" ";
								parameters += "--wait"; //wait for system process

								// The dialog was given a single source URL, so its only action is
								// at index 0.
								FileDownloadAction downloadInfo = dlg.Actions[0];
								if (downloadInfo.Success)
								{
									//simple heuristic for check
									if (zu.IsAutoUpdatable(downloadInfo.DestinationFile.FullName) &&
										XtraMessageBox.Show("Do you want to install update now? (No=manual installation)", "QUESTION", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
									{
										// The package is unzipped to a temp folder, and
										// UpdateInstaller.exe is started from there with the
										// parameters built above; the working directory is set to
										// that folder.
										string tempDir = zu.UnzipFile(downloadInfo.DestinationFile.FullName);
										string cmdLineFile = Path.Combine(tempDir, "UpdateInstaller.CommandLine.txt");
										string exeFile = Path.Combine(tempDir, "UpdateInstaller.exe");
										ProcessStartInfo psi = new ProcessStartInfo(exeFile, parameters);
										psi.WorkingDirectory = tempDir;
										Process.Start(psi);
									}
									else
									{
										XtraMessageBox.Show("File downloaded to: " + downloadInfo.DestinationFile.ToString(), "SUCCESS", MessageBoxButtons.OK, MessageBoxIcon.Information);
									} 
								}
								else
								{
									// A failed download is reported with the exception recorded by
									// the download action.
									XtraMessageBox.Show("Error downloading: " + downloadInfo.LastException.Message, "PROBLEM", MessageBoxButtons.OK, MessageBoxIcon.Warning);
								}
							}
						}
					}
				}
				else
				{
					// Reached when no listed version on any channel is newer than the current one,
					// including when the server returns no matching lines at all.
					XtraMessageBox.Show("Your version is up to date!\r\nCurrent version --> " + curVersion.ToString(), "SUCCESS", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}

			}
			catch(Exception ex)
			{
				XtraMessageBox.Show("Error while checking update server.\nMake sure Internet is available.\nError: " + ex.Message, "PROBLEM", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Position is saved on every resize and move, and restored in OnVisibleChanged when the
		/// form becomes visible.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			DialogTools.SaveFormPosition(this);
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			// Ctrl+V is checked after the base key handling has run.
			if (e.Control && e.KeyCode == Keys.V)
			{
				var dataObj = Clipboard.GetDataObject();
				DataObjectEx dataEx = new DataObjectEx(dataObj);
				if (dataEx != null)
					return;
				{

					try
					{
						string[] fileNames = dataEx.GetData("FileGroupDescriptorW") as string[];

						if (fileNames != null)
						{
							MemoryStream[] objectStreams = (MemoryStream[])dataEx.GetData("FileContents");
							StringBuilder log = new StringBuilder();
							for (int i = 0; i < objectStreams.Length; i++)
							{

								try
								{

									MemoryStream stream = objectStreams[i];
									string ext = Path.GetExtension(fileNames[i]).ToLower();
									string destDir = "";
									if (string.Compare(ext, ".jar", true) == 0)
									{
										destDir = Ftp4EloGlobals.LibPath;
									}
									else if (string.Compare(ext, ".bat", true) == 0 || string.Compare(ext, ".ps1", true) == 0 || string.Compare(ext, ".cmd", true) == 0 || string.Compare(ext, ".exe", true) == 0)
									{
										destDir = Ftp4EloGlobals.BinPath;
									}
									if (!string.IsNullOrEmpty(destDir))
									{
										string destPath = Path.Combine(destDir, Path.GetFileName(fileNames[i]));
										bool existed = File.Exists(destPath);
										using (FileStream fs = new FileStream(destPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
										{
											stream.WriteTo(fs);
										}
										string status = "CREATED";
										if (existed)
										{
											status = "UPDATED";
										}
										log.AppendLine(fileNames[i] + " --> " + status);
									}
									stream.Dispose();
								}
								catch (Exception ex)
								{
									log.AppendLine(fileNames[i] + " --> ERROR (" + ex.Message + ")");
								}
							}

							XtraMessageBox.Show(log.ToString());
						}
						else
						{
							XtraMessageBox.Show("no file names");
						}
					}
					catch (Exception ex)
					{
						XtraMessageBox.Show(ex.Message);
					}
				}
			}
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
		}

		/// <summary>
		/// Initialises the dashboard, applies the saved workspace, and then fills dock panels whose
		/// persisted Text names a control class or holds a JSON config reference.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Ftp4EloConfigDashboard.Init();
			workspaceManager1.PropertySerializing += WorkspaceManager1_PropertySerializing;
			// If loading fails, for example because no layout file exists yet, the designer layout
			// stays as it is.
			if (this.workspaceManager1.LoadWorkspace(this.workspaceName1, this.file, true))
				this.workspaceManager1.ApplyWorkspace(this.workspaceName1);
			List<string> containerTexts = new List<string>();
			foreach (DevExpress.XtraBars.Docking.DockPanel pnl in dockManager1.Panels)
			{
				// Panel text that starts with the namespace prefix is a class name written by
				// OnFormClosed. containerTexts makes sure each class name is filled only once; a
				// second panel with the same text stays empty.
				if (pnl.Text.StartsWith("Belveza.") && !containerTexts.Contains(pnl.Text))
				{
					string cname = pnl.Text;
					var container = pnl.Controls[0] as DevExpress.XtraBars.Docking.ControlContainer;
					if (container != null)
					{
						// If the dashboard cannot build a control for the class name, the panel
						// keeps the class name as its caption.
						Control control = Ftp4EloConfigDashboard.GetInstance().GetControlFromClassName(pnl.Text);
						if(control != null)
						{
							container.Controls.Add(control);
							control.Dock = DockStyle.Fill;
							// The panel shows the control's caption, and Tag holds the control so
							// OnFormClosed can turn it back into a class name or JSON.
							pnl.Text = control.Text;
							pnl.Tag = control;

						}

					}
					containerTexts.Add(cname);
				}
                else if (pnl.Text.StartsWith("{") && pnl.Text.EndsWith("}"))
				{
					JsonConfigStore configStore = Belveza.Ftp4Elo.Configuration.JsonConfigStore.GetSingleton();
					Ftp4EloConfigDashboard.JsonConfigReference conCfg = Ftp4EloConfigDashboard.JsonConfigReference.FromJson(pnl.Text);
					Control control = Ftp4EloConfigDashboard.GetInstance().GetJsonControl(conCfg, null);
					var container = pnl.Controls[0] as DevExpress.XtraBars.Docking.ControlContainer;
					if (container != null)
					{
						if (control != null)
						{
							container.Controls.Add(control);
							control.Dock = DockStyle.Fill;
							pnl.Text = control.Text;
							pnl.Tag = control;

						}

					}
					
				}
			}
		}

		/// <summary>
		/// Skips every property owned by a ServiceControllerControl when the workspace is
		/// serialized, so that control's state is not written into the layout file.
		/// </summary>
		private void WorkspaceManager1_PropertySerializing(object sender, DevExpress.Utils.PropertyCancelEventArgs ea)
		{
			if (ea.Owner != null)
			{
				if (ea.Owner.GetType().Equals(typeof(ServiceControllerControl)))
				{
					ea.Cancel = true;
				}

			}
		}

		/// <summary>
		/// Before saving the layout, each panel hosting a control has its Text and Tag replaced by
		/// the control's full type name, or by compact JSON when the control's Tag is a
		/// JsonConfigReference. The JSON starts with "{" and ends with "}", which is what OnLoad
		/// tests for.
		/// </summary>
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			foreach (DevExpress.XtraBars.Docking.DockPanel pnl in dockManager1.Panels)
			{
				if (pnl.Tag is Control)
				{
					Control con = (Control)pnl.Tag;
					string className = con.GetType().FullName;
					Ftp4EloConfigDashboard.JsonConfigReference conRef = con.Tag as Ftp4EloConfigDashboard.JsonConfigReference;
					if (conRef != null)
						className = conRef.ToJson(Newtonsoft.Json.Formatting.None);
					pnl.Text = className;
					pnl.Tag = className;
				}
			}
			// The workspace must be captured after the panel texts are rewritten, otherwise the
			// saved layout would hold display captions that OnLoad cannot resolve.
			workspaceManager1.CaptureWorkspace(this.workspaceName1,true);
			workspaceManager1.SaveWorkspace(this.workspaceName1, this.file, true);
		}

		protected override void OnLocationChanged(EventArgs e)
		{
			base.OnLocationChanged(e);
			DialogTools.SaveFormPosition(this);
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (this.Visible)
			{
				DialogTools.RestoreFormPosition(this);
			}

		}

		/// <summary>
		/// Renders the documentation report for the single current server configuration into a PDF
		/// in the user's documents folder, named with dd-MM-yyyy HHmm, and opens it.
		/// </summary>
		private void miDocumentation_ItemClick(object sender, ItemClickEventArgs e)
		{
			ServerDocumentationReport report = new ServerDocumentationReport();
			List<ServerConfig> data = new List<ServerConfig>();
			string fileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.None), "DDIDoc_" + DateTime.Now.ToString("dd-MM-yyyy HHmm") + ".pdf");
			data.Add(Program.ServerConfig);
			report.DataSource = data;
			report.ExportToPdf(fileName);
			ShellTools.Open(fileName);
		}

		/// <summary>
		/// Writes every compiled environment parameter as "key&lt;TAB&gt;value", sorted by key, to
		/// DDIEnv.txt in the documents folder, overwriting any earlier export.
		/// </summary>
		private void miExportEnvAsText_ItemClick(object sender, ItemClickEventArgs e)
		{
			SysEnvironment env = SysEnvironment.GetInstance();
			ExpressionDictionary exprDict = env.CompileParameters();
			IEnumerable<string> allKeys = exprDict.OrderBy(i => i.Key).Select(i => i.Key);
			string fileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.None), "DDIEnv.txt");
			List<string> allLines = new List<string>();
			foreach (string key in allKeys)
			{
				// A null value becomes an empty string after the tab, because concatenating null
				// yields nothing.
				allLines.Add(key + "\t" + exprDict[key]?.ToString());
			}
			System.IO.File.WriteAllLines(fileName, allLines.ToArray());
			ShellTools.Open(fileName);
		}

		/// <summary>
		/// Saves each selected import job as &lt;Id&gt;.xml in a subfolder named after its alias,
		/// all under a timestamped export folder, then opens that folder.
		/// </summary>
		private void miExportImportJobs_ItemClick(object sender, ItemClickEventArgs e)
		{
			ImportDirListControl ctl = m_ftp4EloDashboard.ControlImportDirs;
			// Requires the import-job list control to exist and be visible, since the selection is
			// read from it.
			if (ctl != null && ctl.Visible)
			{
				DateTime dt = DateTime.Now;
				string exportDir = System.IO.Path.Combine(Belveza.Ftp4Elo.Configuration.Ftp4EloGlobals.ExportPath, "ImportJobs_Export_" + dt.ToString("yyyyMMddHHmmss"));
				if (!System.IO.Directory.Exists(exportDir))
					System.IO.Directory.CreateDirectory(exportDir);
				List<ImportDir> selectedObjects = ctl.GetSelectedObjects().Cast<ImportDir>().ToList();
				foreach (ImportDir importDefinition in selectedObjects)
				{
					string alias = importDefinition.Alias;
					string aliasValidFileName = "";
					char[] invalidChars = System.IO.Path.GetInvalidFileNameChars();
					// Every character that is invalid in file names becomes "_". For example,
					// "In/Out" becomes "In_Out".
					for (int i = 0; i < alias.Length; i++)
					{
						if (invalidChars.Contains(alias[i]))
						{
							aliasValidFileName = aliasValidFileName + "_";
						}
						else
						{
							aliasValidFileName = aliasValidFileName + alias[i];
						}
					}
					string outDir = System.IO.Path.Combine(exportDir, aliasValidFileName);
					if (!System.IO.Directory.Exists(outDir))
						System.IO.Directory.CreateDirectory(outDir);
					// Jobs with the same alias share one folder and are kept apart by their
					// Id-based file names.
					outDir = System.IO.Path.Combine(outDir, importDefinition.Id + ".xml");
					importDefinition.Save(outDir);
				}
				ShellTools.Open(exportDir);
			}
			else
			{
				XtraMessageBox.Show("Import job control not focused", "PROBLEM", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Lets the user pick an Eclipse workspace, relocates its library references to the
		/// configured lib folder, and reports removed libraries and libraries that are still
		/// referenced but have missing files.
		/// </summary>
		private void btnAdjustEclipseLibraries_ItemClick(object sender, ItemClickEventArgs e)
		{
			string sourcePath = Belveza.Ftp4Elo.Configuration.Ftp4EloGlobals.SourcePath;
			using (FolderBrowserDialog dlg = new FolderBrowserDialog())
			{
				if (Directory.Exists(sourcePath))
					dlg.SelectedPath = sourcePath;
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					if (EclipseLibraryAdjuster.IsEclipseWorkspace(dlg.SelectedPath))
					{
						string libDir = Belveza.Ftp4Elo.Configuration.UI.Ftp4EloConfigDashboard.LibPath;
						try
						{
							EclipseLibraryAdjuster adjuster = new EclipseLibraryAdjuster();
							adjuster.AdjustLibraries(dlg.SelectedPath, libDir, true);
							string[] removedLibs = adjuster.AllLibraries.Where(i => i.Value.Removed).Select(i => i.Value.LibName).ToArray();
							string[] missingLibs = adjuster.AllLibraries.Where(i => i.Value.HasMissingFiles && i.Value.HasReferences).Select(i => i.Value.LibName).ToArray();
							string messageType = "INFO";
							MessageBoxIcon icon = MessageBoxIcon.Information;
							StringBuilder sb = new StringBuilder();
							sb.AppendLine("Eclipse Library relocation complete.");
							sb.AppendLine();
							if (removedLibs.Length > 0)
								sb.AppendLine("Libraries removed: [" + string.Join(", ", removedLibs) + "]");
							// Any still-referenced library with missing files turns the result
							// into a warning.
							if (missingLibs.Length > 0)
							{
								sb.AppendLine("Incomplete libs: [" + string.Join(", ", missingLibs) + "]");
								messageType = "PROBLEM";
								icon = MessageBoxIcon.Warning;
							}
							XtraMessageBox.Show(sb.ToString(), messageType, MessageBoxButtons.OK, icon);
						}
						catch (Exception ex)
						{
							XtraMessageBox.Show("Error adjusting libraries: " + ex.Message, "PROBLEM", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}
					}
					else
					{
						XtraMessageBox.Show("Selected folder is no eclipse workspace", "PROBLEM", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
				}
			}
		}

		/// <summary>
		/// Starts the Eclipse executable found by the adjuster directly, without the shell; when
		/// none is found, a hint about the expected install location is shown.
		/// </summary>
		private void btnOpenEclipse_ItemClick(object sender, ItemClickEventArgs e)
		{
			string eclipseIDE = EclipseLibraryAdjuster.GetEclipseIDEPath();
			if (!string.IsNullOrEmpty(eclipseIDE))
			{
				ProcessStartInfo psi = new ProcessStartInfo();
				psi.FileName = eclipseIDE;
				psi.UseShellExecute = false;
				Process.Start(psi);
			}
			else
			{
				XtraMessageBox.Show("Eclipse IDE not found (install on any hard drive under <Drive>:\\eclipse", "PROBLEM", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Reads every *.xml file below the chosen folder as an import job and lets the user choose
		/// which ones to merge into the server configuration. Jobs are matched by alias.
		/// </summary>
		private void miImportImportJob_ItemClick(object sender, ItemClickEventArgs e)
		{
			using (FolderBrowserDialog dlg = new FolderBrowserDialog())
			{
				dlg.SelectedPath = Ftp4EloGlobals.ExportPath;
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					List<ImportDir> importDefinitions = new List<ImportDir>();
					string[] files = System.IO.Directory.GetFiles(dlg.SelectedPath, "*.xml", SearchOption.AllDirectories);
					foreach (string sourceFile in files)
					{
						try
						{
							// Files that fail to parse are skipped silently, so unrelated XML
							// files in the tree do not abort the import.
							importDefinitions.Add(ImportDir.FromFile(sourceFile));
						}
						catch (Exception)
						{
						}
					}
					if (importDefinitions.Count > 0)
					{
						// All found definitions start checked; any whose alias already exists is
						// relabelled with an overwrite note in the dialog.
						ObjectDataTable dtImportDefinitions = new ObjectDataTable(importDefinitions);
						dtImportDefinitions.CheckAll();
						ServerConfig serverConfig = ServerConfig.GetInstance();
						foreach (ImportDir importDefinition in importDefinitions)
						{
							ImportDir oldDefinition = serverConfig.ImportDirectories.GetByAliasName(importDefinition.Alias);
							if (oldDefinition != null)
							{
								dtImportDefinitions.PutCaptionCheck(importDefinition, $"{importDefinition.ToString()} (will be overwritten)", false);
							}
						}
						using (var dlg2 = OptionDialog.CreateCheckButtonDialog("Import job definitions", "Import job definitions", dtImportDefinitions))
						{
							if (dlg2.ShowDialog() == DialogResult.OK)
							{
								IEnumerable<ImportDir> selectedDefinitions = dtImportDefinitions.GetCheckedObjects().Cast<ImportDir>();
								foreach (ImportDir importDefinition in selectedDefinitions)
								{
									// Merging replaces by alias: an existing job with the same
									// alias is removed before the new one is added, so an alias
									// never appears twice.
									ImportDir oldDefinition = serverConfig.ImportDirectories.GetByAliasName(importDefinition.Alias);
									if (oldDefinition != null)
										serverConfig.ImportDirectories.Remove(oldDefinition);
									serverConfig.ImportDirectories.Add(importDefinition);
									serverConfig.SetDirty();
								}
								// Refreshes the import-job list if it has been created, so the
								// merged jobs appear without a restart.
								m_ftp4EloDashboard.ControlImportDirs?.ReloadObjects();
							}
						}
					}
					else
					{
						XtraMessageBox.Show("No import job definitions found on path selected", "PROBLEM", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
				}
			}
		}

		/// <summary>
		/// Shows a message box with the text of any newly registered panel whose text has the
		/// class-name form that OnLoad resolves.
		/// </summary>
		private void dockManager1_RegisterDockPanel(object sender, DevExpress.XtraBars.Docking.DockPanelEventArgs e)
		{
			if(e.Panel != null)
			{
				if(e.Panel.Text.StartsWith("Belveza."))
				{
					XtraMessageBox.Show(e.Panel.Text);
				}
			}
		}

		private void btnEncodePassword_ItemClick(object sender, ItemClickEventArgs e)
		{
			string pw = string.Empty;
			// The entered password is encrypted only when the prompt is confirmed; the result is
			// placed on the clipboard and shown.
			if (DialogTools.PromptInput("Enter the clear text password", "Enter password", false, ref pw))
			{
				string enc = Belveza.Security.Utils.EncryptPassword(pw);
				Clipboard.SetText(enc);
				XtraMessageBox.Show("Encrypted password has been copied to clipboard.\r\n" + enc, "INFO", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Converts each configured data source's JDBC URL into a data source for the query
		/// designer. Database, user and password from the configuration override the URL values
		/// only when they are non-empty.
		/// </summary>
		private void btnQueryDesigner_ItemClick(object sender, ItemClickEventArgs e)
		{
			// The manager is used here only to supply the folder in which the query designer keeps
			// its expressions.
			DataQueryManager stmtmgr = new DataQueryManager(null);
			DataSourceList dataSourceList = new DataSourceList();
			foreach (var dataSource in ServerConfig.GetInstance().DataSources)
			{
				CYMEVEL.Data.Common.JdbcConnectionString jConnectionString = new CYMEVEL.Data.Common.JdbcConnectionString(dataSource.JdbcUrl);
				CYMEVEL.Data.Common.DataSource ds = jConnectionString.ToDataSource();
				if (!string.IsNullOrEmpty(dataSource.Database))
					ds.DatabaseName = dataSource.Database;
				if (!string.IsNullOrEmpty(dataSource.UserName))
					ds.UserName = dataSource.UserName;
				if (!string.IsNullOrEmpty(dataSource.Password))
					ds.Password = dataSource.Password;
				dataSourceList.Add(ds);
			}
			

			
			using (FormExpressionEditor dlg = new FormExpressionEditor(Belveza.Parsers.Expressions.UI.FormExpressionEditor.ExpressionEditorViewMode.DataQuery,true))
			{
				dlg.DataSourceList = dataSourceList;
				dlg.ExpressionDir = stmtmgr.QueriesPath;
				dlg.PropertyBagsDir = Ftp4EloGlobals.PropertyBagsPath;
				dlg.ShowDialog();
			}
		}

		/// <summary>
		/// Offers the file links from the "jvm" link category, downloads the chosen archive into
		/// the repository path, and extracts it into the Java folder when the archive has exactly
		/// one top-level directory.
		/// </summary>
		private void btnDownloadJDK_ItemClick(object sender, ItemClickEventArgs e)
		{
			LinkFile links = LinkFile.FromResource("DeveloperLinks.xml");
			var jvmLinks = links.GetCategoryById("jvm");
			if (jvmLinks != null)
			{
				using (var customDlg = new RadioButtonDialog())
				{
					// Links without a file target are filtered out, so every row offers a
					// downloadable file under its "File" column.
					DataTable dtJvmLinks = jvmLinks.Urls.Where(i => i.HasFile).ToList().ConvertToDataTable();
					customDlg.Text = "Download JDK package";
					customDlg.PromptText = customDlg.Text;
					customDlg.ValueMember = "File";
					customDlg.DisplayMember = "Name";
					customDlg.DataSource = dtJvmLinks;
					// The dialog gets 80% of the main form's size, e.g. 941 pixels wide gives 752.
					customDlg.Width = (int)(this.Width * 0.8);
					customDlg.Height = (int)(this.Height * 0.8);
					if (customDlg.ShowDialog() == DialogResult.OK)
					{
						DataRow selectedRow = customDlg.SelectedOptionRow as DataRow;
						if (selectedRow != null)
						{
							string fileUrl = selectedRow["File"] as string;
							// The file name is the text after the last '/'. For example,
							// ".../pkgs/jdk-x.zip" gives "jdk-x.zip"; with no '/', LastIndexOf
							// returns -1 and the whole string is kept.
							string fileName = fileUrl.Substring(fileUrl.LastIndexOf("/") + 1);
							using (XWebClient wc = new XWebClient())
							{
								// always download because we don't know the revision to compare
								string downloadFile = Path.Combine(Ftp4EloGlobals.RepositoryPath, fileName);
								wc.DownloadFile(fileUrl, downloadFile);
								ZipUtils zu = new ZipUtils();
								List<string> rootDirs = zu.GetZipRootDirs(downloadFile);
								// With a single root directory the extracted JDK lands at JavaPath
								// plus that root, which is the path reported; otherwise the ZIP is
								// left for manual extraction.
								if (rootDirs.Count == 1)
								{
									string jdkDir = Path.Combine(Ftp4EloGlobals.JavaPath, rootDirs[0]);
									zu.UnzipFile(downloadFile, Ftp4EloGlobals.JavaPath);
									DialogTools.ShowInfoBox("Downloaded JDK file/extracted to: " + jdkDir);
								}
								else
								{
									DialogTools.ShowInfoBox("Downloaded JDK ZIP file to " + downloadFile + "\r\nMultiple root directories found.\r\nPlease extract manually.");
								}
							}
						}
					}
				}
			}
			else
			{
				DialogTools.ShowAlertBox("JVM category not found in link file");
			}
		}

		/// <summary>
		/// Starts the PowerShell ISE with PSModulePath extended by the application's PowerShell
		/// folder, and with the home path passed in the DDI.HomeDir variable.
		/// </summary>
		private void btnPowerShell_ItemClick(object sender, ItemClickEventArgs e)
		{
			string powerShell = "powershell_ise.exe";
			ProcessStartInfo psi = new ProcessStartInfo();
			string modulePath = Environment.GetEnvironmentVariable("PSModulePath");
			// Two levels above the executable, e.g. <root>\bin\app.exe gives <root>, and then
			// <root>\PowerShell.
			string psDir = System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
			psDir = System.IO.Path.Combine(psDir, "PowerShell");
			if (Directory.Exists(psDir))
			{
				// A case-insensitive substring test keeps the folder from being appended twice.
				if (!modulePath.ToLower().Contains(psDir.ToLower()))
				{
					modulePath = modulePath + ";" + psDir;
				}
			}
			psi.FileName = powerShell;
			psi.Environment["PSModulePath"] = modulePath;
			psi.Environment["DDI.HomeDir"] = Ftp4EloConfigDashboard.HomePath;
			// Environment overrides on ProcessStartInfo take effect only when UseShellExecute is
			// false.
			psi.UseShellExecute = false;
			using (Process p = Process.Start(psi)) { }
		}

		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Releases the components container, which owns the timer, image collections, popup
			// menu, dock and workspace managers created with it.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Designer layout. Form and caption texts carry "{0}" placeholders that the constructor
		/// fills, and Save, New, Edit and Delete start disabled until the dirty and flag handlers
		/// enable them.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
			DevExpress.Utils.Animation.PushTransition pushTransition1 = new DevExpress.Utils.Animation.PushTransition();
			this.ribbon = new DevExpress.XtraBars.Ribbon.RibbonControl();
			this.imageCollection2 = new DevExpress.Utils.ImageCollection(this.components);
			this.barStaticItem1 = new DevExpress.XtraBars.BarStaticItem();
			this.lblFileName = new DevExpress.XtraBars.BarStaticItem();
			this.btnSiteLink = new DevExpress.XtraBars.BarEditItem();
			this.repositoryItemPictureEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit();
			this.btnSave = new DevExpress.XtraBars.BarButtonItem();
			this.btnClose = new DevExpress.XtraBars.BarButtonItem();
			this.btnAbout = new DevExpress.XtraBars.BarButtonItem();
			this.btnInternet = new DevExpress.XtraBars.BarButtonItem();
			this.btnNew = new DevExpress.XtraBars.BarButtonItem();
			this.popupMenu1 = new DevExpress.XtraBars.PopupMenu(this.components);
			this.barButtonItem1 = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonGroup1 = new DevExpress.XtraBars.BarButtonGroup();
			this.barButtonGroup2 = new DevExpress.XtraBars.BarButtonGroup();
			this.btnEdit = new DevExpress.XtraBars.BarButtonItem();
			this.btnDelete = new DevExpress.XtraBars.BarButtonItem();
			this.miExport = new DevExpress.XtraBars.BarSubItem();
			this.miExportConfigAsZip = new DevExpress.XtraBars.BarButtonItem();
			this.miExportEnvAsText = new DevExpress.XtraBars.BarButtonItem();
			this.miExportImportJobs = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonGroup3 = new DevExpress.XtraBars.BarButtonGroup();
			this.btnSupport = new DevExpress.XtraBars.BarButtonItem();
			this.btnUpdate = new DevExpress.XtraBars.BarButtonItem();
			this.miDocumentation = new DevExpress.XtraBars.BarButtonItem();
			this.btnAdjustEclipseLibraries = new DevExpress.XtraBars.BarButtonItem();
			this.btnOpenEclipse = new DevExpress.XtraBars.BarButtonItem();
			this.mnuDevLinks = new DevExpress.XtraBars.BarSubItem();
			this.miImport = new DevExpress.XtraBars.BarSubItem();
			this.miImportImportJob = new DevExpress.XtraBars.BarButtonItem();
			this.btnEncodePassword = new DevExpress.XtraBars.BarButtonItem();
			this.btnQueryDesigner = new DevExpress.XtraBars.BarButtonItem();
			this.btnDownloadJDK = new DevExpress.XtraBars.BarButtonItem();
			this.btnPowerShell = new DevExpress.XtraBars.BarButtonItem();
			this.imageCollection1 = new DevExpress.Utils.ImageCollection(this.components);
			this.rpMain = new DevExpress.XtraBars.Ribbon.RibbonPage();
			this.ribbonPageGroup1 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
			this.ribbonPageGroup4 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
			this.rgSupport = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
			this.ribbonPageGroup3 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
			this.rpGrpExit = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
			this.rpDevelopment = new DevExpress.XtraBars.Ribbon.RibbonPage();
			this.ribbonPageGroup5 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
			this.rpgDevLinks = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
			this.rpgUtils = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
			this.rbgGroup = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
			this.rpgPowerShell = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
			this.ribbonStatusBar = new DevExpress.XtraBars.Ribbon.RibbonStatusBar();
			this.tvExplorer = new System.Windows.Forms.TreeView();
			this.ilTreeView = new System.Windows.Forms.ImageList(this.components);
			this.iExit = new DevExpress.XtraBars.BarButtonItem();
			this.barEditItem1 = new DevExpress.XtraBars.BarEditItem();
			this.tmrInitSockets = new System.Windows.Forms.Timer(this.components);
			this.dockManager1 = new DevExpress.XtraBars.Docking.DockManager(this.components);
			this.dockPanel1 = new DevExpress.XtraBars.Docking.DockPanel();
			this.dockPanel1_Container = new DevExpress.XtraBars.Docking.ControlContainer();
			this.standaloneBarDockControl1 = new DevExpress.XtraBars.StandaloneBarDockControl();
			this.workspaceManager1 = new DevExpress.Utils.WorkspaceManager(this.components);
			((System.ComponentModel.ISupportInitialize)(this.ribbon)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.imageCollection2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemPictureEdit1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.popupMenu1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dockManager1)).BeginInit();
			this.dockPanel1.SuspendLayout();
			this.dockPanel1_Container.SuspendLayout();
			this.SuspendLayout();
			// 
			// ribbon
			// 
			this.ribbon.ApplicationButtonImageOptions.Image = global::FTP4ELOConfig.Properties.Resources.ftp4elo21;
			this.ribbon.ApplicationButtonText = null;
			this.ribbon.ExpandCollapseItem.Id = 0;
			this.ribbon.Images = this.imageCollection2;
			this.ribbon.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
			this.ribbon.ExpandCollapseItem,
			this.ribbon.SearchEditItem,
			this.barStaticItem1,
			this.lblFileName,
			this.btnSiteLink,
			this.btnSave,
			this.btnClose,
			this.btnAbout,
			this.btnInternet,
			this.btnNew,
			this.barButtonGroup1,
			this.barButtonGroup2,
			this.barButtonItem1,
			this.btnEdit,
			this.btnDelete,
			this.miExport,
			this.miExportConfigAsZip,
			this.barButtonGroup3,
			this.btnSupport,
			this.btnUpdate,
			this.miDocumentation,
			this.miExportEnvAsText,
			this.miExportImportJobs,
			this.btnAdjustEclipseLibraries,
			this.btnOpenEclipse,
			this.mnuDevLinks,
			this.miImport,
			this.miImportImportJob,
			this.btnEncodePassword,
			this.btnQueryDesigner,
			this.btnDownloadJDK,
			this.btnPowerShell});
			this.ribbon.LargeImages = this.imageCollection1;
			this.ribbon.Location = new System.Drawing.Point(0, 0);
			this.ribbon.MaxItemId = 39;
			this.ribbon.Name = "ribbon";
			this.ribbon.Pages.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPage[] {
			this.rpMain,
			this.rpDevelopment});
			this.ribbon.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
			this.repositoryItemPictureEdit1});
			this.ribbon.Size = new System.Drawing.Size(941, 158);
			this.ribbon.StatusBar = this.ribbonStatusBar;
			this.ribbon.TransparentEditorsMode = DevExpress.Utils.DefaultBoolean.True;
			this.ribbon.ApplicationButtonDoubleClick += new System.EventHandler(this.ribbon_ApplicationButtonDoubleClick);
			// 
			// imageCollection2
			// 
			this.imageCollection2.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("imageCollection2.ImageStream")));
			// 
			// barStaticItem1
			// 
			this.barStaticItem1.Caption = "Ready";
			this.barStaticItem1.Id = 0;
			this.barStaticItem1.Name = "barStaticItem1";
			// 
			// lblFileName
			// 
			this.lblFileName.Caption = "#filename";
			this.lblFileName.Id = 1;
			this.lblFileName.Name = "lblFileName";
			// 
			// btnSiteLink
			// 
			this.btnSiteLink.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
			this.btnSiteLink.CanOpenEdit = false;
			this.btnSiteLink.Edit = this.repositoryItemPictureEdit1;
			this.btnSiteLink.EditWidth = 120;
			this.btnSiteLink.Id = 5;
			this.btnSiteLink.Name = "btnSiteLink";
			this.btnSiteLink.ItemPress += new DevExpress.XtraBars.ItemClickEventHandler(this.btnSiteLink_ItemPress);
			// 
			// repositoryItemPictureEdit1
			// 
			this.repositoryItemPictureEdit1.AllowFocused = false;
			this.repositoryItemPictureEdit1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.repositoryItemPictureEdit1.Name = "repositoryItemPictureEdit1";
			// 
			// btnSave
			// 
			this.btnSave.Caption = "Save";
			this.btnSave.Enabled = false;
			this.btnSave.Id = 6;
			this.btnSave.ImageOptions.ImageIndex = 10;
			this.btnSave.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnSave.ImageOptions.SvgImage")));
			this.btnSave.Name = "btnSave";
			this.btnSave.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.btnSave_ItemClick);
			// 
			// btnClose
			// 
			this.btnClose.Caption = "Exit";
			this.btnClose.Id = 7;
			this.btnClose.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnClose.ImageOptions.Image")));
			this.btnClose.ImageOptions.ImageIndex = 22;
			this.btnClose.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("btnClose.ImageOptions.LargeImage")));
			this.btnClose.Name = "btnClose";
			this.btnClose.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.btnClose_ItemClick);
			// 
			// btnAbout
			// 
			this.btnAbout.Caption = "About {0}";
			this.btnAbout.Id = 9;
			this.btnAbout.ImageOptions.ImageIndex = 28;
			this.btnAbout.Name = "btnAbout";
			this.btnAbout.RibbonStyle = DevExpress.XtraBars.Ribbon.RibbonItemStyles.SmallWithText;
			this.btnAbout.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.btnAbout_ItemClick);
			// 
			// btnInternet
			// 
			this.btnInternet.Caption = "Visit {0} webpage";
			this.btnInternet.Id = 12;
			this.btnInternet.ImageOptions.ImageIndex = 24;
			this.btnInternet.Name = "btnInternet";
			this.btnInternet.RibbonStyle = DevExpress.XtraBars.Ribbon.RibbonItemStyles.SmallWithText;
			this.btnInternet.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.btnInternet_ItemClick);
			// 
			// btnNew
			// 
			this.btnNew.Caption = "New";
			this.btnNew.DropDownControl = this.popupMenu1;
			this.btnNew.Enabled = false;
			this.btnNew.Id = 13;
			this.btnNew.ImageOptions.LargeImageIndex = 0;
			this.btnNew.Name = "btnNew";
			this.btnNew.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.btnNew_ItemClick);
			// 
			// popupMenu1
			// 
			this.popupMenu1.ItemLinks.Add(this.barButtonItem1);
			this.popupMenu1.Name = "popupMenu1";
			this.popupMenu1.Ribbon = this.ribbon;
			// 
			// barButtonItem1
			// 
			this.barButtonItem1.Caption = "barButtonItem1";
			this.barButtonItem1.Id = 16;
			this.barButtonItem1.Name = "barButtonItem1";
			// 
			// barButtonGroup1
			// 
			this.barButtonGroup1.Caption = "barButtonGroup1";
			this.barButtonGroup1.Id = 14;
			this.barButtonGroup1.Name = "barButtonGroup1";
			// 
			// barButtonGroup2
			// 
			this.barButtonGroup2.Caption = "barButtonGroup2";
			this.barButtonGroup2.Id = 15;
			this.barButtonGroup2.Name = "barButtonGroup2";
			// 
			// btnEdit
			// 
			this.btnEdit.Caption = "Edit";
			this.btnEdit.Enabled = false;
			this.btnEdit.Id = 17;
			this.btnEdit.ImageOptions.ImageIndex = 27;
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.btnEdit_ItemClick);
			// 
			// btnDelete
			// 
			this.btnDelete.Caption = "Delete";
			this.btnDelete.Enabled = false;
			this.btnDelete.Id = 18;
			this.btnDelete.ImageOptions.ImageIndex = 13;
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.btnDelete_ItemClick);
			// 
			// miExport
			// 
			this.miExport.Caption = "Export";
			this.miExport.Id = 20;
			this.miExport.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("miExport.ImageOptions.SvgImage")));
			this.miExport.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
			new DevExpress.XtraBars.LinkPersistInfo(this.miExportConfigAsZip),
			new DevExpress.XtraBars.LinkPersistInfo(this.miExportEnvAsText),
			new DevExpress.XtraBars.LinkPersistInfo(this.miExportImportJobs)});
			this.miExport.Name = "miExport";
			// 
			// miExportConfigAsZip
			// 
			this.miExportConfigAsZip.Caption = "Config as ZIP";
			this.miExportConfigAsZip.Id = 21;
			this.miExportConfigAsZip.Name = "miExportConfigAsZip";
			this.miExportConfigAsZip.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.miExportConfigAsZip_ItemClick);
			// 
			// miExportEnvAsText
			// 
			this.miExportEnvAsText.Caption = "Environment as text";
			this.miExportEnvAsText.Id = 27;
			this.miExportEnvAsText.Name = "miExportEnvAsText";
			this.miExportEnvAsText.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.miExportEnvAsText_ItemClick);
			// 
			// miExportImportJobs
			// 
			this.miExportImportJobs.Caption = "Import jobs...";
			this.miExportImportJobs.Id = 28;
			this.miExportImportJobs.Name = "miExportImportJobs";
			this.miExportImportJobs.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.miExportImportJobs_ItemClick);
			// 
			// barButtonGroup3
			// 
			this.barButtonGroup3.Caption = "barButtonGroup3";
			this.barButtonGroup3.CategoryGuid = new System.Guid("6ffddb2b-9015-4d97-a4c1-91613e0ef537");
			this.barButtonGroup3.Id = 23;
			this.barButtonGroup3.Name = "barButtonGroup3";
			// 
			// btnSupport
			// 
			this.btnSupport.Caption = "Support tool";
			this.btnSupport.Id = 24;
			this.btnSupport.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnSupport.ImageOptions.Image")));
			this.btnSupport.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("btnSupport.ImageOptions.LargeImage")));
			this.btnSupport.Name = "btnSupport";
			this.btnSupport.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.btnSupport_ItemClick);
			// 
			// btnUpdate
			// 
			this.btnUpdate.Caption = "Check for update";
			this.btnUpdate.Id = 25;
			this.btnUpdate.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnUpdate.ImageOptions.Image")));
			this.btnUpdate.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("btnUpdate.ImageOptions.LargeImage")));
			this.btnUpdate.Name = "btnUpdate";
			this.btnUpdate.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.btnUpdate_ItemClick);
			// 
			// miDocumentation
			// 
			this.miDocumentation.Caption = "Documentation";
			this.miDocumentation.Id = 26;
			this.miDocumentation.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("miDocumentation.ImageOptions.Image")));
			this.miDocumentation.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("miDocumentation.ImageOptions.LargeImage")));
			this.miDocumentation.Name = "miDocumentation";
			this.miDocumentation.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.miDocumentation_ItemClick);
			// 
			// btnAdjustEclipseLibraries
			// 
			this.btnAdjustEclipseLibraries.Caption = "Relocate Eclipse libraries";
			this.btnAdjustEclipseLibraries.Id = 29;
			this.btnAdjustEclipseLibraries.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnAdjustEclipseLibraries.ImageOptions.SvgImage")));
			this.btnAdjustEclipseLibraries.Name = "btnAdjustEclipseLibraries";
			this.btnAdjustEclipseLibraries.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.btnAdjustEclipseLibraries_ItemClick);
			// 
			// btnOpenEclipse
			// 
			this.btnOpenEclipse.Caption = "Open Eclipse IDE";
			this.btnOpenEclipse.Id = 30;
			this.btnOpenEclipse.ImageOptions.SvgImage = global::FTP4ELOConfig.Properties.Resources.Papirus_Team_Papirus_Apps_Eclipse;
			this.btnOpenEclipse.Name = "btnOpenEclipse";
			this.btnOpenEclipse.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.btnOpenEclipse_ItemClick);
			// 
			// mnuDevLinks
			// 
			this.mnuDevLinks.Caption = "Developer Links";
			this.mnuDevLinks.Id = 31;
			this.mnuDevLinks.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("mnuDevLinks.ImageOptions.SvgImage")));
			this.mnuDevLinks.Name = "mnuDevLinks";
			// 
			// miImport
			// 
			this.miImport.Caption = "Import";
			this.miImport.Id = 33;
			this.miImport.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("miImport.ImageOptions.SvgImage")));
			this.miImport.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
			new DevExpress.XtraBars.LinkPersistInfo(this.miImportImportJob)});
			this.miImport.Name = "miImport";
			// 
			// miImportImportJob
			// 
			this.miImportImportJob.Caption = "Import job...";
			this.miImportImportJob.Id = 34;
			this.miImportImportJob.Name = "miImportImportJob";
			this.miImportImportJob.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.miImportImportJob_ItemClick);
			// 
			// btnEncodePassword
			// 
			this.btnEncodePassword.Caption = "Encode password";
			this.btnEncodePassword.Id = 35;
			this.btnEncodePassword.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnEncodePassword.ImageOptions.SvgImage")));
			this.btnEncodePassword.Name = "btnEncodePassword";
			this.btnEncodePassword.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.btnEncodePassword_ItemClick);
			// 
			// btnQueryDesigner
			// 
			this.btnQueryDesigner.Caption = "Query-Designer";
			this.btnQueryDesigner.Id = 36;
			this.btnQueryDesigner.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnQueryDesigner.ImageOptions.SvgImage")));
			this.btnQueryDesigner.Name = "btnQueryDesigner";
			this.btnQueryDesigner.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.btnQueryDesigner_ItemClick);
			// 
			// btnDownloadJDK
			// 
			this.btnDownloadJDK.Caption = "JDK Download";
			this.btnDownloadJDK.Id = 37;
			this.btnDownloadJDK.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnDownloadJDK.ImageOptions.SvgImage")));
			this.btnDownloadJDK.Name = "btnDownloadJDK";
			this.btnDownloadJDK.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.btnDownloadJDK_ItemClick);
			// 
			// btnPowerShell
			// 
			this.btnPowerShell.Caption = "PowerShell";
			this.btnPowerShell.Id = 38;
			this.btnPowerShell.ImageOptions.SvgImage = global::FTP4ELOConfig.Properties.Resources.powershell_types_svgrepo_com;
			this.btnPowerShell.Name = "btnPowerShell";
			this.btnPowerShell.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.btnPowerShell_ItemClick);
			// 
			// imageCollection1
			// 
			this.imageCollection1.ImageSize = new System.Drawing.Size(32, 32);
			this.imageCollection1.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("imageCollection1.ImageStream")));
			// 
			// rpMain
			// 
			this.rpMain.Groups.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPageGroup[] {
			this.ribbonPageGroup1,
			this.ribbonPageGroup4,
			this.rgSupport,
			this.ribbonPageGroup3,
			this.rpGrpExit});
			this.rpMain.Name = "rpMain";
			this.rpMain.Text = "Main";
			// 
			// ribbonPageGroup1
			// 
			this.ribbonPageGroup1.ItemLinks.Add(this.btnNew);
			this.ribbonPageGroup1.ItemLinks.Add(this.btnSave, true);
			this.ribbonPageGroup1.ItemLinks.Add(this.miExport);
			this.ribbonPageGroup1.ItemLinks.Add(this.miImport);
			this.ribbonPageGroup1.ItemLinks.Add(this.miDocumentation);
			this.ribbonPageGroup1.Name = "ribbonPageGroup1";
			this.ribbonPageGroup1.Text = "File";
			// 
			// ribbonPageGroup4
			// 
			this.ribbonPageGroup4.ItemLinks.Add(this.btnEdit);
			this.ribbonPageGroup4.ItemLinks.Add(this.btnDelete);
			this.ribbonPageGroup4.Name = "ribbonPageGroup4";
			this.ribbonPageGroup4.Text = "Edit";
			// 
			// rgSupport
			// 
			this.rgSupport.ItemLinks.Add(this.btnSupport);
			this.rgSupport.ItemLinks.Add(this.btnUpdate);
			this.rgSupport.Name = "rgSupport";
			this.rgSupport.Text = "Support";
			// 
			// ribbonPageGroup3
			// 
			this.ribbonPageGroup3.ItemLinks.Add(this.btnAbout);
			this.ribbonPageGroup3.ItemLinks.Add(this.btnInternet);
			this.ribbonPageGroup3.Name = "ribbonPageGroup3";
			this.ribbonPageGroup3.Text = "About";
			// 
			// rpGrpExit
			// 
			this.rpGrpExit.ItemLinks.Add(this.btnClose);
			this.rpGrpExit.Name = "rpGrpExit";
			this.rpGrpExit.Text = "Exit";
			// 
			// rpDevelopment
			// 
			this.rpDevelopment.Groups.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPageGroup[] {
			this.ribbonPageGroup5,
			this.rpgDevLinks,
			this.rpgUtils,
			this.rbgGroup,
			this.rpgPowerShell});
			this.rpDevelopment.Name = "rpDevelopment";
			this.rpDevelopment.Text = "Development";
			// 
			// ribbonPageGroup5
			// 
			this.ribbonPageGroup5.ItemLinks.Add(this.btnOpenEclipse);
			this.ribbonPageGroup5.ItemLinks.Add(this.btnAdjustEclipseLibraries);
			this.ribbonPageGroup5.Name = "ribbonPageGroup5";
			this.ribbonPageGroup5.Text = "Eclipse";
			// 
			// rpgDevLinks
			// 
			this.rpgDevLinks.ItemLinks.Add(this.mnuDevLinks);
			this.rpgDevLinks.ItemLinks.Add(this.btnDownloadJDK);
			this.rpgDevLinks.Name = "rpgDevLinks";
			this.rpgDevLinks.Text = "Links";
			// 
			// rpgUtils
			// 
			this.rpgUtils.ItemLinks.Add(this.btnEncodePassword);
			this.rpgUtils.Name = "rpgUtils";
			this.rpgUtils.Text = "Utils";
			// 
			// rbgGroup
			// 
			this.rbgGroup.ItemLinks.Add(this.btnQueryDesigner);
			this.rbgGroup.Name = "rbgGroup";
			this.rbgGroup.Text = "Query Designer";
			// 
			// rpgPowerShell
			// 
			this.rpgPowerShell.ItemLinks.Add(this.btnPowerShell);
			this.rpgPowerShell.Name = "rpgPowerShell";
			this.rpgPowerShell.Text = "Powershell";
			// 
			// ribbonStatusBar
			// 
			this.ribbonStatusBar.ItemLinks.Add(this.barStaticItem1);
			this.ribbonStatusBar.ItemLinks.Add(this.lblFileName);
			this.ribbonStatusBar.ItemLinks.Add(this.btnSiteLink);
			this.ribbonStatusBar.Location = new System.Drawing.Point(0, 684);
			this.ribbonStatusBar.Name = "ribbonStatusBar";
			this.ribbonStatusBar.Ribbon = this.ribbon;
			this.ribbonStatusBar.Size = new System.Drawing.Size(941, 24);
			// 
			// tvExplorer
			// 
			this.tvExplorer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvExplorer.HideSelection = false;
			this.tvExplorer.ImageIndex = 0;
			this.tvExplorer.ImageList = this.ilTreeView;
			this.tvExplorer.ItemHeight = 20;
			this.tvExplorer.Location = new System.Drawing.Point(0, 0);
			this.tvExplorer.Name = "tvExplorer";
			this.tvExplorer.SelectedImageIndex = 0;
			this.tvExplorer.Size = new System.Drawing.Size(221, 497);
			this.tvExplorer.TabIndex = 1;
			this.tvExplorer.KeyUp += new System.Windows.Forms.KeyEventHandler(this.tvExplorer_KeyUp);
			// 
			// ilTreeView
			// 
			this.ilTreeView.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.ilTreeView.ImageSize = new System.Drawing.Size(16, 16);
			this.ilTreeView.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// iExit
			// 
			this.iExit.Caption = "E&xit";
			this.iExit.CategoryGuid = new System.Guid("4b511317-d784-42ba-b4ed-0d2a746d6c1f");
			this.iExit.Description = "Closes this program after prompting you to save unsaved document.";
			this.iExit.Hint = "Closes this program after prompting you to save unsaved document.";
			this.iExit.Id = 6;
			this.iExit.ImageOptions.ImageIndex = 22;
			this.iExit.ImageOptions.LargeImageIndex = 1;
			this.iExit.Name = "iExit";
			// 
			// barEditItem1
			// 
			this.barEditItem1.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
			this.barEditItem1.CanOpenEdit = false;
			this.barEditItem1.Edit = null;
			this.barEditItem1.EditWidth = 130;
			this.barEditItem1.Id = 94;
			this.barEditItem1.Name = "barEditItem1";
			// 
			// tmrInitSockets
			// 
			this.tmrInitSockets.Enabled = true;
			this.tmrInitSockets.Interval = 50;
			this.tmrInitSockets.Tick += new System.EventHandler(this.tmrInitSockets_Tick);
			// 
			// dockManager1
			// 
			this.dockManager1.Form = this;
			this.dockManager1.RootPanels.AddRange(new DevExpress.XtraBars.Docking.DockPanel[] {
			this.dockPanel1});
			this.dockManager1.TopZIndexControls.AddRange(new string[] {
			"DevExpress.XtraBars.BarDockControl",
			"DevExpress.XtraBars.StandaloneBarDockControl",
			"System.Windows.Forms.MenuStrip",
			"System.Windows.Forms.StatusStrip",
			"System.Windows.Forms.StatusBar",
			"DevExpress.XtraBars.Ribbon.RibbonStatusBar",
			"DevExpress.XtraBars.Ribbon.RibbonControl",
			"DevExpress.XtraBars.Navigation.OfficeNavigationBar",
			"DevExpress.XtraBars.Navigation.TileNavPane",
			"DevExpress.XtraBars.TabFormControl",
			"DevExpress.XtraBars.FluentDesignSystem.FluentDesignFormControl",
			"DevExpress.XtraBars.ToolbarForm.ToolbarFormControl"});
			this.dockManager1.RegisterDockPanel += new DevExpress.XtraBars.Docking.DockPanelEventHandler(this.dockManager1_RegisterDockPanel);
			// 
			// dockPanel1
			// 
			this.dockPanel1.Controls.Add(this.dockPanel1_Container);
			this.dockPanel1.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
			this.dockPanel1.ID = new System.Guid("a253755d-1c80-4c03-9008-3a7417f41800");
			this.dockPanel1.Location = new System.Drawing.Point(0, 158);
			this.dockPanel1.Name = "dockPanel1";
			this.dockPanel1.OriginalSize = new System.Drawing.Size(228, 200);
			this.dockPanel1.Size = new System.Drawing.Size(228, 526);
			this.dockPanel1.Text = "Navigation";
			// 
			// dockPanel1_Container
			// 
			this.dockPanel1_Container.Controls.Add(this.tvExplorer);
			this.dockPanel1_Container.Location = new System.Drawing.Point(3, 26);
			this.dockPanel1_Container.Name = "dockPanel1_Container";
			this.dockPanel1_Container.Size = new System.Drawing.Size(221, 497);
			this.dockPanel1_Container.TabIndex = 0;
			// 
			// standaloneBarDockControl1
			// 
			this.standaloneBarDockControl1.CausesValidation = false;
			this.standaloneBarDockControl1.Location = new System.Drawing.Point(342, 675);
			this.standaloneBarDockControl1.Manager = null;
			this.standaloneBarDockControl1.Name = "standaloneBarDockControl1";
			this.standaloneBarDockControl1.Size = new System.Drawing.Size(8, 8);
			this.standaloneBarDockControl1.Text = "standaloneBarDockControl1";
			// 
			// workspaceManager1
			// 
			this.workspaceManager1.TargetControl = this;
			this.workspaceManager1.TransitionType = pushTransition1;
			// 
			// FormMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(941, 708);
			this.Controls.Add(this.dockPanel1);
			this.Controls.Add(this.standaloneBarDockControl1);
			this.Controls.Add(this.ribbonStatusBar);
			this.Controls.Add(this.ribbon);
			this.IconOptions.Icon = ((System.Drawing.Icon)(resources.GetObject("FormMain.IconOptions.Icon")));
			this.Name = "FormMain";
			this.Ribbon = this.ribbon;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.StatusBar = this.ribbonStatusBar;
			this.Text = "{0} Config";
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FormMain_KeyUp);
			((System.ComponentModel.ISupportInitialize)(this.ribbon)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.imageCollection2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemPictureEdit1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.popupMenu1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dockManager1)).EndInit();
			this.dockPanel1.ResumeLayout(false);
			this.dockPanel1_Container.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// WebClient that remembers the file name a server sends in its Content-Disposition header,
		/// so a caller can learn the server-side name after a request.
		/// </summary>
		public class XWebClient : WebClient
		{
			private string m_lastFileName = null;

			protected override WebResponse GetWebResponse(WebRequest request)
			{
				WebResponse response = base.GetWebResponse(request);
				HttpWebResponse httpResponse = response as HttpWebResponse;
				if (httpResponse != null)
				{
					string contentDispo = httpResponse.GetResponseHeader("Content-Disposition");
					if (!String.IsNullOrEmpty(contentDispo))
					{
						const string lookFor = "filename=";
						// LastIndexOf uses the last "filename=" occurrence in the header.
						var index = contentDispo.LastIndexOf(lookFor);
						if (index != -1)
						{
							// The extra +1 skips the single character directly after "filename=",
							// such as an opening quote.
							var fileName = contentDispo.Substring(index + lookFor.Length+1);
							m_lastFileName = fileName;
						}
					}
				}
				return response;
			}

			public string LastFileName
			{
				// Null until a response has carried the header. It is not reset, so after a
				// response without the header it still holds the earlier name.
				get { return m_lastFileName; }
			}
		}
	}
}
