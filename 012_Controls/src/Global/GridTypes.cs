using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BDConfigTepl;
using PlatformTools.ext;

public interface GridNode
{
    bool IsSeparator { get; }
    string HeaderText { get; }
    GridNode NextColumn();
}

/// <summary>
/// Структура многоуровневых заголовков колонок таблицы.
/// </summary>
public class GridStructure : GridNode
{
    public GridStructure(DataGridView grid) => throw new NotImplementedException();

    public bool IsMerge;
    public bool IsSeparator => throw new NotImplementedException();
    public string HeaderText => throw new NotImplementedException();

    public GridNode NextColumn() => throw new NotImplementedException();
    public void rw(Func<GridNode, int, bool> visitor) => throw new NotImplementedException();
    public void Clear() => throw new NotImplementedException();
}

public class ColumnNode : DataGridViewColumn, GridNode
{
    public int? aeg;
    public bool IsSeparator => throw new NotImplementedException();
    public string HeaderText => throw new NotImplementedException();

    public GridNode NextColumn() => throw new NotImplementedException();
}

public class DataGridViewEx : DataGridView
{
    public int lineWidth;

    public void SetCellComparer(Comparison<DataGridViewCell> comparer) => throw new NotImplementedException();
    public void SuspendHandleCreated() => throw new NotImplementedException();
    public void ResumeHandleCreated() => throw new NotImplementedException();
    public GridStructure GetColumnHeaders() => throw new NotImplementedException();
    public void AdjustColumnsWidth(int width) => throw new NotImplementedException();
}
