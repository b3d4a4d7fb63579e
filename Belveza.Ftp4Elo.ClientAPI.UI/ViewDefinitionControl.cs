using System.Data;
using System.Windows.Forms;
using Belveza.Ftp4Elo.Configuration;

namespace Belveza.Ftp4Elo.ClientAPI.UI
{
    /// <summary>
    /// Shows the result table of a view definition as a grid; FocusedRow is the row the user picked.
    /// </summary>
    public class ViewDefinitionControl : DevExpress.XtraEditors.XtraUserControl
    {
        private DataGridView m_grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, MultiSelect = false, AllowUserToAddRows = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells };

        public ViewDefinitionControl()
        {
            Size = new System.Drawing.Size(560, 300);
            Controls.Add(m_grid);
        }

        public ViewDefinition ViewDefinition { get; set; }

        public object DataSource
        {
            get { return m_grid.DataSource; }
            set { m_grid.DataSource = value; }
        }

        public DataRow FocusedRow => (m_grid.CurrentRow?.DataBoundItem as DataRowView)?.Row;
    }
}
