// Stand-in for DevExpress (user controls, panels, buttons, bar manager, grid views): the parts the Exchange viewer uses,
// on System.Windows.Forms. Bars become a MenuStrip, ToolStrips or a StatusStrip in their dock controls; a grid view
// fills its DataGridView with one row per data source item, unbound cells asked from CustomUnboundColumnData.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraEditors
{
	public partial class XtraForm
	{
		/// <summary>
		/// Shows the form as a dialog. Mono destroys a dialog's windows when it closes, and a tree view then forgets
		/// its selected node: the nodes selected at closing are selected again.
		/// </summary>
		public new DialogResult ShowDialog()
		{
			List<TreeView> trees = new List<TreeView>();
			Stack<Control> todo = new Stack<Control>(new[] { this });
			while (todo.Count > 0)
			{
				foreach (Control c in todo.Pop().Controls)
				{
					todo.Push(c);
					if (c is TreeView tv)
						trees.Add(tv);
				}
			}
			TreeNode[] selected = new TreeNode[trees.Count];
			// Unlike the plain WinForms dialog in DevExpress, this captures each tree's
			// SelectedNode when FormClosed fires and puts it back after the dialog returns; trees
			// and nodes are matched by index, so the two arrays must stay in the order of the walk
			// above.
			FormClosedEventHandler keep = (s, e) => selected = trees.Select(t => t.SelectedNode).ToArray();
			FormClosed += keep;
			DialogResult result = base.ShowDialog();
			FormClosed -= keep;
			for (int i = 0; i < trees.Count; i++)
				trees[i].SelectedNode = selected[i];
			return result;
		}
	}

	/// <summary>A plain UserControl.</summary>
	public class XtraUserControl : UserControl
	{
	}

	public class SplitterControl : Splitter
	{
	}

	public class PanelControl : Panel, ISupportInitialize
	{
		BorderStyles m_borderStyle;

		public new BorderStyles BorderStyle
		{
			get { return m_borderStyle; }
			// Every style but NoBorder is drawn here as a single plain line, unlike DevExpress,
			// which paints the border from the chosen style and skin.
			set { m_borderStyle = value; base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle; }
		}

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}
	}

	public enum ImageLocation
	{
		Default,
		MiddleCenter
	}

	public class SimpleButton : Button
	{
		public ImageLocation ImageLocation
		{
			get { return ImageAlign == ContentAlignment.MiddleCenter ? ImageLocation.MiddleCenter : ImageLocation.Default; }
			set { ImageAlign = value == ImageLocation.MiddleCenter ? ContentAlignment.MiddleCenter : ContentAlignment.MiddleLeft; }
		}
	}

	/// <summary>A label that sizes itself to its text.</summary>
	public class LabelControl : Label
	{
		public LabelControl()
		{
			AutoSize = true;
		}
	}
}

namespace DevExpress.XtraEditors.Controls
{
	public enum ButtonPredefines
	{
		Combo
	}

	public class EditorButton
	{
		public EditorButton(ButtonPredefines kind)
		{
			Kind = kind;
		}

		public ButtonPredefines Kind { get; }
	}

	/// <summary>A value shown as the image ImageIndex of the editor's SmallImages.</summary>
	public class ImageComboBoxItem
	{
		public ImageComboBoxItem(string description, object value, int imageIndex)
		{
			Description = description;
			Value = value;
			ImageIndex = imageIndex;
		}

		public string Description { get; }

		public object Value { get; }

		public int ImageIndex { get; }
	}

	public enum ExceptionMode
	{
		DisplayError,
		Ignore
	}

	public delegate void InvalidValueExceptionEventHandler(object sender, InvalidValueExceptionEventArgs e);

	public class InvalidValueExceptionEventArgs : EventArgs
	{
		public InvalidValueExceptionEventArgs(Exception exception)
		{
			Exception = exception;
		}

		public Exception Exception { get; }

		public ExceptionMode ExceptionMode { get; set; }
	}
}

namespace DevExpress.XtraEditors.Repository
{
	public class RepositoryItemImageComboBox : RepositoryItem
	{
		public bool AutoHeight { get; set; }

		public List<EditorButton> Buttons { get; } = new List<EditorButton>();

		public FormatInfo DisplayFormat { get; } = new FormatInfo();

