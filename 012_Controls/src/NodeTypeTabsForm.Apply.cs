using System.Windows.Forms;
using BDConfigTepl;

internal sealed partial class NodeTypeTabsForm
{
    /// <summary>
    /// OK: the nodes the tabs' templates show are nodes of the panel's configuration; the
    /// configuration is written with them to its database, and the dialog closes.
    /// </summary>
    private void ApplyConfiguration(AssessmentPanel panel)
    {
        BDNode bd = panel.CurrentNode.ParentBDNode;
        bd.bdconnect.Save(bd);
        DialogResult = DialogResult.OK;
    }
}
