using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Belveza.Ftp4Elo.Configuration.UI.Controls;
using DevExpress.XtraBars.Docking;
using Newtonsoft.Json;

namespace Belveza.Ftp4Elo.Configuration.UI
{
	/// <summary>
	/// Shows the sections of a <see cref="ServerConfig"/> as nodes under <see cref="RootNode"/>; a selected section's
	/// control opens in a panel of <see cref="DockManager"/>, and New/Edit/Delete go to the active section's control.
	/// </summary>
	public class Ftp4EloConfigDashboard : ConfigDashboard, IContextControl
	{
		static readonly KeyValuePair<Type, string>[] m_sections =
		{
			new KeyValuePair<Type, string>(typeof(ImportDirListControl), "Import jobs"),
			new KeyValuePair<Type, string>(typeof(RepositoryListControl), "Repositories"),
			new KeyValuePair<Type, string>(typeof(DataSourceListControl), "Data sources"),
			new KeyValuePair<Type, string>(typeof(ServiceControllerControl), "Service control")
		};
		static Ftp4EloConfigDashboard m_instance;
		TreeNode m_rootNode;
		ServerConfig m_config;
		Control m_activeControl;

		public Ftp4EloConfigDashboard()
		{
			m_instance = this;
			Branding = Branding.GetBranding();
		}

		#region settings given at start
		public static string ServiceName { get; set; }

		public static string HostName { get; set; }

		public static string HomePath
		{
			get { return Ftp4EloGlobals.HomePath; }
			set { Ftp4EloGlobals.HomePath = value; }
		}

		public static string ConfigPath
		{
			get { return Ftp4EloGlobals.ConfigPath; }
			set { Ftp4EloGlobals.ConfigPath = value; }
		}

		public static string LibPath
		{
			get { return Ftp4EloGlobals.LibPath; }
			set { Ftp4EloGlobals.LibPath = value; }
		}

		public static string JVMPath { get; set; }

		public static string SupportToolPath { get; set; }

		public static bool NoServiceControl { get; set; }

		/// <summary>
		/// Seconds between two status reads of the service control.
		/// </summary>
		public static int ServiceRefreshInterval { get; set; } = 5;

		/// <summary>
		/// True when the features were given at start; Init then keeps <see cref="EnabledFeatures"/>.
		/// </summary>
		public static bool FixedFeatures { get; set; }

		public static FeatureList EnabledFeatures { get; set; } = FeatureList.Base;
		#endregion

		/// <summary>
		/// The JSON configuration files of the config folder.
		/// </summary>
		public static JsonConfigStore ConfigStore
		{
			get { return JsonConfigStore.GetSingleton(); }
		}

		/// <summary>
		/// Without features fixed at start every feature is enabled.
		/// </summary>
		public static void Init()
		{
			if (!FixedFeatures)
				EnabledFeatures = Enum.GetValues(typeof(FeatureList)).Cast<FeatureList>().Aggregate((a, b) => a | b);
		}

		/// <summary>
		/// The dashboard created last.
		/// </summary>
		public static Ftp4EloConfigDashboard GetInstance()
		{
			return m_instance;
		}

		public bool SupportsFeature(FeatureList feature)
		{
			return (EnabledFeatures & feature) == feature;
		}

		public Branding Branding { get; private set; }

		public DockManager DockManager { get; set; }

		public Form MainForm { get; set; }

		public event EventHandler FlagsChanged;

		/// <summary>
		/// The tree node the sections are added under; selecting a section opens its control.
		/// </summary>
		public TreeNode RootNode
		{
			get { return m_rootNode; }
			set
			{
				m_rootNode = value;
				m_rootNode.TreeView.AfterSelect += (s, e) =>
				{
					if (e.Node.Tag is string key)
						showSection(key);
				};
				fillTree();
			}
		}

		/// <summary>
		/// The <see cref="ServerConfig"/> edited.
		/// </summary>
		public object DataSource
		{
			get { return m_config; }
			set
			{
				m_config = (ServerConfig)value;
				m_config.IsDirtyChanged += (s, e) => reloadLists();
				fillTree();
			}
		}

		/// <summary>
		/// The control of the section worked in last.
		/// </summary>
		public Control InnerCtxControl
		{
			get { return m_activeControl; }
		}

		public ImportDirListControl ControlImportDirs { get; private set; }

