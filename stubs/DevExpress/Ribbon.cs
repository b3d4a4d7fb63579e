// Stand-in for DevExpress (DevExpress.XtraBars.Ribbon): the ribbon is a menu bar (page = top menu, group = section
// with its caption), the status bar a StatusStrip.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars.Ribbon
{
	[Flags]
	public enum RibbonItemStyles
	{
		Default = 0,
		Large = 1,
		SmallWithText = 2,
		SmallWithoutText = 4
	}

	/// <summary>A form with a ribbon and a status bar.</summary>
	public class RibbonForm : XtraForm
	{
		RibbonControl m_ribbon;

		public RibbonControl Ribbon
		{
			get { return m_ribbon; }
			set { m_ribbon = value; MainMenuStrip = value; }
		}

		public RibbonStatusBar StatusBar { get; set; }
	}

	/// <summary>A menu bar: an application button, then one top menu per page.</summary>
	public class RibbonControl : MenuStrip, ISupportInitialize
	{
		readonly ToolStripMenuItem m_appButton = new ToolStripMenuItem();
		DateTime m_lastClick;

		public RibbonControl()
		{
			Pages = new NotifyingCollection<RibbonPage>(Build);
			// Two clicks within the double-click time make a double click (Mono raises no DoubleClick here).
			m_appButton.Click += (s, e) =>
			{
				if ((DateTime.Now - m_lastClick).TotalMilliseconds <= SystemInformation.DoubleClickTime)
					ApplicationButtonDoubleClick?.Invoke(this, e);
				m_lastClick = DateTime.Now;
			};
			Build();
		}

		public BarItemImageOptions ApplicationButtonImageOptions { get; } = new BarItemImageOptions();

		public string ApplicationButtonText { get; set; }

		public BarItem ExpandCollapseItem { get; } = new BarButtonItem();

		public BarItem SearchEditItem { get; } = new BarButtonItem();

		public object Images { get; set; }

		public object LargeImages { get; set; }

		/// <summary>Every bar item of the ribbon (shown only where linked).</summary>
		public new List<BarItem> Items { get; } = new List<BarItem>();

		public int MaxItemId { get; set; }

		/// <summary>Only the width is taken: a designed ribbon height would stretch the menu bar.</summary>
		public new Size Size
		{
			get { return base.Size; }
			set { base.Size = new Size(value.Width, Height); }
		}

		public NotifyingCollection<RibbonPage> Pages { get; }

		public List<RepositoryItem> RepositoryItems { get; } = new List<RepositoryItem>();

		public RibbonStatusBar StatusBar { get; set; }

		public DefaultBoolean TransparentEditorsMode { get; set; }

		public event EventHandler ApplicationButtonDoubleClick;

		void Build()
		{
			base.Items.Clear();
			m_appButton.Image = ApplicationButtonImageOptions.Image;
			m_appButton.Text = ApplicationButtonText;
			m_appButton.Available = m_appButton.Image != null || !string.IsNullOrEmpty(m_appButton.Text);
			base.Items.Add(m_appButton);
			foreach (RibbonPage page in Pages)
				base.Items.Add(page.Menu);
		}

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
			Build();
		}
	}

	/// <summary>A top menu listing its groups' items, each group under its caption.</summary>
	public class RibbonPage
	{
		internal readonly ToolStripMenuItem Menu = new ToolStripMenuItem();

		public RibbonPage()
		{
			Groups = new NotifyingCollection<RibbonPageGroup>(Build);
		}

		public NotifyingCollection<RibbonPageGroup> Groups { get; }

		public string Name { get; set; }

		public string Text
		{
			get { return Menu.Text; }
			set { Menu.Text = value; }
		}

		internal void Build()
		{
			ToolStripItemCollection items = Menu.DropDownItems;
			BarItem.DropViews(items);
			foreach (RibbonPageGroup group in Groups)
			{
				group.Page = this;
				if (items.Count > 0)
					items.Add(new ToolStripSeparator());
				ToolStripLabel caption = new ToolStripLabel(group.Text);
				caption.Font = new Font(caption.Font, FontStyle.Bold);
				caption.ForeColor = SystemColors.HotTrack;
				items.Add(caption);
				group.ItemLinks.Fill(items, false);
			}
		}
	}

	public class RibbonPageGroup
	{
		string m_text;

		public RibbonPageGroup()
		{
			ItemLinks = new BarItemLinkCollection(() => Page?.Build());
		}

		internal RibbonPage Page { get; set; }

		public BarItemLinkCollection ItemLinks { get; }

		public string Name { get; set; }

		public string Text
		{
			get { return m_text; }
			set { m_text = value; Page?.Build(); }
		}
	}

	/// <summary>A status strip showing its linked items; right-aligned items go to the right end.</summary>
	public class RibbonStatusBar : StatusStrip
	{
		public RibbonStatusBar()
		{
			LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
			ItemLinks = new BarItemLinkCollection(Build);
		}

		public BarItemLinkCollection ItemLinks { get; }

		public RibbonControl Ribbon { get; set; }

		void Build()
		{
			BarItem.DropViews(Items);
			ItemLinks.Fill(Items, true);
		}
	}
}