		public FormatInfo EditFormat { get; } = new FormatInfo();

		public List<ImageComboBoxItem> Items { get; } = new List<ImageComboBoxItem>();

		/// <summary>An ImageList with the items' images.</summary>
		public object SmallImages { get; set; }

		/// <summary>The image of the item holding value, or null.</summary>
		internal Image GetImage(object value)
		{
			ImageComboBoxItem item = Items.FirstOrDefault(i => Equals(i.Value, value));
			ImageList images = SmallImages as ImageList;
			return item != null && images != null && item.ImageIndex >= 0 && item.ImageIndex < images.Images.Count ? images.Images[item.ImageIndex] : null;
		}
	}
}

namespace DevExpress.Utils
{
	public enum FormatType
	{
		None,
		Custom
	}

	public class FormatInfo
	{
		public FormatType FormatType { get; set; }
	}

	public enum HorzAlignment
	{
		Default,
		Far
	}

	public class AppearanceOptions
	{
		public bool UseBackColor { get; set; }

		public bool UseFont { get; set; }

		public bool UseForeColor { get; set; }

		public bool UseTextOptions { get; set; }
	}

	public class TextOptions
	{
		public HorzAlignment HAlignment { get; set; }
	}

	/// <summary>Colours, font and alignment; each is applied only when its Options flag is set.</summary>
	public class AppearanceObject
	{
		public Color BackColor { get; set; }

		public Color ForeColor { get; set; }

		public Font Font { get; set; }

		public AppearanceOptions Options { get; } = new AppearanceOptions();

		public TextOptions TextOptions { get; } = new TextOptions();
	}

	/// <summary>Mouse arguments whose Handled keeps the control from acting on the event.</summary>
	public class DXMouseEventArgs : MouseEventArgs
	{
		public DXMouseEventArgs(MouseEventArgs e) : base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
		{
		}

		public bool Handled { get; set; }

		public static DXMouseEventArgs GetMouseArgs(MouseEventArgs e)
		{
			return e as DXMouseEventArgs ?? new DXMouseEventArgs(e);
		}
	}
}

namespace DevExpress.Data
{
	public enum UnboundColumnType
	{
		Bound,
		Integer,
		DateTime,
		String
	}
}

namespace DevExpress.XtraBars
{
	public enum BarDockStyle
	{
		None,
		Left,
		Top,
		Right,
		Bottom
	}

	public enum BarCanDockStyle
	{
		All,
		Bottom
	}

	public class BarOptions
	{
		public bool MultiLine { get; set; }

		public bool UseWholeRow { get; set; }

		public bool AllowQuickCustomization { get; set; } = true;

		public bool DrawDragBorder { get; set; } = true;
	}

	/// <summary>A row of item links docked at one edge of the manager's form.</summary>
	public class Bar
	{
		internal readonly BarItemLinkCollection m_links = new BarItemLinkCollection(() => { });

		public Bar()
		{
			LinksPersistInfo = new LinksInfo(m_links);
		}

		public string BarName { get; set; }

		public int DockCol { get; set; }

		public int DockRow { get; set; }

		public BarDockStyle DockStyle { get; set; }

		public BarCanDockStyle CanDockStyle { get; set; }

		public LinksInfo LinksPersistInfo { get; }

		public BarOptions OptionsBar { get; } = new BarOptions();

		public string Text { get; set; }
	}

	/// <summary>An edge of the form holding the bars docked there.</summary>
	public class BarDockControl : Panel
	{
		public BarManager Manager { get; set; }
	}

	/// <summary>At EndInit shows each bar in the dock control at its edge: the main menu as a MenuStrip, the status bar as a StatusStrip.</summary>
	public partial class BarManager : ISupportInitialize
	{
		public BarManager(IContainer container)
		{
			container.Add(this);
		}

		public List<Bar> Bars { get; } = new List<Bar>();

		public List<BarDockControl> DockControls { get; } = new List<BarDockControl>();

		public List<BarItem> Items { get; } = new List<BarItem>();

		public Control Form { get; set; }

		public Bar MainMenu { get; set; }

		public Bar StatusBar { get; set; }

		public int MaxItemId { get; set; }

		void ISupportInitialize.BeginInit()
		{
		}

