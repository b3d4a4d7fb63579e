using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Belveza.Forms
{
	/// <summary>
	/// Runs its actions one after the other when shown, with a progress bar, and closes when they are done.
	/// </summary>
	public class StatusDialog : Form
	{
		readonly Label m_status = new Label { Dock = DockStyle.Top, Height = 36, AutoEllipsis = true };
		readonly ProgressBar m_progress = new ProgressBar { Dock = DockStyle.Top };
		FileDownloadAction m_current;
		bool m_cancelled;

		public StatusDialog()
		{
			Text = "Please wait";
			Size = new Size(500, 150);
			StartPosition = FormStartPosition.CenterParent;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			Padding = new Padding(8);
			Button cancel = new Button { Text = "Cancel", Dock = DockStyle.Right };
			cancel.Click += (s, e) => Close();
			Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
			buttons.Controls.Add(cancel);
			Controls.Add(m_progress);
			Controls.Add(m_status);
			Controls.Add(buttons);
		}

		public List<FileDownloadAction> Actions { get; } = new List<FileDownloadAction>();

		/// <summary>
		/// A dialog downloading each URL to a file of the same name in the temp folder.
		/// </summary>
		public static StatusDialog CreateFileDownloadDialog(string[] urls)
		{
			StatusDialog dlg = new StatusDialog { Text = "Download" };
			foreach (string url in urls)
				dlg.Actions.Add(new FileDownloadAction(url, Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(url).LocalPath))));
			return dlg;
		}

		protected override async void OnShown(EventArgs e)
		{
			base.OnShown(e);
			foreach (FileDownloadAction action in Actions)
			{
				if (m_cancelled)
					break;
				m_current = action;
				m_status.Text = "Downloading " + action.Url;
				await action.RunAsync(p => m_progress.Value = p);
			}
			m_current = null;
			if (!IsDisposed)
			{
				DialogResult = m_cancelled ? DialogResult.Cancel : DialogResult.OK;
				Close();
			}
		}

		/// <summary>
		/// Closing while running cancels the running action and skips the rest.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (m_current != null)
			{
				m_cancelled = true;
				m_current.Cancel();
				e.Cancel = true;
			}
		}
	}

	/// <summary>
	/// Downloads one URL to a file.
	/// </summary>
	public class FileDownloadAction
	{
		WebClient m_client;

		public FileDownloadAction(string url, string destinationFile)
		{
			Url = url;
			DestinationFile = new FileInfo(destinationFile);
		}

		public string Url { get; }

		public FileInfo DestinationFile { get; }

		/// <summary>
		/// True once the whole file has been written.
		/// </summary>
		public bool Success { get; private set; }

		/// <summary>
		/// Why the download failed (or was cancelled).
		/// </summary>
		public Exception LastException { get; private set; }

		/// <summary>
		/// Downloads the file, reporting the percentage done.
		/// </summary>
		public async Task RunAsync(Action<int> progress)
		{
			using (m_client = new WebClient())
			{
				m_client.DownloadProgressChanged += (s, e) => progress(e.ProgressPercentage);
				try
				{
					await m_client.DownloadFileTaskAsync(Url, DestinationFile.FullName);
					DestinationFile.Refresh();
					Success = true;
				}
				catch (Exception ex)
				{
					LastException = ex;
				}
			}
			m_client = null;
		}

		public void Cancel()
		{
			m_client?.CancelAsync();
		}
	}
}
