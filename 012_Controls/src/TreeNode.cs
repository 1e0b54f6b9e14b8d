/*
 * Keeps a tree of nodes and mirrors it into a TreeListView model. Each node attached to a view
 * owns a branch in the view's TreeModel. AttachBranch creates that branch and DetachBranch removes
 * it whenever the node's parent or view changes. Only a root stores the view; every other node
 * finds it through its parents. Text and image changes repaint the row, and expansion and
 * selection are passed to the view, so they take effect only for nodes that have both a parent and
 * a branch.
 */
using BrightIdeasSoftware;
using PlatformTools.ext;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

public class TreeNode : IEnumerable<TreeNode>
{
    private int imageIndex;
    private string imageKey;
    private string text;
    private List<TreeNode> children;
    private TreeNode parent;
    /// <summary>
    /// Used only by a root; SetParent clears it once a parent is set.
    /// </summary>
    private ViewContext tree;
    /// <summary>
    /// Null while the node is outside a view; a root uses the model's trunk.
    /// </summary>
    private TreeListView.Branch branch;
    /// <summary>
    /// Expanded state saved by DetachBranch and restored by AttachBranch, so moving a node keeps it
    /// open or closed.
    /// </summary>
    private bool wasExpanded;

    public TreeNode(string text, int imageIndex, string imageKey, TreeNode parent)
    {
        this.imageIndex = imageIndex;
        this.SetImageKey(imageKey);
        this.text = text ?? string.Empty;
        this.children = new List<TreeNode>();
        // Parent is set last, so the node is complete before it joins the view.
        this.SetParent(parent);
    }

    public TreeNode(string text, int imageIndex, TreeNode parent = null) : this(text, imageIndex, null, parent)
    {
    }

    public TreeNode(string text, string imageKey, TreeNode parent = null) : this(text, -1, imageKey, parent)
    {
    }

    public TreeNode(string text, TreeNode parent = null) : this(text, -1, null, parent)
    {
    }

    public TreeNode(ViewContext tree) : this(null, -1, null, null)
    {
        this.SetTree(tree);
    }

    public ViewContext GetTree() => 
        (this.parent != null) ? this.parent.GetTree() : this.tree;

    /// <summary>
    /// Called on a child, it changes the view of the whole tree through the root. Branches are
    /// removed from the old view, added to the new one, and then each child follows.
    /// </summary>
    public void SetTree(ViewContext tree)
    {
        ViewContext current = this.GetTree();
        if (current != tree)
        {
            if (current != null)
            {
                this.DetachBranch();
            }
            if (this.parent != null)
            {
                this.parent.SetTree(tree);
            }
            else
            {
                this.tree = tree;
            }
            if (tree != null)
            {
                this.AttachBranch();
            }
            foreach (TreeNode child in this.children)
            {
                child.SetTree(tree);
            }
        }
    }

    public TreeNode GetParent() => 
        this.parent;

    /// <summary>
    /// Order matters here. The branch is removed while the old parent still leads to the old view,
    /// and AttachBranch runs after the new link, so it finds the new parent's view.
    /// </summary>
    public void SetParent(TreeNode parent)
    {
        if (this.parent != parent)
        {
            if (this.parent != null)
            {
                this.parent.children.Remove(this);
            }
            this.DetachBranch();
            this.parent = parent;
            if (this.parent != null)
            {
                this.parent.children.Add(this);
                this.tree = null;
            }
            this.AttachBranch();
        }
    }

    public string GetText() => 
        this.text;

    /// <summary>
    /// Null becomes empty, and the row is repainted only on a real change.
    /// </summary>
    public void SetText(string value)
    {
        value = value ?? string.Empty;
        if (value != this.text)
        {
            this.text = value;
            this.UpdateDisplay();
        }
    }

    public string GetImageKey() => 
        this.imageKey;

    public void SetImageKey(string value)
    {
        if (value != this.imageKey)
        {
            this.imageKey = value;
            this.UpdateDisplay();
        }
    }

    public int GetImageIndex() => 
        this.imageIndex;

    /// <summary>
    /// Repaints only when no image key is set, because the key takes precedence over the index.
    /// </summary>
    public void SetImageIndex(int value)
    {
        if (value != this.imageIndex)
        {
            this.imageIndex = value;
            if (string.IsNullOrEmpty(this.GetImageKey()))
            {
                this.UpdateDisplay();
            }
        }
    }

    public int GetLevel()
    {
        if (this.branch == null)
        {
            return -1;
        }
        return this.branch.Level;
    }

    public bool IsExpanded()
    {
        if ((this.parent == null) || (this.branch == null))
        {
            return false;
        }
        return ((this.GetTree() != null) && this.branch.IsExpanded);
    }

    /// <summary>
    /// Does nothing for a root or for a node outside the view.
    /// </summary>
    public void SetExpanded(bool expanded)
    {
        if ((this.IsExpanded() != expanded) && ((this.parent != null) && (this.branch != null)))
        {
            ViewContext tree = this.GetTree();
            if (tree != null)
            {
                if (expanded)
                {
                    tree.Expand(this);
                }
                else
                {
                    tree.Collapse(this);
                }
            }
        }
    }

