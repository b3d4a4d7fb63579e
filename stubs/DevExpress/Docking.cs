// Stand-in for DevExpress (DevExpress.XtraBars.Docking): dock panels are WinForms panels docked to the form's edges,
// with a caption.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraBars.Docking
{
	/// <summary>Where a panel docks; the values match System.Windows.Forms.DockStyle (Float = None).</summary>
	public enum DockingStyle
	{
		Float,
		Top,
		Bottom,
		Left,
		Right,
		Fill
	}

	public delegate void DockPanelEventHandler(object sender, DockPanelEventArgs e);

	public class DockPanelEventArgs : EventArgs
	{
		public DockPanelEventArgs(DockPanel panel)
		{
			Panel = panel;
		}

		public DockPanel Panel { get; }
	}

	public class DockPanelCancelEventArgs : CancelEventArgs
	{
		public DockPanelCancelEventArgs(DockPanel panel)
		{
			Panel = panel;
		}

		public DockPanel Panel { get; }
	}

	/// <summary>Keeps the dock panels of a form.</summary>
	public class DockManager : Component, ISupportInitialize
	{
		static readonly ConditionalWeakTable<Control, DockManager> s_managers = new ConditionalWeakTable<Control, DockManager>();
		readonly List<DockPanel> m_panels = new List<DockPanel>();
		ContainerControl m_form;

		public DockManager(IContainer container)
		{
			container.Add(this);
			RootPanels = new NotifyingCollection<DockPanel>(() =>
			{
				foreach (DockPanel panel in RootPanels)
					if (!m_panels.Contains(panel))
						Register(panel);
			});
		}

		/// <summary>The form the panels dock in.</summary>
		public ContainerControl Form
		{
			get { return m_form; }
			set
			{
				m_form = value;
				s_managers.Remove(value);
				s_managers.Add(value, this);
			}
		}

		public NotifyingCollection<DockPanel> RootPanels { get; }

		public List<string> TopZIndexControls { get; } = new List<string>();

		/// <summary>A snapshot of every panel of the manager.</summary>
		public ReadOnlyCollection<DockPanel> Panels
		{
			get { return new List<DockPanel>(m_panels).AsReadOnly(); }
		}

		public event DockPanelEventHandler RegisterDockPanel;

		/// <summary>Adds a panel with an empty ControlContainer, docked to the form.</summary>
		public DockPanel AddPanel(DockingStyle dock)
		{
			DockPanel panel = new DockPanel();
			panel.ID = Guid.NewGuid();
			panel.Controls.Add(new ControlContainer());
			panel.Dock = dock;
			Control.ControlCollection controls = m_form.Controls;
			controls.Add(panel);
			// The form lays out its children from the last to the first: a fill panel goes first, an edge panel
			// after the fill controls.
			int index = 0;
			if (dock != DockingStyle.Fill)
				while (index < controls.Count - 1 && controls[index].Dock == DockStyle.Fill)
					index++;
			controls.SetChildIndex(panel, index);
			Register(panel);
			return panel;
		}

		internal static DockManager ForForm(Control form)
		{
			DockManager manager;
			return form != null && s_managers.TryGetValue(form, out manager) ? manager : null;
		}

		void Register(DockPanel panel)
		{
			m_panels.Add(panel);
			RegisterDockPanel?.Invoke(this, new DockPanelEventArgs(panel));
		}

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}
	}

	/// <summary>A docked panel with a caption (Text).</summary>
	public class DockPanel : Panel
	{
		const int CaptionHeight = 20;
		DockingStyle m_dock;

		public DockPanel()
		{
			SetStyle(ControlStyles.ResizeRedraw, true);
			Padding = new Padding(2, CaptionHeight + 2, 2, 2);
		}

		public Guid ID { get; set; }

		public Size OriginalSize { get; set; }

		public new DockingStyle Dock
		{
			get { return m_dock; }
			set
			{
				m_dock = value;
				base.Dock = (DockStyle)value;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.FillRectangle(SystemBrushes.ActiveCaption, 0, 0, Width, CaptionHeight);
			TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(4, 0, Width - 4, CaptionHeight), SystemColors.ActiveCaptionText,
				TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}
	}

	/// <summary>Fills its dock panel below the caption; the panel's content goes here.</summary>
	public class ControlContainer : Panel
	{
		public ControlContainer()
		{
			base.Dock = DockStyle.Fill;
		}
	}
}
