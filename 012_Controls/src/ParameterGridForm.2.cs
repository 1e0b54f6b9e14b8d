using System;
using System.Windows.Forms;

public sealed partial class ParameterGridForm
{
    /// <summary>
    /// A header over the grid's columns.
    /// </summary>
    private sealed class ColumnHeader
    {
        public ColumnHeader(GridStructure parent, int level, string text) => throw new NotImplementedException();
    }

    private int dgvSortItem(DataGridViewCell first, DataGridViewCell second) => throw new NotImplementedException();
}
