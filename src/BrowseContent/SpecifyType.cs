using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using TaltaTor.BrowseContent.Library;

namespace TaltaTor.BrowseContent
{
    /// <summary>
    /// Type catalogue dialog: the grid's first row filters each column, OK hands back the type
    /// names of the selected rows.
    /// </summary>
    public class SpecifyType : Form
    {
        private const string _kAll = "(all)";

        private readonly DataGridModel m_model;

        private readonly DataGridView m_grid;

        private bool m_filling;

        /// <summary>
        /// Type names of the rows selected when OK was pressed.
        /// </summary>
        public List<string> SelectedTypeNameList { get; private set; }

        public SpecifyType(string p_typeCatalogPath)
        {
            BoForms.Instance.FixDpi();
            m_model = new DataGridModel(p_typeCatalogPath);
            SelectedTypeNameList = new List<string>();
            Name = "SpecifyType";
            Text = "Specify Types";
            ClientSize = new Size(800, 450);

            m_grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect
            };
            // A filter applies as soon as a value is picked, not only when the cell is left.
            m_grid.CurrentCellDirtyStateChanged += (p_sender, p_event) => m_grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
            m_grid.CellValueChanged += Grid_CellValueChanged;

            Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
            okButton.Click += OkButton_Click;
            Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttonPanel.Controls.Add(cancelButton);
            buttonPanel.Controls.Add(okButton);
            Controls.Add(m_grid);
            Controls.Add(buttonPanel);
            AcceptButton = okButton;
            CancelButton = cancelButton;

            FillGrid();
            BoForms.Instance.PlaceForm(this);
        }

        /// <summary>
        /// Shows the model's table: row 0 holds a filter combo box for each column after Type,
        /// the other rows are the types left by the filters.
        /// </summary>
        private void FillGrid()
        {
            DataTable table = m_model.GetDataTable();
            m_filling = true;
            m_grid.Rows.Clear();
            if (m_grid.Columns.Count == 0)
            {
                foreach (DataColumn column in table.Columns)
                {
                    m_grid.Columns[m_grid.Columns.Add(column.ColumnName, column.ColumnName)].SortMode = DataGridViewColumnSortMode.NotSortable;
                }
            }
            // The filter row is built whole, since Mono adds a cell set through Cells[i] instead of
            // replacing the cell there.
            DataGridViewRow filterRow = new DataGridViewRow();
            filterRow.Cells.Add(new DataGridViewTextBoxCell());
            for (int i = 1; i < table.Columns.Count; i++)
            {
                DataGridViewComboBoxCell cell = new DataGridViewComboBoxCell();
                cell.Items.AddRange(m_model.FilterCmbBoxList[i - 1].ToArray());
                cell.Value = table.Rows[0][i];
                filterRow.Cells.Add(cell);
            }
            m_grid.Rows.Add(filterRow);
            m_grid.Rows[0].Frozen = true;
            m_grid.Rows[0].Cells[0].ReadOnly = true;
            for (int i = 1; i < table.Rows.Count; i++)
            {
                m_grid.Rows[m_grid.Rows.Add(table.Rows[i].ItemArray)].ReadOnly = true;
            }
            m_filling = false;
        }

        private void Grid_CellValueChanged(object p_sender, DataGridViewCellEventArgs p_event)
        {
            if (m_filling || p_event.RowIndex != 0 || p_event.ColumnIndex < 1)
            {
                return;
            }
            int column = p_event.ColumnIndex - 1;
            string value = Convert.ToString(m_grid.Rows[0].Cells[p_event.ColumnIndex].Value);
            int index = m_model.FilterCmbBoxList[column].IndexOf(value);
            bool changed = value == _kAll ? m_model.CancelFilter(column, index) : m_model.DoFilter(column, index, value);
            if (changed)
            {
                // The rows are rebuilt once the combo box has finished its edit.
                BeginInvoke(new Action(FillGrid));
            }
        }

        private void OkButton_Click(object p_sender, EventArgs p_event)
        {
            SelectedTypeNameList = new List<string>();
            foreach (DataGridViewRow row in m_grid.Rows)
            {
                if (row.Index > 0 && row.Selected)
                {
                    SelectedTypeNameList.Add(Convert.ToString(row.Cells[0].Value));
                }
            }
        }
    }
}
