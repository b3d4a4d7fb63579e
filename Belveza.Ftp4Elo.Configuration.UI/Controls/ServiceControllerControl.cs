/*
 * Shows whether the named Windows service on a host is running and lets the user start or stop it.
 * A timer re-reads the status, and each Start or Stop click reads it again. A single
 * ServiceController is created on the first successful read and reused until Dispose. Any failure,
 * including a platform without Windows services, goes to the label, and both buttons are disabled.
 */
using System;
using System.ServiceProcess;
using System.Windows.Forms;
using Belveza.Forms;

namespace Belveza.Ftp4Elo.Configuration.UI.Controls
{
	/// <summary>
	/// Status, start and stop of the server's Windows service, read again every few seconds. Where the platform has
	/// no Windows service control it says that service control is unavailable.
	/// </summary>
	public class ServiceControllerControl : UserControl
	{
		readonly Label m_status = new Label { Dock = DockStyle.Top, Height = 48 };
		readonly Button m_start = new Button { Text = "Start" };
		readonly Button m_stop = new Button { Text = "Stop" };
		readonly Timer m_timer = new Timer();
		readonly string m_serviceName;
		readonly string m_hostName;
		ServiceController m_controller;

		/// <param name="hostName">The service's computer; this one when empty.</param>
		/// <param name="refreshSeconds">Seconds between two status reads.</param>
		public ServiceControllerControl(string serviceName, string hostName, int refreshSeconds)
		{
			m_serviceName = serviceName;
			// "." names the local computer for ServiceController.
			m_hostName = string.IsNullOrEmpty(hostName) ? "." : hostName;
			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
			buttons.Controls.AddRange(new Control[] { m_start, m_stop });
			Controls.Add(buttons);
			Controls.Add(m_status);
			m_start.Click += (s, e) => control(c => c.Start());
			m_stop.Click += (s, e) => control(c => c.Stop());
			// Keeps the interval at one second or more: refreshSeconds 0 or -3 gives 1000 ms, and
			// 5 gives 5000 ms.
			m_timer.Interval = Math.Max(1, refreshSeconds) * 1000;
			m_timer.Tick += (s, e) => refreshStatus();
			m_timer.Start();
			// Reads once right away, so the status shows before the first tick.
			refreshStatus();
		}

		void refreshStatus()
		{
			try
			{
				// Throwing here sends non-Windows platforms to the catch, which shows the
				// unavailable message.
				if (Environment.OSVersion.Platform != PlatformID.Win32NT)
					throw new PlatformNotSupportedException("Windows services do not exist on this platform.");
				if (m_controller == null)
					m_controller = new ServiceController(m_serviceName, m_hostName);
				// Status is cached by the controller, so without Refresh every tick would show the
				// same value.
				m_controller.Refresh();
				ServiceControllerStatus status = m_controller.Status;
				m_status.Text = string.Format("Service {0} on {1}: {2}", m_serviceName, m_hostName, status);
				// Pending states such as StartPending leave both buttons disabled until a later
				// read.
				m_start.Enabled = status == ServiceControllerStatus.Stopped;
				m_stop.Enabled = status == ServiceControllerStatus.Running;
			}
			catch (Exception ex)
			{
				m_status.Text = "Service control is unavailable: " + ex.Message;
				m_start.Enabled = m_stop.Enabled = false;
			}
		}

		void control(Action<ServiceController> action)
		{
			try
			{
				action(m_controller);
			}
			catch (Exception ex)
			{
				// Errors are only shown; the status is still re-read below.
				DialogTools.ShowAlertBox(ex.Message);
			}
			// Start and Stop return without waiting, so this read often shows a pending state
			// until a later tick.
			refreshStatus();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_timer.Dispose();
				m_controller?.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
