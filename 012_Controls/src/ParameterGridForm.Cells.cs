using System.Windows.Forms;
using Obbelix.Lite.Controls;

public sealed partial class ParameterGridForm
{
    /// <summary>
    /// A header over the grid's columns.
    /// </summary>
    private sealed class ColumnHeader
    {
        /// <summary>
        /// Adds to the header, at the level, a column with this caption whose cells can merge.
        /// </summary>
        public ColumnHeader(GridStructure parent, int level, string text)
        {
            parent.Add(
                new ColumnNode
                {
                    HeaderText = text,
                    CellTemplate = new ExtDataGridViewCell(),
                },
                level);
        }
    }

    /// <summary>
    /// Cells of one node, resource or parameter (their Tag) compare equal; others keep the grid's
    /// order, by row, then by column.
    /// </summary>
    private int CompareCells(DataGridViewCell first, DataGridViewCell second)
    {
        if (first.Tag == second.Tag)
        {
            return 0;
        }

        if (first.RowIndex != second.RowIndex)
        {
            return first.RowIndex.CompareTo(second.RowIndex);
        }

        return first.ColumnIndex.CompareTo(second.ColumnIndex);
    }
}
