// Stand-in for DevExpress (DevExpress.XtraGrid): the grid is a DataGridView, its view edits the grid's cells.
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid
{
	public partial class GridControl : DataGridView
	{
		BaseView m_focusedView;

		/// <summary>The view the user works in.</summary>
		public BaseView FocusedView
		{
			get { return m_focusedView ?? (m_focusedView = new BaseView { GridControl = this }); }
		}
	}
}

namespace DevExpress.XtraGrid.Views.Base
{
	public class BaseView
	{
		public GridControl GridControl { get; set; }

		/// <summary>True while a cell editor is open.</summary>
		public bool IsEditing
		{
			get { return GridControl != null && GridControl.IsCurrentCellInEditMode; }
		}

		/// <summary>Commits the open cell editor.</summary>
		public void CloseEditor()
		{
			GridControl?.EndEdit();
		}
	}
}
