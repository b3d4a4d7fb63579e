using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Belveza.Forms;
using Belveza.Ftp4Elo.Configuration.UI.Forms;

namespace Belveza.Ftp4Elo.Configuration.UI.Controls
{
	/// <summary>
	/// A grid of a section's objects, editable in place; New and Edit open a property editor, Delete removes the
	/// selected objects.
	/// </summary>
	public class ListControl : UserControl, IContextControl
	{
		readonly DataGridView m_grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
		readonly BindingSource m_binding = new BindingSource();
		readonly IList m_list;
		readonly Type[] m_newTypes;

		/// <param name="list">The objects shown and changed.</param>
		/// <param name="newTypes">The types New offers (a choice is asked for when there are several).</param>
		public ListControl(IList list, params Type[] newTypes)
		{
			m_list = list;
			m_newTypes = newTypes;
			m_binding.DataSource = list;
			m_grid.DataSource = m_binding;
			// Passwords and lists are left to the property editor.
			m_grid.DataBindingComplete += (s, e) =>
			{
				foreach (DataGridViewColumn col in m_grid.Columns)
					col.Visible = !col.Name.Contains("Password") && (col.ValueType.IsValueType || col.ValueType == typeof(string));
			};
			m_grid.CellValueChanged += (s, e) => Changed?.Invoke(this, EventArgs.Empty);
			m_grid.SelectionChanged += (s, e) => SelectionChanged?.Invoke(this, EventArgs.Empty);
			m_grid.CellDoubleClick += (s, e) => Execute(ContextAction.Edit);
			Controls.Add(m_grid);
		}

		/// <summary>
		/// Raised when objects were added, changed or removed.
		/// </summary>
		public event EventHandler Changed;

		public event EventHandler SelectionChanged;

		/// <summary>
		/// Commits the cell being edited.
		/// </summary>
		public void CloseEditor()
		{
			m_grid.EndEdit();
		}

		/// <summary>
		/// The objects of the selected rows, top down.
		/// </summary>
		public List<object> GetSelectedObjects()
		{
			return m_grid.SelectedRows.Cast<DataGridViewRow>().OrderBy(r => r.Index).Select(r => r.DataBoundItem).ToList();
		}

		public void ReloadObjects()
		{
			m_binding.ResetBindings(false);
		}

		public bool SupportsAction(ContextAction action)
		{
			return action == ContextAction.New || m_grid.SelectedRows.Count > 0;
		}

		public void Execute(ContextAction action)
		{
			CloseEditor();
			List<object> selected = GetSelectedObjects();
			switch (action)
			{
				case ContextAction.New:
					int type = m_newTypes.Length == 1 ? 0 : DialogTools.PromptOptions("New", m_newTypes.Select(t => t.Name).ToArray(), 300, 200);
					object obj = type < 0 ? null : Activator.CreateInstance(m_newTypes[type]);
					if (obj == null || !PropertyEditor.Edit(obj, "New - " + Text))
						return;
					m_list.Add(obj);
					break;
				case ContextAction.Edit:
					if (selected.Count == 0)
						return;
					// The copy is edited, so that Cancel leaves the object as it was.
					object copy = copyOf(selected[0]);
					if (!PropertyEditor.Edit(copy, "Edit - " + Text))
						return;
					m_list[m_list.IndexOf(selected[0])] = copy;
					break;
				case ContextAction.Delete:
					if (selected.Count == 0)
						return;
					foreach (object o in selected)
						m_list.Remove(o);
					break;
			}
			ReloadObjects();
			Changed?.Invoke(this, EventArgs.Empty);
		}

		static object copyOf(object obj)
		{
			XmlSerializer serializer = new XmlSerializer(obj.GetType());
			using (MemoryStream ms = new MemoryStream())
			{
				serializer.Serialize(ms, obj);
				ms.Position = 0;
				return serializer.Deserialize(ms);
			}
		}
	}

	/// <summary>
	/// The import jobs.
	/// </summary>
	public class ImportDirListControl : ListControl
	{
		public ImportDirListControl(ImportDirectories list) : base(list, typeof(ImportDir))
		{
		}
	}

	/// <summary>
	/// The ELO and SAP repositories.
	/// </summary>
	public class RepositoryListControl : ListControl
	{
		public RepositoryListControl(List<RepositoryBase> list) : base(list, typeof(Repository), typeof(SAPRepository))
		{
		}
	}

	/// <summary>
	/// The data sources.
	/// </summary>
	public class DataSourceListControl : ListControl
	{
		public DataSourceListControl(DataSources list) : base(list, typeof(DataSource))
		{
		}
	}
}
