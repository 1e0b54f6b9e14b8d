using BDConfigTepl;
using System;
using System.Windows.Forms;

/// <summary>
/// The class carries a method protection attribute from the HASP envelope library.
/// </summary>
[Aladdin.HASP.Envelope.EnvelopeMethodProtectionAttributes(Protect = true)]
internal static class NodeMenuFactory
{
    private sealed class NodeMenuBuilder : NodeTypeBase
    {
        private ViewContext view;
        private ToolStripItemCollection items;
        private ConfigTreeNode[] nodes;

        public NodeMenuBuilder(NodeConfig.TypeNodeConfig T1, ViewContext T2, ToolStripItemCollection T3, ConfigTreeNode[] T4)
            : base(T1)
        {
            // All three arguments are required; any null throws before base state is used.
            if (((T2 == null) || (T3 == null)) || (T4 == null))
            {
                throw new ArgumentNullException(StringLookup.Get(-1511612456));
            }
            this.view = T2;
            this.items = T3;
            this.nodes = T4;
        }
    }
}
