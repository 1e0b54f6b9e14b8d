using System;

public sealed partial class ProportionalColumnGrid
{
    /// <summary>
    /// Header rows a grouping column spans: one more than the deepest level under it.
    /// </summary>
    private int GroupLevel(GridNode column)
    {
        int rows = 0;
        (column as GridStructure)?.ForEachNode(delegate (GridNode x, int depth)
        {
            rows = Math.Max(rows, depth + 1);
            return false;
        });
        return rows;
    }
}
