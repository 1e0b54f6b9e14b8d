/*
 * Immutable bundle of a host tree node, three node-config types and an optional extra filter, all
 * exposed as readonly fields. The constructor's third parameter fills secondType and its fourth
 * fills thirdType; the filter defaults to null.
 */
using BDConfigTepl;

internal sealed partial class NodeTypeSet
{
    public readonly NodeConfig.TypeNodeConfig firstType;

    public readonly NodeConfig.TypeNodeConfig secondType;

    public readonly NodeConfig.TypeNodeConfig thirdType;

    public readonly System.Func<NodeConfig, bool> filter;

    public readonly TreeNode hostNode;

    public NodeTypeSet(TreeNode категория, NodeConfig.TypeNodeConfig тип, NodeConfig.TypeNodeConfig родитель, NodeConfig.TypeNodeConfig родительEnterprise, System.Func<NodeConfig, bool> доп_способы_добавления = null)
    {
        filter = доп_способы_добавления;
        hostNode = категория;
        firstType = тип;
        thirdType = родительEnterprise;
        secondType = родитель;
    }
}
