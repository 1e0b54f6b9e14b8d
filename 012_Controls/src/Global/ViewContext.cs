using System;
using BrightIdeasSoftware;

/// <summary>
/// Дерево узлов конфигурации в списке: a TreeListView whose rows are the TreeNodes under its
/// root node.
/// </summary>
public class ViewContext : TreeListView
{
    /// <summary>
    /// Renderer type that new views draw their tree column with.
    /// </summary>
    public static Type TreeRendererType;

    private TreeNode rootNode;
    private EventHandler treeChanged;
    private EventHandler nodeChanged;
    private bool closing;
    private readonly Type rendererType = TreeRendererType;

    public TreeNode GetRootNode() => rootNode;

    /// <summary>
    /// Stores the root (whose branch is the trunk) and shows its rows.
    /// </summary>
    public void SetRootNode(TreeNode value)
    {
        rootNode = value;
        if (TreeModel == null) TreeModel = new Tree();
        TreeModel.RebuildList();
        UpdateVirtualListSize();
    }

    public EventHandler GetTreeChangedHandler() => treeChanged;
    public void SetTreeChangedHandler(EventHandler value) => treeChanged = value;
    public void SetNodeChangedHandler(EventHandler value) => nodeChanged = value;
    public bool IsClosing() => closing;

    /// <summary>
    /// Rebuilds the rows from the root node and reports the selection again, so that it is
    /// handled even when it did not change.
    /// </summary>
    public void Reset()
    {
        OnSelectedIndexChanged(EventArgs.Empty);
        if (TreeModel != null)
        {
            TreeModel.RebuildList();
            UpdateVirtualListSize();
        }
        Invalidate();
    }

    /// <summary>
    /// An instance of the TreeRendererType this view was made with, else the plain tree renderer.
    /// </summary>
    protected override TreeRenderer CreateTreeRenderer() =>
        rendererType != null ? (TreeRenderer)Activator.CreateInstance(rendererType) : base.CreateTreeRenderer();

    /// <summary>
    /// A row shows the node's text, and its image key, or its image index when the key is empty.
    /// </summary>
    protected override OLVListItem MakeItem(int index)
    {
        OLVListItem item = base.MakeItem(index);
        if (item.RowObject is TreeNode node)
        {
            item.Text = node.GetText();
            if (!string.IsNullOrEmpty(node.GetImageKey()))
                item.ImageKey = node.GetImageKey();
            else
                item.ImageIndex = node.GetImageIndex();
        }
        return item;
    }

    protected override void Dispose(bool disposing)
    {
        closing = true;
        base.Dispose(disposing);
    }
}
