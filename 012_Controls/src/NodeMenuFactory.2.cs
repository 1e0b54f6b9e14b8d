using BDConfigTepl;
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The class carries a method protection attribute from the HASP envelope library.
/// </summary>
[Aladdin.HASP.Envelope.EnvelopeMethodProtectionAttributes(Protect = true)]
internal static partial class NodeMenuFactory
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

        /// <summary>
        /// Adds a menu item that runs the action for the selected nodes.
        /// </summary>
        public void AddItem(string text, Image image, string description, Action action) => throw new NotImplementedException();

        public void AddParameterByTemplate() => throw new NotImplementedException();
        public void AddResourceForParameter() => throw new NotImplementedException();
        public void AddParameterForResource() => throw new NotImplementedException();
        public void AddMainItems() => throw new NotImplementedException();
        public void AddSearchItems() => throw new NotImplementedException();
        public void AddDefaultItems() => throw new NotImplementedException();
        public void ShowProperties() => throw new NotImplementedException();
        public void CreateChildAddress() => throw new NotImplementedException();
        public void DeleteAddress() => throw new NotImplementedException();
    }

    private sealed partial class FileMenuEntry
    {
        public void SaveByTemplate(NodeConfig[] nodes) => throw new NotImplementedException();
    }

    private sealed partial class NodeActions
    {
        public void AddTable(NodeConfig[] nodes) => throw new NotImplementedException();
        public void AddTableFromFile(NodeConfig[] nodes) => throw new NotImplementedException();
        public void RestoreDatabase(NodeConfig[] nodes) => throw new NotImplementedException();
        public void RestoreDatabaseStructure(NodeConfig[] nodes) => throw new NotImplementedException();
        public void SaveDatabase(NodeConfig[] nodes) => throw new NotImplementedException();
        public void SaveIl3500Data(NodeConfig[] nodes) => throw new NotImplementedException();
        public void SaveIl5000Data(NodeConfig[] nodes) => throw new NotImplementedException();
        public void ExitApplication(NodeConfig[] nodes) => throw new NotImplementedException();
        public void RestartApplication(NodeConfig[] nodes) => throw new NotImplementedException();
    }
}