    public bool IsSelected()
    {
        if ((this.parent == null) || (this.branch == null))
        {
            return false;
        }
        ViewContext tree = this.GetTree();
        if (tree == null)
        {
            return false;
        }
        return tree.SelectedObjects.Contains(this);
    }

    /// <summary>
    /// A node hidden under collapsed ancestors gets every ancestor up to the root expanded, and its
    /// row is looked up again. If it is still not found, it stays unselected.
    /// </summary>
    public void SetSelected(bool selected)
    {
        if ((this.IsSelected() != selected) && ((this.parent != null) && (this.branch != null)))
        {
            ViewContext tree = this.GetTree();
            if (tree != null)
            {
                int index = this.GetIndexInView();
                if (selected)
                {
                    if (index < 0)
                    {
                        for (TreeNode ancestor = this.GetParent(); ancestor != null; ancestor = ancestor.GetParent())
                        {
                            ancestor.SetExpanded(true);
                        }
                        index = this.GetIndexInView();
                    }
                    if (index >= 0)
                    {
                        tree.SelectedIndices.Add(index);
                    }
                }
                else if (index >= 0)
                {
                    tree.SelectedIndices.Remove(index);
                }
            }
        }
    }

    public TreeNode[] GetChildren() => 
        this.children.ToArray();

    public int GetChildCount() => 
        this.children.Count;

    /// <summary>
    /// Returns -1 unless the view's row at that index holds this very node.
    /// </summary>
    public int GetIndexInView()
    {
        if ((this.parent == null) || (this.branch == null))
        {
            return -1;
        }
        ViewContext tree = this.GetTree();
        if (tree == null)
        {
            return -1;
        }
        int index = tree.IndexOf(this);
        int itemCount = tree.GetItemCount();
        if (((index < 0) || (index >= itemCount)) || (tree.GetModelObject(index) != this))
        {
            return -1;
        }
        return index;
    }

    public virtual bool HasChildren() => 
        (this.GetChildCount() > 0);

    /// <summary>
    /// Rebuilds the flattened row list and resizes the virtual list. Does nothing off the UI
    /// thread.
    /// </summary>
    public void RefreshView(TreeListView tree)
    {
        if (!Program.GetMainForm().InvokeRequired)
        {
            tree = tree ?? this.GetTree();
            if (tree != null)
            {
                tree.TreeModel.RebuildList();
                tree.UpdateVirtualListSize();
            }
        }
    }

    private void AttachBranch()
    {
        if (this.branch == null)
        {
            ViewContext tree = this.GetTree();
            if (tree != null)
            {
                if (this.parent == null)
                {
                    this.branch = tree.TreeModel.trunk;
                }
                else
                {
                    // Restores the expanded state from the last detach, and rebuilds the rows only
                    // when the parent is open and the view is not closing.
                    this.branch = tree.TreeModel.AddBranch(this.parent.branch, this);
                    this.branch.IsExpanded = this.wasExpanded;
                    if (this.GetParent().branch.IsExpanded && !tree.IsClosing())
                    {
                        this.RefreshView(tree);
                    }
                }
            }
        }
    }

    private void UpdateDisplay()
    {
        if ((this.parent != null) && ((this.branch != null) && (this.branch.Model != null)))
        {
            ViewContext tree = this.GetTree();
            if (tree != null)
            {
                // An expanded row is refreshed through its model object; otherwise the view is
                // just invalidated, and only on the UI thread.
                if (this.branch.IsExpanded && !tree.IsClosing())
                {
                    tree.RefreshObject(this.branch.Model);
                }
                else if (!Program.GetMainForm().InvokeRequired)
                {
                    tree.Invalidate();
                }
            }
        }
    }

    private void DetachBranch()
    {
        if ((this.parent != null) && ((this.branch != null) && (this.branch.Model != null)))
        {
            ViewContext tree = this.GetTree();
            if (tree != null)
            {
                this.wasExpanded = this.branch.IsExpanded;
                // Rows are rebuilt when the branch returned by RemoveBranch is expanded.
                if (tree.TreeModel.RemoveBranch(this.branch).IsExpanded && !tree.IsClosing())
                {
                    this.RefreshView(tree);
                }
                this.branch = null;
            }
        }
    }

    public void ReparentChildren(TreeNode parent)
    {
        // Walks backwards because each SetParent removes the child from this list.
        for (int index = this.children.Count - 1; index >= 0; index--)
        {
            this.children[index].SetParent(parent);
        }
    }

    public void ClearChildren()
    {
        this.ReparentChildren(null);
    }

    IEnumerator<TreeNode> IEnumerable<TreeNode>.GetEnumerator() => 
        this.children.GetEnumerator();

    /// <summary>
    /// The non-generic enumerator walks a copy, so the children may change during that loop.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator() => 
        new ArrayList(this.children).GetEnumerator();
}
