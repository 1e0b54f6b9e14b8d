// Stand-in: the part of ObjectListView (BrightIdeasSoftware) the program uses, written on the
// WinForms ListView.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public class OLVListItem : ListViewItem
    {
        public OLVListItem(object rowObject)
        {
            RowObject = rowObject;
        }

        public object RowObject { get; }
    }

    public class CellEditEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
        public OLVListItem ListViewItem { get; set; }
        public object NewValue { get; set; }
    }

    public delegate void CellEditEventHandler(object sender, CellEditEventArgs e);

    public class BaseRenderer
    {
        public object RowObject { get; set; }
        public OLVListItem ListItem { get; set; }

        public virtual Color GetForegroundColor() => throw new NotImplementedException();
    }

    public class ObjectListView : ListView
    {
        public event CellEditEventHandler CellEditStarting;
        public event CellEditEventHandler CellEditFinishing;
        public event EventHandler ItemsChanged;
        public event EventHandler SelectionChanged;

        public string EmptyListMsg { get; set; }
        public object SelectedObject { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IList SelectedObjects { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public void SelectObjects(IList objects) => throw new NotImplementedException();
        public object GetModelObject(int index) => throw new NotImplementedException();
        public int IndexOf(object model) => throw new NotImplementedException();
        public int GetItemCount() => throw new NotImplementedException();
        public void RefreshObject(object model) => throw new NotImplementedException();
        public void ClearHotItem() => throw new NotImplementedException();
    }

    public class TreeListView : ObjectListView
    {
        public class Branch
        {
            public int Level => throw new NotImplementedException();
            public bool IsExpanded { get; set; }
            public object Model { get; set; }
        }

        public class Tree
        {
            public Branch trunk;

            public Branch AddBranch(Branch parent, object model) => throw new NotImplementedException();
            public Branch RemoveBranch(Branch branch) => throw new NotImplementedException();
            public void RebuildList() => throw new NotImplementedException();
        }

        public class TreeRenderer : BaseRenderer
        {
            protected virtual void DrawExpansionGlyphManual(Graphics g, Rectangle r, bool isExpanded) => throw new NotImplementedException();
        }

        public event EventHandler Expanding;
        public event EventHandler Collapsing;
        public event EventHandler Expanded;
        public event EventHandler Collapsed;

        public Tree TreeModel;

        public bool IsExpanded(object model) => throw new NotImplementedException();
        public void Expand(object model) => throw new NotImplementedException();
        public void Collapse(object model) => throw new NotImplementedException();
        public void UpdateVirtualListSize() => throw new NotImplementedException();
    }
}
