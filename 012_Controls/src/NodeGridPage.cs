/*
 * Shows an array of NodeConfig items in a virtual-mode DataGridView, one row per node and one
 * column per property, and reads and writes cells through property descriptors instead of data
 * binding. BuildControl creates or reuses the grid and hooks the cell handlers, Commit fills it
 * through PopulateGrid, and OnRelease saves the column layout under the page title before
 * unhooking and disposing the grid. The handlers are static; they reach the page and its nodes
 * through a GridRowSource kept in grid.Tag. A per-cell CellEditorState carries the property and a
 * combo box editor between begin-edit, value-push and end-edit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using BDConfigTepl;
using PlatformTools.ext;

/// <summary>
/// Base for pages that carry a title and an image; subclasses report whether the view is read-only
/// and whether it uses the grid layout.
/// </summary>
public abstract class ConfigPageBase
{
    private string title;

    private Image image;

    public abstract bool IsReadOnlyView();

    public abstract bool UsesGridLayout();

    protected ConfigPageBase(string title, Image image)
    {
        // A null, empty or whitespace title throws; the image may be null.
        if (string.IsNullOrWhiteSpace(title))
            throw new ArgumentException(StringLookup.Get(-1511620478));

        SetTitle(title);
        SetImage(image);
    }

    private void SetTitle(string value)
    {
        title = value;
    }

    public string GetTitle()
    {
        return title;
    }

    private void SetImage(Image value)
    {
        image = value;
    }

    public Image GetImage()
    {
        return image;
    }
}

internal abstract partial class NodeGridPage : NodeEditorBase
{
    /// <summary>
    /// Null after OnRelease until BuildControl sets it again.
    /// </summary>
    private DataGridView grid;

    /// <summary>
    /// Set by BuildControl, but PopulateGrid shows the nodes returned by LoadNodes.
    /// </summary>
    protected NodeConfig[] nodes;

    protected abstract NodeConfig[] LoadNodes();

    /// <summary>
    /// Locked rows drop pushed values and never get the drop-down editor.
    /// </summary>
    protected abstract bool IsLocked(NodeConfig node);

    public NodeGridPage(string title, Image image) : base(title, image)
    {
    }

    /// <summary>
    /// Used by OnCellPainting to center header text and end it with an ellipsis when the column is
    /// too narrow.
    /// </summary>
    private static readonly StringFormat headerFormat = new StringFormat
    {
        Alignment = StringAlignment.Center,
        LineAlignment = StringAlignment.Center,
        Trimming = StringTrimming.EllipsisCharacter
    };

    private void PopulateGrid()
    {
        NodeConfig[] nodeConfigs = LoadNodes();
        GridRowSource rowSource = new GridRowSource
        {
            nodes = nodeConfigs,
            owner = this
        };
        // The static handlers get the row source back from grid.Tag through
        // GridRowSource.FromGrid.
        grid.Tag = rowSource;
        grid.DataSource = nodeConfigs;
        // With no nodes the method returns before any column is added, so OnRelease later saves no
        // layout.
        if (nodeConfigs.Length == 0) return;
        DataGridViewColumn dataGridViewColumn = new DataGridViewTextBoxColumn
        {
            DataPropertyName = "InputReadOnly",
            Name = "FormReadOnly",
            HeaderText = "Lbl1",
            ReadOnly = true
        };
        grid.Columns.Add(dataGridViewColumn);
        // Columns come from the first node's properties. Other rows look up a property by column
        // name, and a row lacking it shows "InvalidValue".
        foreach (PropertyDescriptor propertyDescriptor in rowSource.GetProperties(0)) // проходит по каждому свойству
        {
            if (propertyDescriptor.PropertyType == typeof(bool) ||
                propertyDescriptor.Converter is BooleanConverter) // если bool - CheckBoxColumn иначе - TextBoxColumn
                dataGridViewColumn = new DataGridViewCheckBoxColumn();
            else
                dataGridViewColumn = new DataGridViewTextBoxColumn();

            // No DataPropertyName: a column bound to the data source would read and write the
            // nodes past the cell handlers below, and so past the lock of a row.
            dataGridViewColumn.Name = propertyDescriptor.Name;
            dataGridViewColumn.ReadOnly = false;
            dataGridViewColumn.HeaderText = propertyDescriptor.DisplayName;
            grid.Columns.Add(dataGridViewColumn);
        }

        // Only the first saved layout whose name equals the page title is applied.
        foreach (ColumnLayoutState layout in GridStateRegistry.entries)
        {
            if (layout.GetName() != GetTitle()) continue;
            layout.Apply(grid);
            return;
        }
    }

    /// <summary>
    /// Header positions, where an index is -1, give null.
    /// </summary>
    private static DataGridViewCell GetCell(object sender, DataGridViewCellEventArgs e)
    {
        DataGridViewCell result;
        if (e.ColumnIndex < 0 || e.RowIndex < 0) // при e.ColumnIndex||e.RowIndex== -1
            result = null;
        else result = ((DataGridView)sender)[e.ColumnIndex, e.RowIndex];
        return result;
    }

    private static void OnCellDoubleClick(object sender, DataGridViewCellEventArgs e)
    {
        // Only a header double-click (row -1) acts, and it fills the whole column.
        if (e.RowIndex != -1) return;
        DataGridView dataGridView = (DataGridView)sender;
        DataGridViewColumn dataGridViewColumn = dataGridView.Columns[e.ColumnIndex];
        if (dataGridView.Rows.Count <= 0 || dataGridViewColumn.ReadOnly) return;
        if (dataGridViewColumn is DataGridViewCheckBoxColumn)
        {
            int checkedCount = 0;
            int rowCount = 0;
            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                object value = row.Cells[e.ColumnIndex].Value;
                if (value != null && (bool)value)
                {
                    checkedCount++;
                }

                rowCount++;
            }

            // Majority toggle: with 5 rows and 2 checked, 2 <= 5/2 sets every row checked; with 3
            // checked, every row is cleared. A null value counts as unchecked.
            bool newValue = checkedCount <= rowCount / 2;
            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                // Each write is wrapped in begin and end edit calls, so the cell's editor state is
                // set up and torn down as for a user edit. A cell that throws is skipped, and the
                // remaining rows still get the value.
                OnCellBeginEdit(dataGridView, new DataGridViewCellCancelEventArgs(e.ColumnIndex, row.Index));
                try
                {
                    row.Cells[e.ColumnIndex].Value = newValue;
                }
                catch
                {
                }

                OnCellEndEdit(dataGridView, new DataGridViewCellEventArgs(e.ColumnIndex, row.Index));
            }

            return;
        }

        if (dataGridViewColumn is DataGridViewTextBoxColumn)
        {
            // Row 0's value is copied into every row.
            object firstValue = dataGridView[e.ColumnIndex, 0].Value;
            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                OnCellBeginEdit(dataGridView, new DataGridViewCellCancelEventArgs(e.ColumnIndex, row.Index));
                try
                {
                    row.Cells[e.ColumnIndex].Value = firstValue;
                }
                catch
                {
                }

                OnCellEndEdit(dataGridView, new DataGridViewCellEventArgs(e.ColumnIndex, row.Index));
            }
        }
    }

    private static void OnCellClick(object sender, DataGridViewCellEventArgs e)
    {
        // A click on a data cell starts editing at once.
        if (GetCell(sender, e) != null) ((DataGridView)sender).BeginEdit(false);
    }

    private static void OnCellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
    {
        GridRowSource rowSource = GridRowSource.FromGrid(sender);
        // The cell is left as is when a value was already supplied, there is no row source, or the
        // row lies outside the node array.
        if (e.Value != null || rowSource == null || e.RowIndex < 0 || e.RowIndex >= rowSource.nodes.Length) return;

        if (e.ColumnIndex == 0)
        {
            e.Value = rowSource.nodes[e.RowIndex].DisplayName; // отображает название элемента
            return;
        }

        DataGridView dataGridView = (DataGridView)sender; // датагрид на который был произведён клик
        // Column names are property descriptor names, so the lookup is by the column's Name.
        PropertyDescriptor prop = rowSource.GetProperty(e.RowIndex, dataGridView.Columns[e.ColumnIndex].Name);
        if (prop == null)
        {
            e.Value = "InvalidValue";
            return;
        }

        CellEditorState.ForCell(dataGridView[e.ColumnIndex, e.RowIndex]);
        // A read-only property makes the cell read-only; OnCellPainting draws such cells in gray
        // and OnCellBeginEdit gives them no drop-down.
        dataGridView[e.ColumnIndex, e.RowIndex].ReadOnly = prop.IsReadOnly;
        if (prop.PropertyType == typeof(bool) || prop.Converter is BooleanConverter)
        {
            e.Value = prop.GetValue(null);
            return;
        }

        // Non-bool values are shown as strings from the property's converter in the current
        // culture.
        e.Value = prop.Converter.ConvertTo(null, CultureInfo.CurrentCulture, prop.GetValue(rowSource.nodes[e.RowIndex]),
            typeof(string));
    }

    private static void OnCellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
    {
        CellEditorState state;
        DataGridView dataGridView = (DataGridView)sender;
        DataGridViewCell cell = dataGridView[e.ColumnIndex, e.RowIndex];
        state = CellEditorState.ForCell(cell);
        GridRowSource rowSource = GridRowSource.FromGrid(sender);
        if (state == null || rowSource == null)
        {
            return;
        }

        state.property = rowSource.GetProperty(e.RowIndex, dataGridView.Columns[e.ColumnIndex].Name);
        if (state.property == null) return;
        // The drop-down is used only for an editable, unlocked, non-bool property whose converter
        // offers an exclusive list of standard values. Every other cell keeps the grid's own
        // editor.
        if (!state.property.Converter.GetStandardValuesSupported() ||
            !state.property.Converter.GetStandardValuesExclusive() ||
            cell.ReadOnly ||
            state.property.PropertyType == typeof(bool) ||
            state.property.Converter is BooleanConverter ||
            rowSource.owner.IsLocked(rowSource.nodes[e.RowIndex]))
        {
            return;
        }

        state.gridView = dataGridView;
        state.rowIndex = e.RowIndex;
        // One combo box per state, created on first use and reused afterwards; its Tag points back
        // to the state for the selection handler.
        if (state.editor == null)
        {
            state.editor = new ComboBox();
            state.editor.Tag = state;
            state.editor.SelectedIndexChanged += OnEditorSelectedIndexChanged;
        }

        // The equality delegate is built once and kept in a static field.
        Func<object, object, bool> matches = ComparerCache.comparer ??
                                             (ComparerCache.comparer = ComparerCache.instance.AreEqual);
        state.editor.Items.Clear();
        object currentValue = state.property.GetValue(null);
        // Items are the standard values as strings, in converter order; the last one equal to the
        // current value becomes the selection.
        foreach (object standardValue in state.property.Converter.GetStandardValues())
        {
            state.editor.Items.Add(state.property.Converter.ConvertTo(null, CultureInfo.CurrentCulture, standardValue,
                typeof(string)));
            if (matches(standardValue, currentValue))
            {
                state.editor.SelectedIndex = state.editor.Items.Count - 1;
            }
        }

        dataGridView.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
        state.editor.Dock = DockStyle.Fill;
        // Docked in the grid's editing panel, the box covers the cell being edited.
        dataGridView.EditingPanel.Controls.Add(state.editor);
    }

    private static void OnEditorSelectedIndexChanged(object sender, EventArgs e)
    {
        ComboBox comboBox = (ComboBox)sender;
        CellEditorState state = (CellEditorState)comboBox.Tag;
        // The selected index maps back to the standard value at the same position. This holds only
        // because the items were added in GetStandardValues order.
        state.property.SetValue(null,
            new ArrayList(state.property.Converter.GetStandardValues())[comboBox.SelectedIndex]);
        state.Release();
    }

    private static void OnCellEndEdit(object sender, DataGridViewCellEventArgs e)
    {
        DataGridView dataGridView = (DataGridView)sender;
        CellEditorState state = CellEditorState.ForCell(GetCell(sender, e));
        if (state == null || state.editor == null)
        {
            return;
        }

        // Removes the box from the editing panel; the box itself stays in the state for reuse.
        dataGridView.EditingPanel.Controls.Remove(state.editor);
        state.Release();
    }

    private static void OnCellValuePushed(object sender, DataGridViewCellValueEventArgs e)
    {
        DataGridView dataGridView = (DataGridView)sender;
        GridRowSource rowSource = GridRowSource.FromGrid(sender);
        CellEditorState state = CellEditorState.ForCell(dataGridView[e.ColumnIndex, e.RowIndex]);
        // With no editor state, or with a locked row, the edit is dropped without writing.
        if (state == null || rowSource.owner.IsLocked(rowSource.nodes[e.RowIndex]))
        {
            return;
        }

        // Checkbox values are stored as given; other values go through ConvertFrom on the entered
        // text.
        if (state.property.PropertyType == typeof(bool) || state.property.Converter is BooleanConverter)
        {
            state.property.SetValue(null, e.Value);
            return;
        }

        state.property.SetValue(null, state.property.Converter.ConvertFrom(e.Value));
    }

    private static void OnCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
    {
        if (e.ColumnIndex < 0) return;
        DataGridView dataGridView = (DataGridView)sender;
        if (e.RowIndex < 0)
        {
            SolidBrush textBrush = new SolidBrush(dataGridView.ColumnHeadersDefaultCellStyle.ForeColor);
            SolidBrush backBrush = new SolidBrush(dataGridView.ColumnHeadersDefaultCellStyle.BackColor);
            e.Graphics.FillRectangle(backBrush, e.CellBounds);
            Border3DSide sides = Border3DSide.All;
            // Columns after the first omit their left edge, so neighbouring headers do not draw a
            // doubled line.
            if (e.ColumnIndex > 0)
            {
                sides &= ~Border3DSide.Left;
            }

            ControlPaint.DrawBorder3D(e.Graphics, e.CellBounds, Border3DStyle.Flat, sides);
            e.Graphics.DrawString(e.Value.ToString(), dataGridView.ColumnHeadersDefaultCellStyle.Font, textBrush,
                e.CellBounds, headerFormat);
            textBrush.Dispose();
            backBrush.Dispose();
            // Marks the header as painted, so the grid skips its default drawing.
            e.Handled = true;
            return;
        }

        // Even rows get the normal tab brush color, and the selection color is set to match it.
        if (e.RowIndex % 2 == 0)
        {
            e.CellStyle.BackColor = ExtTabControl.BrushNormal.Color;
            e.CellStyle.SelectionBackColor = e.CellStyle.BackColor;
        }

        if (e.ColumnIndex > 0)
        {
            // Read-only data cells are grayed; column 0 keeps its color.
            e.CellStyle.ForeColor = dataGridView[e.ColumnIndex, e.RowIndex].ReadOnly ? Color.Gray : e.CellStyle.ForeColor;
            e.CellStyle.SelectionForeColor = e.CellStyle.ForeColor;
        }
    }

    public override bool IsReadOnlyView()
    {
        return false;
    }

    public override bool UsesGridLayout()
    {
        return true;
    }

    public override Control BuildControl(Control control, ViewContext context, NodeConfig[] configs)
    {
        nodes = configs;
        // A passed-in DataGridView is reused with its columns cleared; for anything else a new
        // grid is built.
        grid = control as DataGridView;
        if (grid == null)
        {
            // Virtual mode routes every cell read and write through CellValueNeeded and
            // CellValuePushed.
            grid = new DataGridView
            {
                ReadOnly = false,
                VirtualMode = true,
                Dock = DockStyle.Fill,
                RowHeadersVisible = false,
                AutoGenerateColumns = false,
                AllowUserToResizeRows = false,
                BorderStyle = BorderStyle.None,
                Font = new Font(StringLookup.Get(-1511592733), 8f, FontStyle.Regular),
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize
            };
            grid.ColumnHeadersDefaultCellStyle.Font = new Font(grid.ColumnHeadersDefaultCellStyle.Font, FontStyle.Bold);
            // Selection colors are set equal to the normal colors, which hides the default
            // highlight.
            grid.DefaultCellStyle.SelectionForeColor = grid.DefaultCellStyle.ForeColor;
            grid.DefaultCellStyle.SelectionBackColor = grid.DefaultCellStyle.BackColor;
            grid.CellValueNeeded += OnCellValueNeeded;
            grid.CellBeginEdit += OnCellBeginEdit;
            grid.CellEndEdit += OnCellEndEdit;
            grid.CellValuePushed += OnCellValuePushed;
            grid.CellClick += OnCellClick;
            grid.CellPainting += OnCellPainting;
            // Mono raises CellDoubleClick for data cells only, so a header double-click is taken
            // from the mouse (OnHeaderDoubleClick).
            grid.MouseDoubleClick += OnHeaderDoubleClick;
        }
        else
        {
            grid.Columns.Clear();
        }

        return grid;
    }

    public override void Commit()
    {
        // When called off the UI thread, the fill is marshaled with Invoke, which blocks until it
        // finishes.
        if (grid.InvokeRequired)
        {
            grid.Invoke(new Action(PopulateGrid));
            return;
        }

        PopulateGrid();
    }

    public override void OnDeactivate()
    {
        // The grid's empty area takes the parent's background color.
        grid.BackgroundColor = grid.Parent.BackColor;
    }

    public override void OnRelease()
    {
        if (grid == null) return;
        // Layouts are kept per page title: the first entry with this title is overwritten,
        // otherwise a new entry is added. GridStateRegistry.Write can persist them.
        if (grid.ColumnCount > 0)
        {
            ColumnLayoutState layout = null;
            foreach (ColumnLayoutState entry in GridStateRegistry.entries)
            {
                if (entry.GetName() == GetTitle())
                {
                    layout = entry;
                    break;
                }
            }

            if (layout == null)
            {
                layout = new ColumnLayoutState(GetTitle());
                GridStateRegistry.entries.Add(layout);
            }

            layout.Capture(grid);
        }

        // Every handler attached in BuildControl is detached before the grid is disposed and the
        // field is cleared.
        grid.CellValueNeeded -= OnCellValueNeeded;
        grid.CellBeginEdit -= OnCellBeginEdit;
        grid.CellEndEdit -= OnCellEndEdit;
        grid.CellValuePushed -= OnCellValuePushed;
        grid.CellClick -= OnCellClick;
        grid.CellPainting -= OnCellPainting;
        grid.MouseDoubleClick -= OnHeaderDoubleClick;
        grid.Dispose();
        grid = null;
    }

    [Serializable]
    private sealed partial class ComparerCache
    {
        /// <summary>
        /// Filled lazily by OnCellBeginEdit from instance.AreEqual.
        /// </summary>
        public static Func<object, object, bool> comparer;

        public static readonly ComparerCache instance = new ComparerCache();
    }

    private sealed partial class CellEditorState
    {
        /// <summary>
        /// Drop-down editor, reused across edits of this cell.
        /// </summary>
        public ComboBox editor;

        public int rowIndex;

        public DataGridView gridView;

        /// <summary>
        /// Property edited in this cell. Set by OnCellBeginEdit and used when a value is pushed or
        /// picked.
        /// </summary>
        public PropertyDescriptor property;
    }

    public static class GridStateRegistry
    {
        /// <summary>
        /// Shared by all pages; entries are matched by page title.
        /// </summary>
        internal static readonly List<ColumnLayoutState> entries = new List<ColumnLayoutState>();

        /// <summary>
        /// Replaces the entries with those written by Write.
        /// </summary>
        public static void Read(System.IO.BinaryReader reader)
        {
            entries.Clear();
            // The format is an Int32 count followed by that many entries; a count of zero or less
            // leaves the list empty.
            for (int count = reader.ReadInt32(); count > 0; count--)
                entries.Add(ColumnLayoutState.Read(reader));
        }

        public static void Write(System.IO.BinaryWriter writer)
        {
            writer.Write(entries.Count);
            foreach (ColumnLayoutState layout in entries)
                layout.Write(writer);
        }
    }

    private sealed partial class GridRowSource
    {
        /// <summary>
        /// Row i shows nodes[i].
        /// </summary>
        public NodeConfig[] nodes;

        /// <summary>
        /// Page whose IsLocked decides, row by row, whether edits are accepted.
        /// </summary>
        public NodeGridPage owner;
    }

    public sealed partial class ColumnLayoutState
    {
        /// <summary>
        /// Column widths saved for one page, identified by name, which is the page title.
        /// </summary>
        private int[] widths;

        private string name;

        public ColumnLayoutState(string name = null)
        {
            SetName(name);
        }
    }
}
