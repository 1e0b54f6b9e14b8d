// Stand-in: the part of ObjectListView (BrightIdeasSoftware) the program uses, written on the
// WinForms ListView.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    /// <summary>
    /// A row of the list, made on demand for its model object.
    /// </summary>
    public class OLVListItem : ListViewItem
    {
        public OLVListItem(object rowObject)
        {
            RowObject = rowObject;
        }

        public object RowObject { get; }
    }

    /// <summary>
    /// Start or end of a cell edit. On start NewValue is the text the editor shows; on finish it is
    /// the edited text, or still the start value when the edit was cancelled.
    /// </summary>
    public class CellEditEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
        public OLVListItem ListViewItem { get; set; }
        public object NewValue { get; set; }
    }

    public delegate void CellEditEventHandler(object sender, CellEditEventArgs e);

    /// <summary>
    /// Draws part of a row; the view sets RowObject and ListItem before each row.
    /// </summary>
    public class BaseRenderer
    {
        public object RowObject { get; set; }
        public OLVListItem ListItem { get; set; }

        /// <summary>
        /// The item's text colour, or the view's when the item has none.
        /// </summary>
        public virtual Color GetForegroundColor()
        {
            if (ListItem == null) return SystemColors.WindowText;
            if (ListItem.ForeColor.IsEmpty && ListItem.ListView != null) return ListItem.ListView.ForeColor;
            return ListItem.ForeColor;
        }
    }

    /// <summary>
    /// A virtual list in Details view with one full-width column, whose rows are model objects.
    /// </summary>
    public class ObjectListView : ListView, ISupportInitialize
    {
        public event CellEditEventHandler CellEditStarting;
        public event CellEditEventHandler CellEditFinishing;
        /// <summary>Raised after the rows were replaced.</summary>
        public event EventHandler ItemsChanged;
        /// <summary>Raised once, when idle, after the selection changed.</summary>
        public event EventHandler SelectionChanged;

        private readonly List<object> objects = new List<object>();
        private readonly Dictionary<object, int> indices = new Dictionary<object, int>();
        private bool selectionPending;
        private TextBox editor;
        private CellEditEventArgs editArgs;

        public ObjectListView()
        {
            View = View.Details;
            VirtualMode = true;
            OwnerDraw = true;
            FullRowSelect = true;
            HideSelection = false;
            HeaderStyle = ColumnHeaderStyle.None;
            Columns.Add(new ColumnHeader());
            FitColumn();
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }

        /// <summary>Text for an empty list; kept, but not drawn by this stand-in.</summary>
        public string EmptyListMsg { get; set; }

        /// <summary>
        /// The selected model when exactly one row is selected, else null; setting selects only it.
        /// </summary>
        public object SelectedObject
        {
            get => SelectedIndices.Count == 1 ? GetModelObject(SelectedIndices[0]) : null;
            set => SelectObjects(value == null ? new object[0] : new[] { value });
        }

        /// <summary>
        /// The models of the selected rows, in row order.
        /// </summary>
        public IList SelectedObjects
        {
            get
            {
                var list = new ArrayList();
                foreach (int i in SortedSelection())
                    if (i < objects.Count) list.Add(objects[i]);
                return list;
            }
            set => SelectObjects(value);
        }

        /// <summary>
        /// Selects exactly the rows of these models; models without a row are skipped.
        /// </summary>
        public void SelectObjects(IList objects)
        {
            var wanted = new List<int>();
            if (objects != null)
                foreach (object model in objects)
                {
                    int i = IndexOf(model);
                    if (i >= 0 && !wanted.Contains(i)) wanted.Add(i);
                }
            wanted.Sort();
            List<int> current = SortedSelection();
            if (current.Count == wanted.Count && !current.Exists(i => !wanted.Contains(i))) return;
            SelectedIndices.Clear();
            foreach (int i in wanted) SelectedIndices.Add(i);
        }

        /// <summary>The model of a row, or null outside the list.</summary>
        public object GetModelObject(int index) =>
            index >= 0 && index < objects.Count ? objects[index] : null;

        /// <summary>The row of a model, or -1.</summary>
        public int IndexOf(object model) =>
            model != null && indices.TryGetValue(model, out int i) ? i : -1;

        public int GetItemCount() => objects.Count;

        /// <summary>Redraws the row of a model.</summary>
        public void RefreshObject(object model)
        {
            int i = IndexOf(model);
            if (i >= 0 && IsHandleCreated) Invalidate(GetItemRect(i));
        }

        /// <summary>There is no hot tracking here, so this only repaints.</summary>
        public void ClearHotItem() => Invalidate();

        /// <summary>
        /// Replaces the rows, keeping the selected models selected.
        /// </summary>
        protected void SetRowObjects(IEnumerable<object> models)
        {
            FinishCellEdit(true);
            IList selected = SelectedObjects;
            objects.Clear();
            indices.Clear();
            foreach (object model in models)
            {
                if (model != null && !indices.ContainsKey(model)) indices.Add(model, objects.Count);
                objects.Add(model);
            }
            if (VirtualListSize != objects.Count) VirtualListSize = objects.Count;
            SelectObjects(selected);
            FitColumn();
            Invalidate();
            ItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Makes the item of a row; derived views fill in text and image.
        /// </summary>
        protected virtual OLVListItem MakeItem(int index)
        {
            object model = GetModelObject(index);
            return new OLVListItem(model) { Text = model?.ToString() ?? string.Empty };
        }

        /// <summary>Where the cell editor of a row goes.</summary>
        protected virtual Rectangle GetEditBounds(int index) => GetItemRect(index);

        protected override void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs e)
        {
            e.Item = MakeItem(e.ItemIndex);
            base.OnRetrieveVirtualItem(e);
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e) => e.DrawDefault = true;

        protected override void OnDrawItem(DrawListViewItemEventArgs e) => e.DrawDefault = true;

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e) => e.DrawDefault = false;

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            QueueSelectionChanged();
        }

        protected override void OnVirtualItemsSelectionRangeChanged(ListViewVirtualItemsSelectionRangeChangedEventArgs e)
        {
            base.OnVirtualItemsSelectionRangeChanged(e);
            QueueSelectionChanged();
        }

        protected override void OnClientSizeChanged(EventArgs e)
        {
            base.OnClientSizeChanged(e);
            FitColumn();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            FitColumn();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F2 && SelectedIndices.Count > 0)
            {
                StartCellEdit(SelectedIndices[0]);
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) FinishCellEdit(true);
            base.Dispose(disposing);
        }

        /// <summary>
        /// Asks CellEditStarting, then puts a text box over the row.
        /// </summary>
        private void StartCellEdit(int index)
        {
            FinishCellEdit(false);
            var item = Items[index] as OLVListItem;
            if (item == null) return;
            var args = new CellEditEventArgs { ListViewItem = item, NewValue = item.Text };
            CellEditStarting?.Invoke(this, args);
            if (args.Cancel) return;
            editArgs = args;
            editor = new TextBox { Bounds = GetEditBounds(index), Text = Convert.ToString(args.NewValue) };
            editor.KeyDown += (s, k) =>
            {
                if (k.KeyCode == Keys.Enter || k.KeyCode == Keys.Escape)
                {
                    FinishCellEdit(k.KeyCode == Keys.Escape);
                    k.Handled = k.SuppressKeyPress = true;
                }
            };
            editor.LostFocus += (s, k) => FinishCellEdit(false);
            Controls.Add(editor);
            editor.Focus();
            editor.SelectAll();
        }

        /// <summary>
        /// Removes the editor and raises CellEditFinishing; a cancelled edit keeps the start value.
        /// </summary>
        private void FinishCellEdit(bool cancel)
        {
            TextBox box = editor;
            if (box == null) return;
            editor = null;
            CellEditEventArgs args = editArgs;
            editArgs = null;
            args.Cancel = cancel;
            if (!cancel) args.NewValue = box.Text;
            Controls.Remove(box);
            box.Dispose();
            CellEditFinishing?.Invoke(this, args);
            if (!IsDisposed && !Disposing) Focus();
        }

        private List<int> SortedSelection()
        {
            var list = new List<int>();
            foreach (int i in SelectedIndices) list.Add(i);
            list.Sort();
            return list;
        }

        private void QueueSelectionChanged()
        {
            if (!IsHandleCreated)
            {
                SelectionChanged?.Invoke(this, EventArgs.Empty);
                return;
            }
            if (selectionPending) return;
            selectionPending = true;
            BeginInvoke((Action)(() =>
            {
                selectionPending = false;
                if (!IsDisposed) SelectionChanged?.Invoke(this, EventArgs.Empty);
            }));
        }

        /// <summary>
        /// Stretches the single column over the client width, less a scroll bar when the rows
        /// need one.
        /// </summary>
        private void FitColumn()
        {
            if (Columns.Count == 0) return;
            int width = ClientSize.Width;
            if (objects.Count > 0 && IsHandleCreated && GetItemRect(0).Height * objects.Count > ClientSize.Height)
                width -= SystemInformation.VerticalScrollBarWidth;
            width = Math.Max(width, 20);
            if (Columns[0].Width != width) Columns[0].Width = width;
        }
    }

    /// <summary>
    /// An ObjectListView showing the visible branches of TreeModel, indented by level, with an
    /// expansion glyph drawn by the tree renderer when OwnerDraw is on.
    /// </summary>
    public class TreeListView : ObjectListView
    {
        /// <summary>
        /// A node of the tree: its model, its children in insertion order, and whether they show.
        /// </summary>
        public class Branch
        {
            internal Branch Parent;
            internal readonly List<Branch> Children = new List<Branch>();

            /// <summary>The trunk is 0, its children 1, and so on.</summary>
            public int Level => Parent == null ? 0 : Parent.Level + 1;
            public bool IsExpanded { get; set; }
            public object Model { get; set; }
        }

        /// <summary>
        /// The branches under a trunk, and the list of those that are visible.
        /// </summary>
        public class Tree
        {
            public Branch trunk = new Branch { IsExpanded = true };

            internal readonly List<Branch> Rows = new List<Branch>();
            /// <summary>
            /// Removed branches by model, so a model added again gets its old branch and subtree
            /// back.
            /// </summary>
            private readonly ConditionalWeakTable<object, Branch> removed = new ConditionalWeakTable<object, Branch>();

            /// <summary>Adds a branch for the model as the last child of parent (the trunk if null).</summary>
            public Branch AddBranch(Branch parent, object model)
            {
                if (model == null || !removed.TryGetValue(model, out Branch branch))
                    branch = new Branch { Model = model };
                else
                    removed.Remove(model);
                branch.Parent = parent ?? trunk;
                branch.Parent.Children.Add(branch);
                return branch;
            }

            /// <summary>
            /// Takes the branch, with its subtree, out of its parent, and returns that parent.
            /// </summary>
            public Branch RemoveBranch(Branch branch)
            {
                if (branch?.Parent == null) return branch;
                Branch parent = branch.Parent;
                branch.Parent.Children.Remove(branch);
                branch.Parent = null;
                if (branch.Model != null)
                {
                    removed.Remove(branch.Model);
                    removed.Add(branch.Model, branch);
                }
                return parent;
            }

            /// <summary>
            /// Lists the trunk's children and, below each expanded branch, its children.
            /// </summary>
            public void RebuildList()
            {
                Rows.Clear();
                AddRows(trunk);
            }

            private void AddRows(Branch branch)
            {
                foreach (Branch child in branch.Children)
                {
                    Rows.Add(child);
                    if (child.IsExpanded) AddRows(child);
                }
            }
        }

        /// <summary>
        /// Draws the expansion glyph of the tree column and gives the text colour.
        /// </summary>
        public class TreeRenderer : BaseRenderer
        {
            private Branch branch;

            /// <summary>
            /// A plus or minus box when the row's branch has children, else nothing.
            /// </summary>
            protected virtual void DrawExpansionGlyphManual(Graphics g, Rectangle r, bool isExpanded)
            {
                if (branch == null || branch.Children.Count == 0) return;
                var box = new Rectangle(r.X + (r.Width - 9) / 2, r.Y + (r.Height - 9) / 2, 8, 8);
                g.FillRectangle(Brushes.White, box);
                g.DrawRectangle(Pens.Gray, box);
                int midY = box.Y + 4, midX = box.X + 4;
                g.DrawLine(Pens.Black, box.X + 2, midY, box.Right - 2, midY);
                if (!isExpanded) g.DrawLine(Pens.Black, midX, box.Y + 2, midX, box.Bottom - 2);
            }

            internal void DrawGlyph(Graphics g, Rectangle r, Branch row)
            {
                branch = row;
                DrawExpansionGlyphManual(g, r, row.IsExpanded);
                branch = null;
            }
        }

        /// <summary>Width of one level of indentation, and of the glyph.</summary>
        private const int Indent = 16;

        public event EventHandler Expanding;
        public event EventHandler Collapsing;
        public event EventHandler Expanded;
        public event EventHandler Collapsed;

        public Tree TreeModel;

        private List<Branch> rows = new List<Branch>();
        private TreeRenderer renderer;

        public TreeListView()
        {
            TreeModel = new Tree();
        }

        public bool IsExpanded(object model) => FindBranch(model)?.IsExpanded ?? false;

        /// <summary>Shows the children of the model's branch.</summary>
        public void Expand(object model)
        {
            Branch branch = FindBranch(model);
            if (branch == null || branch.IsExpanded) return;
            Expanding?.Invoke(this, EventArgs.Empty);
            branch.IsExpanded = true;
            TreeModel.RebuildList();
            UpdateVirtualListSize();
            Expanded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Hides the children of the model's branch.</summary>
        public void Collapse(object model)
        {
            Branch branch = FindBranch(model);
            if (branch == null || !branch.IsExpanded) return;
            Collapsing?.Invoke(this, EventArgs.Empty);
            branch.IsExpanded = false;
            TreeModel.RebuildList();
            UpdateVirtualListSize();
            Collapsed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shows the rows TreeModel.RebuildList last listed.
        /// </summary>
        public void UpdateVirtualListSize()
        {
            rows = TreeModel == null ? new List<Branch>() : new List<Branch>(TreeModel.Rows);
            SetRowObjects(rows.ConvertAll(b => b.Model));
        }

        /// <summary>Makes the renderer of the tree column, on first use.</summary>
        protected virtual TreeRenderer CreateTreeRenderer() => new TreeRenderer();

        protected override OLVListItem MakeItem(int index)
        {
            OLVListItem item = base.MakeItem(index);
            if (index >= 0 && index < rows.Count) item.IndentCount = rows[index].Level - 1;
            return item;
        }

        protected override Rectangle GetEditBounds(int index)
        {
            Rectangle r = base.GetEditBounds(index);
            int left = TextLeft(r, rows[index]) - r.X;
            return new Rectangle(r.X + left, r.Y, Math.Max(r.Width - left, 20), r.Height);
        }

        /// <summary>
        /// Draws the whole row: background, glyph, image and text.
        /// </summary>
        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            e.DrawDefault = false;
            if (e.ItemIndex < 0 || e.ItemIndex >= rows.Count) return;
            Branch branch = rows[e.ItemIndex];
            OLVListItem item = e.Item as OLVListItem ?? MakeItem(e.ItemIndex);
            TreeRenderer tr = renderer ?? (renderer = CreateTreeRenderer());
            tr.RowObject = branch.Model;
            tr.ListItem = item;

            Graphics g = e.Graphics;
            Rectangle r = e.Bounds;
            bool selected = SelectedIndices.Contains(e.ItemIndex);
            Color back = !selected ? BackColor : Focused ? SystemColors.Highlight : SystemColors.Control;
            using (var brush = new SolidBrush(back)) g.FillRectangle(brush, r);

            var glyph = new Rectangle(r.X + (branch.Level - 1) * Indent, r.Y, Indent, r.Height);
            tr.DrawGlyph(g, glyph, branch);

            int x = glyph.Right;
            int image = ImageOf(item);
            if (image >= 0)
            {
                Size size = SmallImageList.ImageSize;
                SmallImageList.Draw(g, x, r.Y + (r.Height - size.Height) / 2, image);
            }
            x = TextLeft(r, branch);
            Color fore = selected && Focused ? SystemColors.HighlightText : tr.GetForegroundColor();
            TextRenderer.DrawText(g, item.Text, item.Font ?? Font, new Rectangle(x, r.Y, Math.Max(r.Right - x, 0), r.Height), fore,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
        }

        /// <summary>A click on the glyph expands or collapses the row.</summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (OwnerDraw && e.Button == MouseButtons.Left && e.Clicks == 1)
            {
                int i = RowAt(e.Location);
                if (i >= 0)
                {
                    Rectangle r = GetItemRect(i);
                    int left = r.X + (rows[i].Level - 1) * Indent;
                    if (e.X >= left && e.X < left + Indent) Toggle(rows[i].Model);
                }
            }
            base.OnMouseDown(e);
        }

        /// <summary>A double click off the glyph expands or collapses the row.</summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            int i = RowAt(e.Location);
            if (i >= 0 && e.Button == MouseButtons.Left)
            {
                int left = GetItemRect(i).X + (rows[i].Level - 1) * Indent;
                if (!OwnerDraw || e.X < left || e.X >= left + Indent) Toggle(rows[i].Model);
            }
            base.OnMouseDoubleClick(e);
        }

        /// <summary>Right expands and Left collapses the selected row.</summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            object model = SelectedObject;
            if (model != null && (e.KeyCode == Keys.Right || e.KeyCode == Keys.Left))
            {
                if (e.KeyCode == Keys.Right) Expand(model);
                else Collapse(model);
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        private void Toggle(object model)
        {
            if (IsExpanded(model)) Collapse(model);
            else Expand(model);
        }

        private int RowAt(Point p)
        {
            ListViewItem item = GetItemAt(p.X, p.Y);
            return item != null && item.Index >= 0 && item.Index < rows.Count ? item.Index : -1;
        }

        private int ImageOf(ListViewItem item)
        {
            if (SmallImageList == null) return -1;
            int i = string.IsNullOrEmpty(item.ImageKey) ? item.ImageIndex : SmallImageList.Images.IndexOfKey(item.ImageKey);
            return i < SmallImageList.Images.Count ? i : -1;
        }

        private int TextLeft(Rectangle row, Branch branch)
        {
            int x = row.X + branch.Level * Indent;
            return SmallImageList == null ? x : x + SmallImageList.ImageSize.Width + 2;
        }

        /// <summary>The branch of a model: from the rows, else by walking the tree.</summary>
        private Branch FindBranch(object model)
        {
            int i = IndexOf(model);
            if (i >= 0 && i < rows.Count) return rows[i];
            return model == null || TreeModel == null ? null : Find(TreeModel.trunk, model);
        }

        private static Branch Find(Branch branch, object model)
        {
            foreach (Branch child in branch.Children)
            {
                if (Equals(child.Model, model)) return child;
                Branch found = Find(child, model);
                if (found != null) return found;
            }
            return null;
        }
    }
}
