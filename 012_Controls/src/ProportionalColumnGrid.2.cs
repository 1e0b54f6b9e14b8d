using System;

public sealed partial class ProportionalColumnGrid
{
    /// <summary>
    /// Header rows a grouping column spans.
    /// </summary>
    private int GroupLevel(GridNode column) => throw new NotImplementedException();
}
