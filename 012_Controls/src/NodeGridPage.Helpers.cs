using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using BDConfigTepl;

internal abstract partial class NodeGridPage
{
    /// <summary>
    /// A double-click on a column header goes on as one on the header cell (row -1).
    /// </summary>
    private static void OnHeaderDoubleClick(object sender, MouseEventArgs e)
    {
        DataGridView.HitTestInfo hit = ((DataGridView)sender).HitTest(e.X, e.Y);
        if (hit.Type == DataGridViewHitTestType.ColumnHeader)
            OnCellDoubleClick(sender, new DataGridViewCellEventArgs(hit.ColumnIndex, -1));
    }

    private sealed partial class ComparerCache
    {
        /// <summary>
        /// Whether a standard value is the property's current one.
        /// </summary>
        public bool AreEqual(object first, object second)
        {
            return Equals(first, second);
        }
    }

    private sealed partial class CellEditorState
    {
        /// <summary>
        /// The editing state of a cell, kept in its Tag: made on first use with the property of the
        /// cell's row and column. Null for no cell.
        /// </summary>
        public static CellEditorState ForCell(DataGridViewCell cell)
        {
            if (cell == null)
                return null;
            CellEditorState state = cell.Tag as CellEditorState;
            if (state == null)
            {
                state = new CellEditorState();
                GridRowSource rowSource = GridRowSource.FromGrid(cell.DataGridView);
                if (rowSource != null)
                    state.property = rowSource.GetProperty(cell.RowIndex, cell.OwningColumn.Name);
                cell.Tag = state;
            }
            return state;
        }

        /// <summary>
        /// A value was chosen in the drop-down: the edited row is drawn again with it.
        /// </summary>
        public void Release()
        {
            if (gridView != null)
                gridView.InvalidateRow(rowIndex);
        }
    }

    private sealed partial class GridRowSource
    {
        /// <summary>
        /// The row source a grid keeps in its Tag, or null.
        /// </summary>
        public static GridRowSource FromGrid(object grid)
        {
            return ((DataGridView)grid).Tag as GridRowSource;
        }

        /// <summary>
        /// The public properties of the row's node that a cell can show and take back as text (or
        /// as a check), bound to that node.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(int row)
        {
            var properties = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(nodes[row]))
            {
                if (property.Converter.CanConvertFrom(typeof(string)))
                    properties.Add(new NodeProperty(property, nodes[row]));
            }
            return new PropertyDescriptorCollection(properties.ToArray(), true);
        }

        /// <summary>
        /// The property of this name of the row's node, or null when it has none.
        /// </summary>
        public PropertyDescriptor GetProperty(int row, string name)
        {
            return GetProperties(row)[name];
        }
    }

    /// <summary>
    /// A property of one node: it reads and sets that node whatever component is passed, and a
    /// set reports the change to the node.
    /// </summary>
    private sealed class NodeProperty : PropertyDescriptor
    {
        private readonly PropertyDescriptor property;

        private readonly NodeConfig node;

        public NodeProperty(PropertyDescriptor property, NodeConfig node) : base(property)
        {
            this.property = property;
            this.node = node;
        }

        public override Type ComponentType => property.ComponentType;

        public override bool IsReadOnly => property.IsReadOnly;

        public override Type PropertyType => property.PropertyType;

        public override TypeConverter Converter => property.Converter;

        public override object GetValue(object component)
        {
            return property.GetValue(node);
        }

        /// <summary>
        /// A read-only property (a column fill reaches its cells too) and the same value again
        /// change nothing, so the node is not marked changed.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            if (!property.IsReadOnly && !Equals(property.GetValue(node), value))
                node.InvokeChange(Name, value);
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }

    /// <summary>
    /// Column widths of one page, saved under the page title.
    /// </summary>
    public sealed partial class ColumnLayoutState
    {
        public string GetName() => name;

        private void SetName(string value) => name = value;

        public void Capture(DataGridView grid)
        {
            widths = new int[grid.ColumnCount];
            for (int i = 0; i < widths.Length; i++)
                widths[i] = grid.Columns[i].Width;
        }

        public void Apply(DataGridView grid)
        {
            for (int i = 0; i < Math.Min(widths.Length, grid.ColumnCount); i++)
                grid.Columns[i].Width = widths[i];
        }

        internal void Write(BinaryWriter writer)
        {
            writer.Write(name ?? string.Empty);
            writer.Write(widths.Length);
            foreach (int width in widths)
                writer.Write(width);
        }

        internal static ColumnLayoutState Read(BinaryReader reader)
        {
            var layout = new ColumnLayoutState(reader.ReadString()) { widths = new int[reader.ReadInt32()] };
            for (int i = 0; i < layout.widths.Length; i++)
                layout.widths[i] = reader.ReadInt32();
            return layout;
        }
    }
}
