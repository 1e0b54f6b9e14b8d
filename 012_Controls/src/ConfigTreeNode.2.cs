using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using BDConfigTepl;

internal sealed partial class ConfigTreeNode
{
    public delegate void MenuProviderDelegate(ViewContext context, ToolStripItemCollection items, ConfigTreeNode[] nodes, NodeConfig.TypeNodeConfig type);

    /// <summary>
    /// Fills the context menu of the selected nodes.
    /// </summary>
    public static MenuProviderDelegate MenuProvider;

    /// <summary>
    /// The node-type placement rules.
    /// </summary>
    public static List<NodeTypeSet> TypeSets => nodeTypeSets;

    public sealed partial class ListViewBinder
    {
        private ViewContext view;
        private int dragIndex;
        private ViewContext ownerView;
        private ContextMenuStrip contextMenu;

        public event ListAdapterCallback Adapted;

        public ViewContext GetView() => view;
        private void SetView(ViewContext value) => view = value;
        private ViewContext GetOwner() => ownerView;

        private void OnMenuOpening(object sender, CancelEventArgs e) => throw new NotImplementedException();
        private void OnItemDrag(object sender, ItemDragEventArgs e) => throw new NotImplementedException();
        private void OnDragOver(object sender, DragEventArgs e) => throw new NotImplementedException();
        private void OnDragDrop(object sender, DragEventArgs e) => throw new NotImplementedException();
        private void OnItemsChanged(object sender, EventArgs e) => throw new NotImplementedException();
        private void OnSelectionChanged(object sender, EventArgs e) => throw new NotImplementedException();
        private void OnExpanding(object sender, EventArgs e) => throw new NotImplementedException();
        private void OnCollapsing(object sender, EventArgs e) => throw new NotImplementedException();
        private void OnCollapsed(object sender, EventArgs e) => throw new NotImplementedException();
        private void OnExpanded(object sender, EventArgs e) => throw new NotImplementedException();
        private void OnItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e) => throw new NotImplementedException();
        private void OnTreeChanged(object sender, EventArgs e) => throw new NotImplementedException();
        private void OnViewDisposed(object sender, EventArgs e) => throw new NotImplementedException();
        private void OnKeyUp(object sender, KeyEventArgs e) => throw new NotImplementedException();
    }
}
