using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

internal abstract partial class NodeGridPage
{
    private sealed partial class ComparerCache
    {
        public bool AreEqual(object first, object second) => throw new NotImplementedException();
    }

    private sealed partial class CellEditorState
    {
        public static CellEditorState ForCell(DataGridViewCell cell) => throw new NotImplementedException();
        public void Release() => throw new NotImplementedException();
    }

    private sealed partial class GridRowSource
    {
        public static GridRowSource FromGrid(object grid) => throw new NotImplementedException();
        public PropertyDescriptorCollection GetProperties(int row) => throw new NotImplementedException();
        public PropertyDescriptor GetProperty(int row, string name) => throw new NotImplementedException();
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
