// Stand-in for DevExpress (DevExpress.XtraBars): bar items shown as ToolStrip items (menu items, buttons, labels).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Svg;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
	/// <summary>
	/// Every link becomes a ToolStrip item via CreateView; the item records these views and
	/// reapplies its Caption, Enabled, Visibility, Hint, Image and Alignment to all live views
	/// whenever those change.
	/// </summary>
	public enum BarItemVisibility
	{
		/// <summary>
		/// Only Always and Never exist here, unlike DevExpress, which also has OnlyInCustomizing
		/// and OnlyInRuntime.
		/// </summary>
		Always,
		Never
	}

	public enum BarItemLinkAlignment
	{
		Default,
		Left,
		Right
	}

	public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

	public class ItemClickEventArgs : EventArgs
	{
		public ItemClickEventArgs(BarItem item, BarItemLink link)
		{
			Item = item;
			Link = link;
		}

		public BarItem Item { get; }

		public BarItemLink Link { get; }
	}

	public class BarItemImageOptions
	{
		public Image Image { get; set; }

		public int ImageIndex { get; set; } = -1;

		public Image LargeImage { get; set; }

		public int LargeImageIndex { get; set; } = -1;

		public SvgImage SvgImage { get; set; }
	}

	/// <summary>One place where an item is shown (page group, status bar, sub menu).</summary>
	public class BarItemLink
	{
		internal BarItemLink(BarItem item, bool beginGroup)
		{
			Item = item;
			BeginGroup = beginGroup;
		}

		public BarItem Item { get; }

		public bool BeginGroup { get; }
	}

	public class BarItemLinkCollection : NotifyingCollection<BarItemLink>
	{
		internal BarItemLinkCollection(Action changed) : base(changed)
		{
		}

		public BarItemLink Add(BarItem item)
		{
			return Add(item, false);
		}

		public BarItemLink Add(BarItem item, bool beginGroup)
		{
			BarItemLink link = new BarItemLink(item, beginGroup);
			Add(link);
			return link;
		}

		/// <summary>Adds a view of every link to items (buttons and labels in a bar, menu items otherwise).</summary>
		internal void Fill(ToolStripItemCollection items, bool inBar)
		{
			foreach (BarItemLink link in this)
			{
				if (link.BeginGroup && items.Count > 0)
					items.Add(new ToolStripSeparator());
				items.Add(link.Item.CreateView(link, inBar));
			}
		}
	}

	/// <summary>A command; every link shows it as a ToolStrip item that follows Caption, Enabled and Visibility.</summary>
	public class BarItem : Component
	{
		readonly List<ToolStripItem> m_views = new List<ToolStripItem>();
		string m_caption;
		bool m_enabled = true;
		BarItemVisibility m_visibility;

		public string Caption
		{
			get { return m_caption; }
			set { m_caption = value; Refresh(); }
		}

		public bool Enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; Refresh(); }
		}

		public BarItemVisibility Visibility
		{
			get { return m_visibility; }
			set { m_visibility = value; Refresh(); }
		}

		public int Id { get; set; }

		public string Name { get; set; }

		public object Tag { get; set; }

		public Guid CategoryGuid { get; set; }

		public string Description { get; set; }

		public string Hint { get; set; }

		public RibbonItemStyles RibbonStyle { get; set; }

		public BarItemLinkAlignment Alignment { get; set; }

		public BarItemImageOptions ImageOptions { get; } = new BarItemImageOptions();

		public event ItemClickEventHandler ItemClick;

		internal ToolStripItem CreateView(BarItemLink link, bool inBar)
		{
			ToolStripItem view = NewView(inBar);
			view.Click += (s, e) => ItemClick?.Invoke(this, new ItemClickEventArgs(this, link));
			m_views.Add(view);
			Apply(view);
			return view;
		}

		internal virtual ToolStripItem NewView(bool inBar)
		{
			return inBar ? new ToolStripButton() : (ToolStripItem)new ToolStripMenuItem();
		}

		/// <summary>
		/// Only ImageOptions.Image is shown; image indexes, large images and SVG images are
		/// ignored, unlike DevExpress, which draws them.
		/// </summary>
		internal virtual void Apply(ToolStripItem view)
		{
			view.Text = Caption;
			view.Image = ImageOptions.Image;
			view.ToolTipText = Hint;
			view.Enabled = Enabled;
			view.Available = Visibility != BarItemVisibility.Never;
			view.Alignment = Alignment == BarItemLinkAlignment.Right ? ToolStripItemAlignment.Right : ToolStripItemAlignment.Left;
		}

		/// <summary>Live views of this item (disposed ones are dropped).</summary>
		internal IEnumerable<ToolStripItem> Views
		{
			get
			{
				m_views.RemoveAll(v => v.IsDisposed);
				return m_views.ToArray();
			}
		}

		protected void Refresh()
		{
			foreach (ToolStripItem view in Views)
				Apply(view);
		}

		/// <summary>Disposes the views in items (and their sub menus) and empties items.</summary>
		internal static void DropViews(ToolStripItemCollection items)
		{
			foreach (ToolStripItem item in items.Cast<ToolStripItem>().ToArray())
			{
				ToolStripDropDownItem dropDown = item as ToolStripDropDownItem;
				if (dropDown != null && dropDown.HasDropDownItems)
					DropViews(dropDown.DropDownItems);
				item.Dispose();
			}
			items.Clear();
		}
	}

	public class BarButtonItem : BarItem
	{
		public PopupMenu DropDownControl { get; set; }
	}

	public class BarButtonGroup : BarItem
	{
	}

	/// <summary>Text shown as a label.</summary>
	public class BarStaticItem : BarItem
	{
		internal override ToolStripItem NewView(bool inBar)
		{
			return inBar ? new ToolStripStatusLabel() : new ToolStripLabel();
		}
	}

	/// <summary>Shows its EditValue (an image, or its text after the caption); ItemPress is raised on a mouse press.</summary>
	public class BarEditItem : BarItem
	{
		object m_editValue;

		public object EditValue
		{
			get { return m_editValue; }
			set { m_editValue = value; Refresh(); }
		}

		/// <summary>
		/// Edit and EditWidth are kept, but no editor is shown, unlike DevExpress, which shows an
		/// in-place editor; EditValue appears only as label text or an image.
		/// </summary>
		public RepositoryItem Edit { get; set; }

		public int EditWidth { get; set; }

		public bool CanOpenEdit { get; set; } = true;

		public event ItemClickEventHandler ItemPress;

		internal override ToolStripItem NewView(bool inBar)
		{
			ToolStripLabel view = inBar ? new ToolStripStatusLabel() : new ToolStripLabel();
			view.MouseDown += (s, e) => ItemPress?.Invoke(this, new ItemClickEventArgs(this, null));
			return view;
		}

		internal override void Apply(ToolStripItem view)
		{
			base.Apply(view);
			Image image = m_editValue as Image;
			if (image != null)
			{
				view.Image = image;
				view.ImageScaling = ToolStripItemImageScaling.None;
			}
			else if (m_editValue != null)
				view.Text = (Caption + " " + m_editValue).Trim();
		}
	}

	/// <summary>A sub menu holding the items added by LinksPersistInfo or AddItem (also at run time).</summary>
	public class BarSubItem : BarItem
	{
		readonly BarItemLinkCollection m_links;

		public BarSubItem()
		{
			m_links = new BarItemLinkCollection(FillViews);
			LinksPersistInfo = new LinksInfo(m_links);
		}

		public LinksInfo LinksPersistInfo { get; }

		public BarItemLink AddItem(BarItem item)
		{
			return m_links.Add(item);
		}

		internal override ToolStripItem NewView(bool inBar)
		{
			ToolStripDropDownItem view = inBar ? new ToolStripDropDownButton() : (ToolStripDropDownItem)new ToolStripMenuItem();
			m_links.Fill(view.DropDownItems, false);
			return view;
		}

		void FillViews()
		{
			foreach (ToolStripDropDownItem view in Views)
			{
				DropViews(view.DropDownItems);
				m_links.Fill(view.DropDownItems, false);
			}
		}
	}

	public class LinkPersistInfo
	{
		public LinkPersistInfo(BarItem item)
		{
			Item = item;
		}

		public BarItem Item { get; }
	}

	public class LinksInfo
	{
		readonly BarItemLinkCollection m_links;

		internal LinksInfo(BarItemLinkCollection links)
		{
			m_links = links;
		}

		public void AddRange(LinkPersistInfo[] infos)
		{
			foreach (LinkPersistInfo info in infos)
				m_links.Add(info.Item);
		}
	}

	/// <summary>Holds the items of a drop-down menu.</summary>
	public class PopupMenu : Component, ISupportInitialize
	{
		public PopupMenu(IContainer container)
		{
			container.Add(this);
			// Changes to these links trigger nothing, so no menu is built from them, unlike
			// DevExpress, where the popup shows its links.
			ItemLinks = new BarItemLinkCollection(() => { });
		}

		public BarItemLinkCollection ItemLinks { get; }

		public string Name { get; set; }

		public RibbonControl Ribbon { get; set; }

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}
	}

	public partial class BarManager : Component
	{
	}

	/// <summary>Place for a bar outside the form's edges (empty without a BarManager).</summary>
	public class StandaloneBarDockControl : Control
	{
		public BarManager Manager { get; set; }
	}
}