		/// <summary>
		/// The strips are built only once, here: bars or links added after EndInit never show, and
		/// DockRow, DockCol and OptionsBar are ignored, unlike DevExpress, which orders bars by
		/// DockRow and DockCol and shows later changes.
		/// </summary>
		void ISupportInitialize.EndInit()
		{
			foreach (Bar bar in Bars)
			{
				ToolStrip strip = bar == MainMenu ? new MenuStrip() : bar == StatusBar ? new StatusStrip() : new ToolStrip();
				strip.Text = bar.Text;
				bar.m_links.Fill(strip.Items, bar != MainMenu);
				Control dock = DockControls.FirstOrDefault(d => d.Dock.ToString() == bar.DockStyle.ToString());
				strip.Dock = dock != null ? DockStyle.Fill : bar.DockStyle == BarDockStyle.Bottom ? DockStyle.Bottom : DockStyle.Top;
				(dock ?? Form).Controls.Add(strip);
			}
		}
	}
}

namespace DevExpress.XtraGrid
{
	public enum FormatConditionEnum
	{
		None,
		Expression
	}

	/// <summary>Applies Appearance to Column's cells (all cells without a column) of rows meeting "[field] = value".</summary>
	public class StyleFormatCondition
	{
		public AppearanceObject Appearance { get; } = new AppearanceObject();

		public GridColumn Column { get; set; }

		public FormatConditionEnum Condition { get; set; }

		public string Expression { get; set; }

		internal bool Matches(Dictionary<string, object> values)
		{
			Match m = Regex.Match(Expression ?? "", @"^\s*\[(\w+)\]\s*=\s*'?([^']*)'?\s*$");
			return Condition == FormatConditionEnum.Expression && m.Success && values.TryGetValue(m.Groups[1].Value, out object v) && Convert.ToString(v) == m.Groups[2].Value;
		}
	}

	public class NavigatorButton
	{
		public bool Visible { get; set; } = true;
	}

	/// <summary>The navigator's buttons (the stand-in grid shows no navigator).</summary>
	public class NavigatorButtons
	{
		public NavigatorButton Append { get; } = new NavigatorButton();
		public NavigatorButton CancelEdit { get; } = new NavigatorButton();
		public NavigatorButton Edit { get; } = new NavigatorButton();
		public NavigatorButton EndEdit { get; } = new NavigatorButton();
		public NavigatorButton First { get; } = new NavigatorButton();
		public NavigatorButton Last { get; } = new NavigatorButton();
		public NavigatorButton Remove { get; } = new NavigatorButton();
	}

	public class GridEmbeddedNavigator
	{
		public NavigatorButtons Buttons { get; } = new NavigatorButtons();
	}

	/// <summary>With a GridView as MainView, the view fills the grid from DataSource and gets its mouse and focus events.</summary>
	public partial class GridControl
	{
		BaseView m_mainView;
		object m_dataSource;
		int m_focusedRow = -1;

		public BaseView MainView
		{
			get { return m_mainView; }
			set { m_mainView = value; value.GridControl = this; }
		}

		public GridEmbeddedNavigator EmbeddedNavigator { get; } = new GridEmbeddedNavigator();

		public List<RepositoryItem> RepositoryItems { get; } = new List<RepositoryItem>();

		public List<BaseView> ViewCollection { get; } = new List<BaseView>();