		public bool SupportsAction(ContextAction action)
		{
			return m_activeControl is IContextControl ctx && ctx.SupportsAction(action);
		}

		public void Execute(ContextAction action)
		{
			(m_activeControl as IContextControl)?.Execute(action);
		}

		void fillTree()
		{
			if (m_rootNode == null || m_config == null)
				return;
			m_rootNode.Nodes.Clear();
			foreach (KeyValuePair<Type, string> section in m_sections.Take(3))
				m_rootNode.Nodes.Add(section.Value).Tag = section.Key.FullName;
			TreeNode json = m_rootNode.Nodes.Add("JSON configurations");
			foreach (string name in ConfigStore.Names)
				json.Nodes.Add(name).Tag = new JsonConfigReference { Name = name }.ToJson(Formatting.None);
			if (!NoServiceControl)
				m_rootNode.Nodes.Add(m_sections[3].Value).Tag = m_sections[3].Key.FullName;
		}

		/// <summary>
		/// Brings the panel of the section key (a class name or a JSON reference) to the front, opening it if needed.
		/// </summary>
		void showSection(string key)
		{
			DockPanel panel = DockManager.Panels.FirstOrDefault(p => p.Tag is Control c && keyOf(c) == key);
			if (panel == null)
			{
				Control control = key.StartsWith("{") ? GetJsonControl(JsonConfigReference.FromJson(key), null) : GetControlFromClassName(key);
				if (control == null)
					return;
				panel = DockManager.AddPanel(DockingStyle.Fill);
				control.Dock = DockStyle.Fill;
				panel.Controls[0].Controls.Add(control);
				panel.Text = control.Text;
				panel.Tag = control;
			}
			panel.BringToFront();
			activate((Control)panel.Tag);
		}

		static string keyOf(Control control)
		{
			return control.Tag is JsonConfigReference r ? r.ToJson(Formatting.None) : control.GetType().FullName;
		}

		void activate(Control control)
		{
			m_activeControl = control;
			FlagsChanged?.Invoke(this, EventArgs.Empty);
		}

		void reloadLists()
		{
			foreach (DockPanel panel in DockManager.Panels)
				(panel.Tag as Controls.ListControl)?.ReloadObjects();
		}

		/// <summary>
		/// A new control of the section named by its class's full name; null for an unknown one.
		/// </summary>
		public Control GetControlFromClassName(string className)
		{
			Control control = null;
			if (className == typeof(ImportDirListControl).FullName)
				control = ControlImportDirs = new ImportDirListControl(m_config.ImportDirectories);
			else if (className == typeof(RepositoryListControl).FullName)
				control = new RepositoryListControl(m_config.Repositories);
			else if (className == typeof(DataSourceListControl).FullName)
				control = new DataSourceListControl(m_config.DataSources);
			else if (className == typeof(ServiceControllerControl).FullName && !NoServiceControl)
				control = new ServiceControllerControl(ServiceName, HostName, ServiceRefreshInterval);
			if (control != null)
				control.Text = m_sections.First(s => s.Key == control.GetType()).Value;
			return hook(control);
		}

		/// <summary>
		/// A new editor of the JSON configuration named by reference, in store (the config folder's when null).
		/// </summary>
		public Control GetJsonControl(JsonConfigReference reference, JsonConfigStore store)
		{
			return hook(new JsonControl(store ?? ConfigStore, reference.Name) { Text = reference.Name + ".json", Tag = reference });
		}

		Control hook(Control control)
		{
			if (control == null)
				return null;
			control.Enter += (s, e) => activate(control);
			control.Disposed += (s, e) =>
			{
				if (m_activeControl == control)
					activate(null);
			};
			if (control is Controls.ListControl list)
			{
				list.SelectionChanged += (s, e) => FlagsChanged?.Invoke(this, EventArgs.Empty);
				list.Changed += (s, e) => m_config.SetDirty();
			}
			return control;
		}

		/// <summary>
		/// Names a JSON configuration of the store (a panel's text in layout.xml).
		/// </summary>
		public class JsonConfigReference
		{
			public string Name { get; set; }

			public static JsonConfigReference FromJson(string json)
			{
				return JsonConvert.DeserializeObject<JsonConfigReference>(json);
			}

			public string ToJson(Formatting formatting)
			{
				return JsonConvert.SerializeObject(this, formatting);
			}
		}
	}
}
