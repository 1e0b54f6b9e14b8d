using BDConfigTepl;
using System;
using System.Drawing;
using System.Windows.Forms;
using sg = System.Collections.Generic;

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

        private NodeConfig[] GetConfigs() => ConfigTreeNode.ToNodeConfigs(nodes);

        /// <summary>
        /// Adds a menu item that runs the action for the selected nodes.
        /// </summary>
        public void AddItem(string text, Image image, string description, Action action)
        {
            items.Add(new ToolStripMenuItem(text, image, (sender, e) => action()) { ToolTipText = description });
        }

        /// <summary>
        /// The actions of the selected nodes, grouped as in the program's menus.
        /// </summary>
        public void AddDefaultItems()
        {
            if (items.Count > 0 && !(items[items.Count - 1] is ToolStripSeparator))
                items.Add(new ToolStripSeparator());
            FontHelper.BuildMenu(items, view, GetConfigs(), true, items.Count, false);
        }

        /// <summary>
        /// Opens every branch under the selected nodes.
        /// </summary>
        public void AddMainItems()
        {
            AddItem("Развернуть", null, "Раскрыть все вложенные узлы", () =>
            {
                foreach (ConfigTreeNode node in nodes)
                    Expand(node);
            });
        }

        private static void Expand(TreeNode node)
        {
            node.SetExpanded(true);
            foreach (TreeNode child in node.GetChildren())
                Expand(child);
        }

        /// <summary>
        /// Searches the places' tree for nodes by name: the found ones are marked and only their
        /// branches stay in sight until the restore button brings the rest back.
        /// </summary>
        public void AddSearchItems()
        {
            AddItem("Поиск ...", null, "Найти и отметить узлы по наименованию", () =>
            {
                object[] result = InputDialog.Show("Поиск", new object[] { "Наименование", nodes[0].GetConfig().Name });
                if (result == null || string.IsNullOrEmpty((string)result[0]))
                    return;
                // The places' tree, whose restore button brings the detached nodes back.
                Search(ConfigTreeNode.GetNodeOf(Utils.Navigator.FindBDNode(nodes[0].GetConfig()).Places), (string)result[0]);
            });
        }

        /// <summary>
        /// Marks the nodes of the tree whose name holds the text and detaches the others.
        /// </summary>
        private void Search(ConfigTreeNode root, string text)
        {
            root.RestoreChildren();
            root.ClearMarks();
            var found = new sg.List<ConfigTreeNode>();
            var shown = new sg.List<NodeConfig>();
            Find(root, text, found, shown);
            if (found.Count == 0)
            {
                PlatformTools.ext.GuiHelper.ShowDialog(string.Format("Узлы \"{0}\" не найдены.", text), false);
                return;
            }
            root.DetachChildrenExcept(shown.ToArray());
            SharedState.MarkedNodes = found.ToArray();
            SharedState.SequenceNumber++;
            root.RefreshView(null);
            foreach (ConfigTreeNode node in found)
                node.SetSelected(true);
        }

        /// <summary>
        /// Collects the nodes found under the node and, to keep them in sight, them with their
        /// parents and their own branches; true when something was found.
        /// </summary>
        private static bool Find(ConfigTreeNode node, string text, sg.List<ConfigTreeNode> found, sg.List<NodeConfig> shown)
        {
            bool any = false;
            foreach (ConfigTreeNode child in node.GetChildren())
            {
                bool match = child.GetText().IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0;
                if (match)
                {
                    child.SetIsMarked(true);
                    found.Add(child);
                    Utils.Navigator.ReqursiveLoop(child.GetConfig(), (NodeConfig n) => shown.Add(n));
                }
                if (Find(child, text, found, shown) || match)
                {
                    shown.Add(child.GetConfig());
                    any = true;
                }
            }
            return any;
        }

        /// <summary>
        /// The resource parameters of the database that read no device parameter yet.
        /// </summary>
        private NodeConfig[] GetFreeResourceParameters()
        {
            var free = new sg.List<NodeConfig>();
            Utils.Navigator.ReqursiveLoop(Utils.Navigator.FindBDNode(nodes[0].GetConfig()), (NodeConfig n) =>
            {
                if (n is BDConfigTepl.Assessment.ResourceParameter parameter && parameter.PointNod == null)
                    free.Add(parameter);
            });
            return free.ToArray();
        }

        /// <summary>
        /// Links a chosen resource parameter to the device parameter.
        /// </summary>
        private void Link(DeviceParametr parameter)
        {
            object[] result = InputDialog.Show("Параметр ресурса", new object[] { "Параметр ресурса", GetFreeResourceParameters() });
            if (result == null || result[0] == null)
                return;
            ((NodeConfig)result[0]).AddChild(new PointNode { Name = parameter.Name, Deviceparametr = parameter });
        }

        /// <summary>
        /// Adds a polling parameter to the first device of a locked Modbus connection and links
        /// it to a resource parameter, which then gets its data.
        /// </summary>
        public void AddParameterByTemplate()
        {
            DeviceNode device = null;
            Utils.Navigator.ReqursiveLoop(nodes[0].GetConfig(), (NodeConfig n) => device = device ?? n as DeviceNode);
            if (device == null)
            {
                PlatformTools.ext.GuiHelper.ShowDialog("В подключении нет устройств.", false);
                return;
            }
            object[] result = InputDialog.Show("Параметр опроса", new object[] { "Наименование", string.Empty, "Параметр ресурса", GetFreeResourceParameters() });
            if (result == null || string.IsNullOrEmpty((string)result[0]) || result[1] == null)
                return;
            var parameter = new DeviceParametr { Name = (string)result[0] };
            device.AddChild(parameter);
            ((NodeConfig)result[1]).AddChild(new PointNode { Name = parameter.Name, Deviceparametr = parameter });
        }

        /// <summary>
        /// Lets the device parameter feed one more resource parameter.
        /// </summary>
        public void AddResourceForParameter()
        {
            Link((DeviceParametr)nodes[0].GetConfig());
        }

        /// <summary>
        /// Adds the same device parameter again on its device for the resource's next reading
        /// and links the resource parameter to it.
        /// </summary>
        public void AddParameterForResource()
        {
            PointNode point = ((BDConfigTepl.Assessment.ResourceParameter)nodes[0].GetConfig()).PointNod;
            var parameter = new DeviceParametr { Name = point.Deviceparametr.Name };
            point.Deviceparametr.ParentNode.AddChild(parameter);
            point.Deviceparametr = parameter;
        }

        /// <summary>
        /// Renames the address.
        /// </summary>
        public void ShowProperties()
        {
            NodeConfig node = nodes[0].GetConfig();
            object[] result = InputDialog.Show("Свойства", new object[] { "Наименование", node.Name });
            if (result != null && !string.IsNullOrEmpty((string)result[0]))
                node.Name = (string)result[0];
        }

        public void CreateChildAddress()
        {
            object[] result = InputDialog.Show("Новый адрес", new object[] { "Наименование", string.Empty });
            if (result != null && !string.IsNullOrEmpty((string)result[0]))
                nodes[0].GetConfig().AddChild(new AddressNode { Name = (string)result[0] });
        }

        public void DeleteAddress()
        {
            if (PlatformTools.ext.GuiHelper.ShowDialogQuery("Удалить адрес и все данные о нем?", false))
                foreach (NodeConfig node in GetConfigs())
                    node.RemoveFull();
        }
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
