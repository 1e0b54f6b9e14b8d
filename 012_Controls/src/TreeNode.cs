using BrightIdeasSoftware;
using PlatformTools.ext;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

public class TreeNode : IEnumerable<TreeNode>
{
    /// <summary>
    /// The image key wins over the index; the index is only shown while the key is empty.
    /// </summary>
    private int imageIndex;
    private string imageKey;
    private string text;
    private List<TreeNode> children;
    private TreeNode parent;
    private ViewContext tree;
    private TreeListView.Branch branch;
    /// <summary>
    /// Remembers the expanded state across a detach and re-attach, so moving a node does not
    /// collapse it.
    /// </summary>
    private bool wasExpanded;

    public TreeNode(string aliasF, int imageS, string imageO, TreeNode parent)
    {
        this.imageIndex = imageS;
        this.SetImageKey(imageO);
        this.text = aliasF ?? string.Empty;
        this.children = new List<TreeNode>();
        this.SetParent(parent);
    }

    public TreeNode(string aliasF, int imageS, TreeNode parent = null) : this(aliasF, imageS, null, parent)
    {
    }

    public TreeNode(string aliasF, string imageO, TreeNode parent = null) : this(aliasF, -1, imageO, parent)
    {
    }

    public TreeNode(string aliasF, TreeNode parent = null) : this(aliasF, -1, null, parent)
    {
    }

    public TreeNode(ViewContext Tre) : this(null, -1, null, null)
    {
        this.SetTree(Tre);
    }

    /// <summary>
    /// Only the root stores the tree; every other node reads it through its parent, so reparenting
    /// moves the whole subtree.
    /// </summary>
    public ViewContext GetTree() => 
        (this.parent != null) ? this.parent.GetTree() : this.tree;

    public void SetTree(ViewContext Eventual)
    {
        ViewContext drX = this.GetTree();
        if (drX != Eventual)
        {
            if (drX != null)
            {
                this.DetachBranch();
            }
            if (this.parent != null)
            {
                this.parent.SetTree(Eventual);
            }
            else
            {
                this.tree = Eventual;
            }
            if (Eventual != null)
            {
                this.AttachBranch();
            }
            foreach (TreeNode NewNode in this.children)
            {
                NewNode.SetTree(Eventual);
            }
        }
    }

    public TreeNode GetParent() => 
        this.parent;

    public void SetParent(TreeNode Parent)
    {
        if (this.parent != Parent)
        {
            if (this.parent != null)
            {
                this.parent.children.Remove(this);
            }
            // The branch is detached before the parent changes, since DetachBranch needs the old
            // parent to locate the tree.
            this.DetachBranch();
            this.parent = Parent;
            if (this.parent != null)
            {
                this.parent.children.Add(this);
                // A node with a parent clears its own tree field so that GetTree always goes
                // through the chain of parents.
                this.tree = null;
            }
            this.AttachBranch();
        }
    }

    public string GetText() => 
        this.text;

    public void SetText(string Alias)
    {
        Alias = Alias ?? string.Empty;
        if (Alias != this.text)
        {
            this.text = Alias;
            this.UpdateDisplay();
        }
    }

    public string GetImageKey() => 
        this.imageKey;

    public void SetImageKey(string Str)
    {
        if (Str != this.imageKey)
        {
            this.imageKey = Str;
            this.UpdateDisplay();
        }
    }

    public int GetImageIndex() => 
        this.imageIndex;

