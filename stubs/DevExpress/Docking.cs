// Stand-in for DevExpress (DevExpress.XtraBars.Docking): dock panels are WinForms panels docked to the form's edges,
// with a caption, a close box and a draggable inner edge.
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

	public delegate void DockPanelCancelEventHandler(object sender, DockPanelCancelEventArgs e);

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

		public event DockPanelCancelEventHandler ClosingPanel;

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

		internal void ClosePanel(DockPanel panel)
		{
			DockPanelCancelEventArgs e = new DockPanelCancelEventArgs(panel);
			ClosingPanel?.Invoke(this, e);
			if (e.Cancel)
				return;
			m_panels.Remove(panel);
			RootPanels.Remove(panel);
			panel.Dispose();
		}

		void Register(DockPanel panel)
		{
			panel.Manager = this;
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

	/// <summary>A docked panel with a caption (Text) and a close box; its inner edge can be dragged to resize it.</summary>
	public class DockPanel : Panel
	{
		const int CaptionHeight = 20;
		const int Edge = 6;
		DockingStyle m_dock;
		bool m_resizing;

		public DockPanel()
		{
			SetStyle(ControlStyles.ResizeRedraw, true);
			Padding = new Padding(2, CaptionHeight + 2, 2, 2);
		}

		internal DockManager Manager { get; set; }

		public Guid ID { get; set; }

		public Size OriginalSize { get; set; }

		public new DockingStyle Dock
		{
			get { return m_dock; }
			set
			{
				m_dock = value;
				base.Dock = (DockStyle)value;
				Padding = new Padding(value == DockingStyle.Right ? Edge : 2, CaptionHeight + 2 + (value == DockingStyle.Bottom ? Edge : 0),
					value == DockingStyle.Left ? Edge : 2, value == DockingStyle.Top ? Edge : 2);
			}
		}

		Rectangle CloseBox
		{
			get { return new Rectangle(Width - CaptionHeight, 0, CaptionHeight, CaptionHeight); }
		}

		bool OnEdge(Point p)
		{
			switch (m_dock)
			{
				case DockingStyle.Left: return p.X >= Width - Edge;
				case DockingStyle.Right: return p.X < Edge;
				case DockingStyle.Top: return p.Y >= Height - Edge;
				case DockingStyle.Bottom: return p.Y < Edge;
			}
			return false;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.FillRectangle(SystemBrushes.ActiveCaption, 0, 0, Width, CaptionHeight);
			TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(4, 0, Width - CaptionHeight - 4, CaptionHeight), SystemColors.ActiveCaptionText,
				TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
			TextRenderer.DrawText(e.Graphics, "×", Font, CloseBox, SystemColors.ActiveCaptionText,
				TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			if (CloseBox.Contains(e.Location))
				Manager?.ClosePanel(this);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			m_resizing = OnEdge(e.Location);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (!m_resizing)
			{
				bool horizontal = m_dock == DockingStyle.Left || m_dock == DockingStyle.Right;
				Cursor = OnEdge(e.Location) ? (horizontal ? Cursors.VSplit : Cursors.HSplit) : Cursors.Default;
				return;
			}
			switch (m_dock)
			{
				case DockingStyle.Left: Width = Math.Max(CaptionHeight, e.X); break;
				case DockingStyle.Right: Width = Math.Max(CaptionHeight, Width - e.X); break;
				case DockingStyle.Top: Height = Math.Max(CaptionHeight, e.Y); break;
				case DockingStyle.Bottom: Height = Math.Max(CaptionHeight, Height - e.Y); break;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			m_resizing = false;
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
