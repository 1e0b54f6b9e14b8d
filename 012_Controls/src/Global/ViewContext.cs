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

    public TreeNode GetRootNode() => rootNode;
    public void SetRootNode(TreeNode value) => throw new NotImplementedException();
    public EventHandler GetTreeChangedHandler() => treeChanged;
    public void SetTreeChangedHandler(EventHandler value) => treeChanged = value;
    public void SetNodeChangedHandler(EventHandler value) => nodeChanged = value;
    public bool IsClosing() => closing;
    public void Reset() => throw new NotImplementedException();
}