		public new object DataSource
		{
			get { return m_dataSource; }
			set
			{
				m_dataSource = value;
				if (m_mainView is Views.Grid.GridView view)
					view.Fill();
				else
					base.DataSource = value;
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			DXMouseEventArgs dx = new DXMouseEventArgs(e);
			(m_mainView as Views.Grid.GridView)?.RaiseMouse(dx, false);
			if (!dx.Handled)
				base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			DXMouseEventArgs dx = new DXMouseEventArgs(e);
			(m_mainView as Views.Grid.GridView)?.RaiseMouse(dx, true);
			if (!dx.Handled)
				base.OnMouseMove(e);
		}

		protected override void OnCurrentCellChanged(EventArgs e)
		{
			base.OnCurrentCellChanged(e);
			int prev = m_focusedRow;
			m_focusedRow = CurrentCell?.RowIndex ?? -1;
			if (prev != m_focusedRow)
				(m_mainView as Views.Grid.GridView)?.RaiseFocusedRowChanged(new FocusedRowChangedEventArgs(prev, m_focusedRow));
		}

		protected override void OnDataError(bool displayErrorDialogIfNoHandler, DataGridViewDataErrorEventArgs e)
		{
			InvalidValueExceptionEventArgs args = new InvalidValueExceptionEventArgs(e.Exception);
			(m_mainView as Views.Grid.GridView)?.RaiseInvalidValue(args);
			// ExceptionMode starts as DisplayError, so unless a handler sets Ignore, the
			// DataGridView throws the exception; DevExpress shows an error message for
			// DisplayError instead of throwing.
			e.ThrowException = args.ExceptionMode != ExceptionMode.Ignore;
		}
	}
}

namespace DevExpress.XtraGrid.Columns
{
	public class OptionsColumn
	{
		public bool AllowEdit { get; set; } = true;

		public bool AllowSize { get; set; } = true;

		public bool FixedWidth { get; set; }

		public bool ShowCaption { get; set; } = true;
	}

	/// <summary>A column of a grid view: the row value it shows is the property FieldName, or with an UnboundType the view's unbound value.</summary>
	public class GridColumn
	{
		public string Caption { get; set; }

		public string FieldName { get; set; }

		public bool Visible { get; set; }

		public string Name { get; set; }

		public int Width { get; set; } = 75;

		public int MinWidth { get; set; }

		public RepositoryItem ColumnEdit { get; set; }

		public OptionsColumn OptionsColumn { get; } = new OptionsColumn();

		public UnboundColumnType UnboundType { get; set; }

		public AppearanceObject AppearanceCell { get; } = new AppearanceObject();

		public FormatInfo DisplayFormat { get; } = new FormatInfo();
	}
}

namespace DevExpress.XtraGrid.Views.Base
{
	public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

	public class FocusedRowChangedEventArgs : EventArgs
	{
		public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle)
		{
			PrevFocusedRowHandle = prevFocusedRowHandle;
			FocusedRowHandle = focusedRowHandle;
		}

		public int PrevFocusedRowHandle { get; }

		public int FocusedRowHandle { get; }
	}

	public delegate void InvalidRowExceptionEventHandler(object sender, InvalidRowExceptionEventArgs e);

	/// <summary>A row's values were refused (the stand-in's read-only rows never are).</summary>
	public class InvalidRowExceptionEventArgs : EventArgs
	{
		public ExceptionMode ExceptionMode { get; set; }
	}

	public delegate void CustomColumnDataEventHandler(object sender, CustomColumnDataEventArgs e);

	public class CustomColumnDataEventArgs : EventArgs
	{
		internal CustomColumnDataEventArgs(GridColumn column, int listSourceRowIndex, object row)
		{
			Column = column;
			ListSourceRowIndex = listSourceRowIndex;
			Row = row;
		}

		public GridColumn Column { get; }

		public int ListSourceRowIndex { get; }

		public object Row { get; }

		/// <summary>
		/// This is always a read, because the stub's grid is read-only and never hands a handler an
		/// edited unbound value; DevExpress also raises the event with IsSetData true to store an
		/// edit.
		/// </summary>
		public bool IsGetData { get { return true; } }

		public bool IsSetData { get { return false; } }

		public object Value { get; set; }
	}
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
	public class GridHitInfo
	{
		public Point HitPoint { get; internal set; }

		/// <summary>The row under the point, or -1.</summary>
		public int RowHandle { get; internal set; }
	}
}

namespace DevExpress.XtraGrid.Views.Grid
{
	public class GridViewAppearances
	{
		public AppearanceObject FocusedRow { get; } = new AppearanceObject();

		public AppearanceObject HideSelectionRow { get; } = new AppearanceObject();

		public AppearanceObject SelectedRow { get; } = new AppearanceObject();
	}

	public class GridOptionsMenu
	{
		public bool EnableFooterMenu { get; set; } = true;
	}

	public class GridOptionsSelection
	{
		public bool EnableAppearanceFocusedCell { get; set; } = true;

		public bool MultiSelect { get; set; }
	}

	public partial class GridOptionsView
	{
		public bool ShowGroupPanel { get; set; } = true;