    public void SetImageIndex(int Value)
    {
        if (Value != this.imageIndex)
        {
            this.imageIndex = Value;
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
        // The root has no row of its own, so it never reports itself expanded or selected.
        if ((this.parent == null) || (this.branch == null))
        {
            return false;
        }
        return ((this.GetTree() != null) && this.branch.IsExpanded);
    }

    public void SetExpanded(bool Invocation)
    {
        if ((this.IsExpanded() != Invocation) && ((this.parent != null) && (this.branch != null)))
        {
            ViewContext trez = this.GetTree();
            if (trez != null)
            {
                if (Invocation)
                {
                    trez.Expand(this);
                }
                else
                {
                    trez.Collapse(this);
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
        ViewContext trez = this.GetTree();
        if (trez == null)
        {
            return false;
        }
        return trez.SelectedObjects.Contains(this);
    }

    public void SetSelected(bool SelectedObject)
    {
        if ((this.IsSelected() != SelectedObject) && ((this.parent != null) && (this.branch != null)))
        {
            ViewContext trez = this.GetTree();
            if (trez != null)
            {
                int num = this.GetIndexInView();
                if (SelectedObject)
                {
                    if (num < 0)
                    {
                        // A row that is hidden has no index, so its ancestors are expanded first
                        // and then the index is looked up again.
                        for (TreeNode ffdf = this.GetParent(); ffdf != null; ffdf = ffdf.GetParent())
                        {
                            ffdf.SetExpanded(true);
                        }
                        num = this.GetIndexInView();
                    }
                    if (num >= 0)
                    {
                        trez.SelectedIndices.Add(num);
                    }
                }
                else if (num >= 0)
                {
                    trez.SelectedIndices.Remove(num);
                }
            }
        }
    }

    public TreeNode[] GetChildren() => 
        this.children.ToArray();

    public int GetChildCount() => 
        this.children.Count;

    public int GetIndexInView()
    {
        if ((this.parent == null) || (this.branch == null))
        {
            return -1;
        }
        ViewContext trez = this.GetTree();
        if (trez == null)
        {
            return -1;
        }
        int index = trez.IndexOf(this);
        int itemCount = trez.GetItemCount();
        // IndexOf can return a stale position, so the model at that index is checked to be this
        // node.
        if (((index < 0) || (index >= itemCount)) || (trez.GetModelObject(index) != this))
        {
            return -1;
        }
        return index;
    }

    public virtual bool HasChildren() => 
        (this.GetChildCount() > 0);

    public void RefreshView(TreeListView TLT)
    {
        // Off the UI thread the rebuild is skipped entirely, not deferred.
        if (!Program.GetMainForm().InvokeRequired)
        {
            TLT = TLT ?? this.GetTree();
            if (TLT != null)
            {
                TLT.TreeModel.RebuildList();
                TLT.UpdateVirtualListSize();
            }
        }
    }

    private void AttachBranch()
    {
        if (this.branch == null)
        {
            ViewContext trez = this.GetTree();
            if (trez != null)
            {
                if (this.parent == null)
                {
                    this.branch = trez.TreeModel.trunk;
                }
                else
                {
                    this.branch = trez.TreeModel.AddBranch(this.parent.branch, this);
                    this.branch.IsExpanded = this.wasExpanded;
                    if (this.GetParent().branch.IsExpanded && !trez.IsClosing())
                    {
                        this.RefreshView(trez);
                    }
                }
            }
        }
    }

    private void UpdateDisplay()
    {
        if ((this.parent != null) && ((this.branch != null) && (this.branch.Model != null)))
        {
            ViewContext trez = this.GetTree();
            if (trez != null)
            {
                if (this.branch.IsExpanded && !trez.IsClosing())
                {
                    trez.RefreshObject(this.branch.Model);
                }
                else if (!Program.GetMainForm().InvokeRequired)
                {
                    trez.Invalidate();
                }
            }
        }
    }

    private void DetachBranch()
    {
        if ((this.parent != null) && ((this.branch != null) && (this.branch.Model != null)))
        {
            ViewContext trez = this.GetTree();
            if (trez != null)
            {
                this.wasExpanded = this.branch.IsExpanded;
                if (trez.TreeModel.RemoveBranch(this.branch).IsExpanded && !trez.IsClosing())
                {
                    this.RefreshView(trez);
                }
                this.branch = null;
            }
        }
    }

    public void ReparentChildren(TreeNode parent)
    {
        // Iterates backwards because SetParent removes each child from this list.
        for (int num = this.children.Count - 1; num >= 0; num--)
        {
            this.children[num].SetParent(parent);
        }
    }

    public void ClearChildren()
    {
        this.ReparentChildren(null);
    }

    IEnumerator<TreeNode> IEnumerable<TreeNode>.GetEnumerator() => 
        this.children.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => 
        new ArrayList(this.children).GetEnumerator();
}
