// Stand-in for DevExpress (DevExpress.Utils.WorkspaceManager): keeps the dock panel layout of a form (panel texts,
// docking and sizes) and saves it to / loads it from an XML file.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.XtraBars.Docking;

namespace DevExpress.Utils
{
	public class WorkspaceManager : Component
	{
		readonly Dictionary<string, XElement> m_workspaces = new Dictionary<string, XElement>();

		public WorkspaceManager(IContainer container)
		{
			container.Add(this);
		}

		/// <summary>The form whose dock panels make up a workspace.</summary>
		public Control TargetControl { get; set; }

		/// <summary>Kept, not shown.</summary>
		public object TransitionType { get; set; }

		/// <summary>Raised for each panel property before it is captured.</summary>
		public event PropertyCancelEventHandler PropertySerializing;

		/// <summary>Takes the target's current panel layout as workspace name.</summary>
		public void CaptureWorkspace(string name, bool overwrite)
		{
			XElement workspace = new XElement("Workspace", new XAttribute("Name", name));
			DockManager manager = DockManager.ForForm(TargetControl);
			if (manager != null)
			{
				foreach (DockPanel panel in manager.Panels)
				{
					XElement element = new XElement("Panel", new XAttribute("ID", panel.ID));
					Capture(element, panel, "Text", panel.Text);
					Capture(element, panel, "Dock", panel.Dock);
					Capture(element, panel, "Width", panel.Width);
					Capture(element, panel, "Height", panel.Height);
					workspace.Add(element);
				}
			}
			m_workspaces[name] = workspace;
		}

		void Capture(XElement element, object owner, string property, object value)
		{
			PropertyCancelEventArgs e = new PropertyCancelEventArgs(owner, property);
			PropertySerializing?.Invoke(this, e);
			if (!e.Cancel)
				element.Add(new XAttribute(property, value));
		}

		public void SaveWorkspace(string name, string path, bool overwrite)
		{
			m_workspaces[name].Save(path);
		}

		/// <summary>Reads workspace name from path; false when the file is missing.</summary>
		public bool LoadWorkspace(string name, string path, bool overwrite)
		{
			if (!File.Exists(path))
				return false;
			m_workspaces[name] = XElement.Load(path);
			return true;
		}

		/// <summary>Gives the target's panels the workspace's layout, adding the panels it lacks.</summary>
		public void ApplyWorkspace(string name)
		{
			DockManager manager = DockManager.ForForm(TargetControl);
			foreach (XElement element in m_workspaces[name].Elements("Panel"))
			{
				Guid id = (Guid)element.Attribute("ID");
				string dock = (string)element.Attribute("Dock");
				DockingStyle style = dock == null ? DockingStyle.Left : (DockingStyle)Enum.Parse(typeof(DockingStyle), dock);
				DockPanel panel = manager.Panels.FirstOrDefault(p => p.ID == id) ?? manager.AddPanel(style);
				panel.ID = id;
				panel.Dock = style;
				panel.Text = (string)element.Attribute("Text") ?? panel.Text;
				panel.Width = (int?)element.Attribute("Width") ?? panel.Width;
				panel.Height = (int?)element.Attribute("Height") ?? panel.Height;
			}
		}
	}
}