		public DefaultBoolean ShowVerticalLines { get; set; } = DefaultBoolean.Default;
	}

	public partial class GridColumnCollection : List<GridColumn>
	{
	}

	/// <summary>Shows the rows of its grid's data source (a list); a row handle is the row's index in that list.</summary>
	public partial class GridView : BaseView, ISupportInitialize
	{
		static readonly Image s_noImage = new Bitmap(1, 1);
		IList m_rows = new object[0];

		public string Name { get; set; }

		public GridColumnCollection Columns { get; } = new GridColumnCollection();

		public GridViewAppearances Appearance { get; } = new GridViewAppearances();

		public List<StyleFormatCondition> FormatConditions { get; } = new List<StyleFormatCondition>();

		public int FooterPanelHeight { get; set; }

		public GridOptionsMenu OptionsMenu { get; } = new GridOptionsMenu();

		public GridOptionsSelection OptionsSelection { get; } = new GridOptionsSelection();

		public GridOptionsView OptionsView { get; } = new GridOptionsView();

		public event FocusedRowChangedEventHandler FocusedRowChanged;

		public event InvalidRowExceptionEventHandler InvalidRowException;

		public event CustomColumnDataEventHandler CustomUnboundColumnData;

		public event InvalidValueExceptionEventHandler InvalidValueException;

		public event MouseEventHandler MouseDown;

		public event MouseEventHandler MouseMove;

		/// <summary>The visible columns in display order.</summary>
		protected virtual IEnumerable<GridColumn> DisplayColumns
		{
			get { return Columns.Where(c => c.Visible); }
		}

		/// <summary>Rebuilds the grid's columns and rows from the view's columns and the grid's data source.</summary>
		internal void Fill()
		{
			GridControl g = GridControl;
			GridColumn[] cols = DisplayColumns.ToArray();
			g.AutoGenerateColumns = false;
			g.AllowUserToAddRows = false;
			// Every cell is read-only here, whatever OptionsColumn.AllowEdit says, unlike
			// DevExpress, where a column can be edited unless AllowEdit is false.
			g.ReadOnly = true;
			g.RowHeadersVisible = false;
			g.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			g.MultiSelect = OptionsSelection.MultiSelect;
			g.ColumnHeadersVisible = cols.Any(c => c.OptionsColumn.ShowCaption);
			g.CellBorderStyle = OptionsView.ShowVerticalLines == DefaultBoolean.False ? DataGridViewCellBorderStyle.SingleHorizontal : DataGridViewCellBorderStyle.Single;
			// Only the SelectedRow back colour is applied; the FocusedRow and HideSelectionRow
			// appearances are ignored, unlike DevExpress.
			if (Appearance.SelectedRow.Options.UseBackColor)
				g.DefaultCellStyle.SelectionBackColor = Appearance.SelectedRow.BackColor;
			g.Rows.Clear();
			g.Columns.Clear();
			foreach (GridColumn c in cols)
			{
				DataGridViewColumn dc = c.ColumnEdit is RepositoryItemImageComboBox ? new DataGridViewImageColumn() : (DataGridViewColumn)new DataGridViewTextBoxColumn();
				dc.Name = c.FieldName;
				dc.HeaderText = c.OptionsColumn.ShowCaption ? c.Caption : "";
				dc.MinimumWidth = Math.Max(2, c.MinWidth);
				dc.Width = Math.Max(dc.MinimumWidth, c.Width);
				dc.AutoSizeMode = c.OptionsColumn.FixedWidth ? DataGridViewAutoSizeColumnMode.None : DataGridViewAutoSizeColumnMode.Fill;
				dc.FillWeight = Math.Max(1, c.Width);
				dc.Resizable = c.OptionsColumn.AllowSize ? DataGridViewTriState.True : DataGridViewTriState.False;
				dc.DefaultCellStyle.NullValue = "";
				if (c.UnboundType == UnboundColumnType.DateTime)
					dc.DefaultCellStyle.Format = "d";
				if (c.AppearanceCell.Options.UseForeColor)
					dc.DefaultCellStyle.ForeColor = c.AppearanceCell.ForeColor;
				if (c.AppearanceCell.Options.UseTextOptions && c.AppearanceCell.TextOptions.HAlignment == HorzAlignment.Far)
					dc.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
				g.Columns.Add(dc);
			}
			// The rows are copied once, so later changes to the list show only when DataSource is
			// set again, unlike DevExpress, which follows an IBindingList's changes.
			m_rows = g.DataSource as IList ?? new object[0];
			for (int i = 0; i < m_rows.Count; i++)
			{
				object row = m_rows[i];
				Dictionary<string, object> values = cols.ToDictionary(c => c.FieldName, c => GetValue(c, i, row));
				// An image combo column shows only the item's image, or a blank 1×1 bitmap when no
				// item or image matches, never its Description; DevExpress draws the image with
				// the description beside it.
				DataGridViewRow r = g.Rows[g.Rows.Add(cols.Select(c => c.ColumnEdit is RepositoryItemImageComboBox ic ? ic.GetImage(values[c.FieldName]) ?? s_noImage : values[c.FieldName]).ToArray())];
				// Only a condition's Font is applied, and only for a "[field] = value" expression
				// compared as text; DevExpress evaluates full criteria and also applies the
				// colours.
				foreach (StyleFormatCondition fc in FormatConditions.Where(f => f.Appearance.Options.UseFont && f.Matches(values)))
				{
					foreach (DataGridViewCell cell in r.Cells.Cast<DataGridViewCell>().Where(cell => fc.Column == null || cell.OwningColumn.Name == fc.Column.FieldName))
						cell.Style.Font = fc.Appearance.Font;
				}
			}
		}

