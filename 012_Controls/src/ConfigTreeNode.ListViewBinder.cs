using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using BDConfigTepl;
using PlatformTools.ext;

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

        private ConfigTreeNode[] GetSelectedNodes() => view.SelectedObjects.OfType<ConfigTreeNode>().ToArray();

        /// <summary>
        /// Fills the menu for the selected nodes, typed by the first of them; no selection or no
        /// item opens no menu.
        /// </summary>
        private void OnMenuOpening(object sender, CancelEventArgs e)
        {
            contextMenu.Items.Clear();
            ConfigTreeNode[] nodes = GetSelectedNodes();
            if (nodes.Length > 0 && MenuProvider != null)
                MenuProvider(view, contextMenu.Items, nodes, nodes[0].GetConfig().typ);
            e.Cancel = contextMenu.Items.Count == 0;
        }

        /// <summary>
        /// Drags the selected nodes.
        /// </summary>
        private void OnItemDrag(object sender, ItemDragEventArgs e)
        {
            ConfigTreeNode[] nodes = GetSelectedNodes();
            if (nodes.Length == 0)
                return;
            dragIndex = view.IndexOf(nodes[0]);
            view.DoDragDrop(nodes, DragDropEffects.Move);
            dragIndex = -1;
        }

        /// <summary>
        /// Offers a move onto the node under the cursor when it takes every dragged node.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            e.Effect = GetDropTarget(e) != null ? DragDropEffects.Move : DragDropEffects.None;
        }

        private void OnDragDrop(object sender, DragEventArgs e)
        {
            ConfigTreeNode target = GetDropTarget(e);
            if (target == null)
                return;
            foreach (ConfigTreeNode node in (ConfigTreeNode[])e.Data.GetData(typeof(ConfigTreeNode[])))
                target.GetConfig().AddChild(node.GetConfig());
            view.Reset();
        }

        /// <summary>
        /// The node the dragged nodes of this view may be dropped on, or null.
        /// </summary>
        private ConfigTreeNode GetDropTarget(DragEventArgs e)
        {
            var nodes = e.Data.GetData(typeof(ConfigTreeNode[])) as ConfigTreeNode[];
            ConfigTreeNode target = FindDropTarget(view, e);
            if (dragIndex < 0 || nodes == null || target == null)
                return null;
            return nodes.All(node => GetMoveable(target, node) != null) ? target : null;
        }

        /// <summary>
        /// A drag that began on the old rows does not go on over the new ones.
        /// </summary>
        private void OnItemsChanged(object sender, EventArgs e)
        {
            dragIndex = -1;
        }

        /// <summary>
        /// Reports the selected nodes to the binder's subscribers, null when none is selected.
        /// </summary>
        private void OnSelectionChanged(object sender, EventArgs e)
        {
            ConfigTreeNode[] nodes = GetSelectedNodes();
            Adapted?.Invoke(view, nodes.Length > 0 ? nodes : null);
        }

        /// <summary>
        /// The rows are not drawn while a branch opens or closes.
        /// </summary>
        private void OnExpanding(object sender, EventArgs e)
        {
            view.BeginUpdate();
        }

        private void OnCollapsing(object sender, EventArgs e)
        {
            view.BeginUpdate();
        }

        private void OnCollapsed(object sender, EventArgs e)
        {
            view.EndUpdate();
        }

        private void OnExpanded(object sender, EventArgs e)
        {
            view.EndUpdate();
        }

        /// <summary>
        /// A row that gets selected is scrolled into sight.
        /// </summary>
        private void OnItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            if (e.IsSelected && e.ItemIndex >= 0)
                view.EnsureVisible(e.ItemIndex);
        }

        /// <summary>
        /// The nodes of the view changed: its rows are built again.
        /// </summary>
        private void OnTreeChanged(object sender, EventArgs e)
        {
            view.GetRootNode()?.RefreshView(view);
        }

        /// <summary>
        /// Lets go of the view's events.
        /// </summary>
        private void OnViewDisposed(object sender, EventArgs e)
        {
            if (view == null)
                return;
            if (contextMenu != null)
            {
                contextMenu.Opening -= OnMenuOpening;
                contextMenu.Dispose();
                contextMenu = null;
            }
            view.CellEditFinishing -= ConfigTreeNode.FinishCellEdit;
            view.CellEditStarting -= ConfigTreeNode.StartCellEdit;
            view.KeyPress -= ConfigTreeNode.ExpandOnSpace;
            view.MouseDown -= ConfigTreeNode.SelectOnRightClick;
            view.ItemDrag -= OnItemDrag;
            view.DragOver -= OnDragOver;
            view.DragDrop -= OnDragDrop;
            view.ItemsChanged -= OnItemsChanged;
            view.SelectionChanged -= OnSelectionChanged;
            view.Expanding -= OnExpanding;
            view.Collapsing -= OnCollapsing;
            view.Collapsed -= OnCollapsed;
            view.Expanded -= OnExpanded;
            view.ItemSelectionChanged -= OnItemSelectionChanged;
            view.SetTreeChangedHandler(view.GetTreeChangedHandler() - new EventHandler(OnTreeChanged));
            view.Disposed -= OnViewDisposed;
            view.KeyUp -= OnKeyUp;
            Adapted = null;
            SetView(null);
        }

        /// <summary>
        /// F5 rebuilds the rows and reports the selection again.
        /// </summary>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F5)
                view.Reset();
        }
    }
}
