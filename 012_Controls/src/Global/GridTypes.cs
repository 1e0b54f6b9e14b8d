using System;
using System.Collections.Generic;
using System.Windows.Forms;

/// <summary>
/// Узел шапки таблицы: группа заголовков или колонка.
/// </summary>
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
    private readonly List<KeyValuePair<GridNode, int>> nodes = new List<KeyValuePair<GridNode, int>>();

    /// <summary>
    /// The header of the grid's columns, empty at first.
    /// </summary>
    public GridStructure(DataGridView grid)
    {
    }

    public bool IsMerge;

    public bool IsSeparator => false;

    /// <summary>
    /// The whole header has no caption of its own.
    /// </summary>
    public string HeaderText => string.Empty;

    public GridNode NextColumn()
    {
        return null;
    }

    /// <summary>
    /// Adds a node to the header at its level (0 is the top header row).
    /// </summary>
    public void Add(GridNode node, int level)
    {
        this.nodes.Add(new KeyValuePair<GridNode, int>(node, level));
    }

    /// <summary>
    /// Calls the visitor for each node in header order with its level, until it returns true.
    /// </summary>
    public void ForEachNode(Func<GridNode, int, bool> visitor)
    {
        foreach (KeyValuePair<GridNode, int> node in this.nodes)
        {
            if (visitor(node.Key, node.Value))
            {
                return;
            }
        }
    }

    /// <summary>
    /// Empties the header; the grid's columns follow it when the header is rebuilt.
    /// </summary>
    public void Clear()
    {
        this.nodes.Clear();
    }
}

/// <summary>
/// Колонка таблицы в шапке.
/// </summary>
public class ColumnNode : DataGridViewColumn, GridNode
{
    /// <summary>
    /// Extra width added to the column's preferred width, in pixels.
    /// </summary>
    public int? ExtraWidth;

    public bool IsSeparator => false;

    /// <summary>
    /// A column has no other column under it.
    /// </summary>
    public GridNode NextColumn()
    {
        return null;
    }
}
