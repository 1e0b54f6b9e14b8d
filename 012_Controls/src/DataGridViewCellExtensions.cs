/*
 * Extension methods that read and write a grid cell's merge mode by treating the cell as the
 * extended cell type and using its Merge property.
 */
using Obbelix.Lite.Controls;

using im = Obbelix.Lite.Controls;
using wf = System.Windows.Forms;

public static class DataGridViewCellExtensions
{
    public static ExtDataGridViewCellMergeMode GetMergeMode(this wf::DataGridViewCell cell)
    {
        return (cell as im::ExtDataGridViewCell).Merge;
    }

    public static void SetMergeMode(this wf::DataGridViewCell cell, ExtDataGridViewCellMergeMode mode)
    {
        (cell as im::ExtDataGridViewCell).Merge = mode;
    }
}