		object GetValue(GridColumn column, int index, object row)
		{
			if (column.UnboundType == UnboundColumnType.Bound)
				return TypeDescriptor.GetProperties(row)[column.FieldName]?.GetValue(row);
			CustomColumnDataEventArgs e = new CustomColumnDataEventArgs(column, index, row);
			CustomUnboundColumnData?.Invoke(this, e);
			return e.Value;
		}

		/// <summary>The data source item of the row, or null.</summary>
		public object GetRow(int rowHandle)
		{
			return rowHandle >= 0 && rowHandle < m_rows.Count ? m_rows[rowHandle] : null;
		}

		public int[] GetSelectedRows()
		{
			return GridControl.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).OrderBy(i => i).ToArray();
		}

		public GridHitInfo CalcHitInfo(Point pt)
		{
			DataGridView.HitTestInfo hit = GridControl.HitTest(pt.X, pt.Y);
			return new GridHitInfo { HitPoint = pt, RowHandle = hit.Type == DataGridViewHitTestType.Cell ? hit.RowIndex : -1 };
		}

		internal void RaiseMouse(MouseEventArgs e, bool move)
		{
			(move ? MouseMove : MouseDown)?.Invoke(this, e);
		}

		internal void RaiseFocusedRowChanged(FocusedRowChangedEventArgs e)
		{
			FocusedRowChanged?.Invoke(this, e);
		}

		internal void RaiseInvalidValue(InvalidValueExceptionEventArgs e)
		{
			InvalidValueException?.Invoke(this, e);
		}

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}
	}
}

namespace DevExpress.XtraGrid.Views.BandedGrid
{
	public class OptionsBand
	{
		public bool ShowCaption { get; set; } = true;
	}

	/// <summary>A group of columns shown side by side.</summary>
	public class GridBand
	{
		public string Caption { get; set; }

		public List<BandedGridColumn> Columns { get; } = new List<BandedGridColumn>();

		public string Name { get; set; }

		public OptionsBand OptionsBand { get; } = new OptionsBand();

		public int VisibleIndex { get; set; }

		public int Width { get; set; }

		/// <summary>Sets the band's width (the grid's fill columns take the room).</summary>
		public void Resize(int width)
		{
			Width = width;
		}
	}

	public class BandedGridColumn : GridColumn
	{
		public int RowIndex { get; set; }
	}

	/// <summary>Shows the bands' columns, band by band, on one line per row.</summary>
	public class AdvBandedGridView : Grid.GridView
	{
		public List<GridBand> Bands { get; } = new List<GridBand>();

		protected override IEnumerable<GridColumn> DisplayColumns
		{
			get { return Bands.OrderBy(b => b.VisibleIndex).SelectMany(b => b.Columns).Where(c => c.Visible); }
		}
	}
}
