using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace BDConfigTepl
{
    /// <summary>
    /// Узел конфигурации: a node of the configuration tree kept in the database.
    /// </summary>
    public class NodeConfig
    {
        /// <summary>
        /// Типы узлов конфигурации. The trees' placement rules (AssessmentPanel) name some of them
        /// by number; the menus and editors name a node type under its class name or under a
        /// device-taxonomy name, and both names stand for the same value.
        /// </summary>
        public enum TypeNodeConfig
        {
            /// <summary>База данных: the root of one database's configuration.</summary>
            BDNode = 1,
            /// <summary>Корень мест учета (Places).</summary>
            USPD = 8,
            /// <summary>Место учета.</summary>
            TERMINAL_USPD = 9,
            /// <summary>Подключение.</summary>
            ConnectNode = 20,
            /// <summary>Группа подключений.</summary>
            Connects = 22,
            ENTERPRISE = 72,
            AddressNode = 100,
            ArchiveNode,
            BD,
            BDOffer,
            BDViewObj,
            BDViewObjReport,
            BLOCK,
            BORDER_DEVICE_FROM_IVK,
            BuildingRegion,
            COMPUSPD,
            CONNOTHR,
            CONNPARUSPD,
            CONNPTP,
            CONNSIG,
            CONOTHR,
            CONPARUSPD,
            CONPTP,
            CONSIG,
            CPU,
            CPUSTM,
            Call,
            Component,
            ContractValues,
            DSTableParametr,
            DataMemberParam,
            DeviceNode,
            DeviceParametr,
            Devices,
            Driver,
            DriverTerminal,
            ETHERNET_DEVICE,
            Elevator,
            ExpandTree,
            FolderOption,
            GROUP_DEVICES,
            GlobalHandlerMeter,
            GlobalTreeHandlerMeter,
            Group,
            HIGHT_BORDER_DEVICE,
            HIGHT_BORDER_DEVICE_FROM_IVK,
            HandlerDevice,
            HandlerGlobal,
            HandlerLocal,
            HandlerReport,
            InputOutIndicationControl,
            LINE,
            LINE_FROM_IVK,
            LinkNode,
            MODEM_ETHERNET_FROM_IVK,
            MODEM_GSM,
            MODEM_GSM_FROM_IVK,
            MetrologicalValues,
            Metrology,
            Network,
            Option,
            POINTS_LINE_FROM_IVK,
            PREDPRIATIE,
            PRIBOR_USPD,
            Param,
            ParamEnum,
            ParamEnumValue,
            ParamSett,
            ParameterNode,
            ParameterSettingItem,
            ParametrDevice,
            ParametrManageData,
            PeriodicData,
            Property,
            ROOT,
            ReCreate,
            RegUserDefFunctHandler,
            ReportForm,
            ReportQuery,
            ReportQueryForm,
            ReportQueryPMF,
            Resource,
            ResourceParameter,
            SOUCOM8MOXA,
            SOURCCOM8MOXA,
            SOURCEUSPD,
            SOURUSPD32,
            STypeProperty,
            Script,
            ScriptCommand,
            ScriptControl,
            ScriptFolder,
            ScriptImages,
            ScriptQuery,
            Shablon,
            ShablonData,
            TerminalIndicationControl,
            TerminalPort,
            TypeProperty,
            UDF,
            UNKNOWCPU,
            USPD32,
            User,
            UserValues,
            VDevNode,
            View,
            VirtualDevices,
            AISKUE_ROOT = Connects,
            MODEM = ConnectNode,
            GSM_MODEM = ResourceParameter,
            LOW_BORDER_DEVICE = Resource,
            ResourceNode = Resource,
            ResourceGroupNode = PRIBOR_USPD,
            GPS_USPD = DeviceNode,
            DocNode = TERMINAL_USPD,
            ToolNode = ResourceParameter,
            USPDNODE = PREDPRIATIE,
            SerialPort = BDNode,
            Port = ConnectNode,
            Parametr = DeviceParametr,
            POINTS_LINE = MetrologicalValues,
            MODEM_ETHERNET = UserValues,
            BORDER_DEVICE = ContractValues,
        }

        public class PropertyChangeArg : EventArgs
        {
            public PropertyNames PropertyTagetAtrebute;
            public bool IsDisplayName;
            public bool UpdateIcon;
            public bool IsChangeListProperty;
        }

        public class NodeConfigArg : EventArgs
        {
            public NodeConfig NOD;
        }

        /// <summary>
        /// A node that other nodes can be moved into.
        /// </summary>
        public interface IMoveable
        {
            bool CanMoveTo(NodeConfig node);
        }

        private readonly List<NodeConfig> children = new List<NodeConfig>();
        private string name = string.Empty;
        /// <summary>
        /// The property and its value before the last InvokeChange, for InvokeClearChange.
        /// </summary>
        private PropertyDescriptor undoProperty;
        private object undoValue;

        public TypeNodeConfig typ;
        /// <summary>
        /// The node's row in the database; 0 while it was never saved.
        /// </summary>
        public int id;
        public string Id => id.ToString();
        public string Name
        {
            get => name;
            set
            {
                if (name == (value ?? string.Empty))
                    return;
                name = value ?? string.Empty;
                RaisePropertyChanged(nameof(Name));
            }
        }
        public virtual string DisplayName => Name;
        public NodeConfig ParentNode;
        /// <summary>
        /// The group of connections this node belongs to: its nearest ConnectsNode ancestor.
        /// </summary>
        public NodeConfig ParentConnects
        {
            get
            {
                NodeConfig node = ParentNode;
                while (node != null && !(node is ConnectsNode))
                    node = node.ParentNode;
                return node;
            }
        }
        public IEnumerable<NodeConfig> ChildNod => children.ToArray();
        public int ChildCount => children.Count;
        public object GuiNode { get; set; }
        public bool SubLocked;
        public bool Locked { get; set; }
        /// <summary>
        /// Created in this session and not saved yet.
        /// </summary>
        public bool IsNew = true;
        /// <summary>
        /// Changed in this session (renamed, or its children changed) and not saved yet.
        /// </summary>
        public bool IsChanged;

        public event EventHandler ChangPropertyHandler;
        public event EventHandler AddChildHandler;
        public event EventHandler DeleteChildHandler;

        /// <summary>
        /// The property that the given row text shows, for editing it in place: the name, unless
        /// the node is locked.
        /// </summary>
        public PropertyDescriptor TryGetNameProperty(string name)
        {
            if (Locked)
                return null;
            return TypeDescriptor.GetProperties(this)[nameof(Name)];
        }

        /// <summary>
        /// Sets a property by name and reports the change; returns the new value as text. The
        /// old value is kept for InvokeClearChange.
        /// </summary>
        public string InvokeChange(string property, object value)
        {
            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(this)[property];
            if (descriptor == null)
                throw new ArgumentException(property);
            if (value is string text && descriptor.PropertyType != typeof(string))
                value = descriptor.Converter.ConvertFromString(text);
            undoProperty = descriptor;
            undoValue = descriptor.GetValue(this);
            descriptor.SetValue(this, value);
            IsChanged = true;
            RaisePropertyChanged(property);
            return Convert.ToString(descriptor.GetValue(this));
        }

        /// <summary>
        /// Takes back the last InvokeChange.
        /// </summary>
        public void InvokeClearChange()
        {
            if (undoProperty == null)
                return;
            undoProperty.SetValue(this, undoValue);
            RaisePropertyChanged(undoProperty.Name);
            undoProperty = null;
            undoValue = null;
        }

        /// <summary>
        /// Reports a changed property to the tree: the name of a node with an icon renews the
        /// icon, any other property the row's text.
        /// </summary>
        protected void RaisePropertyChanged(string property)
        {
            bool icon = property == nameof(Name) && (this is IconNodeConfig || (this as IconNodeConfig.IFriendlyIconConfig)?.GetIconConfig() != null);
            ChangPropertyHandler?.Invoke(this, new PropertyChangeArg
            {
                PropertyTagetAtrebute = new PropertyNames { id = (int)(icon ? PropertyNames.NameProperty.Name : PropertyNames.NameProperty.Value) },
                IsDisplayName = true
            });
        }

        /// <summary>
        /// Takes a child node out of this node with its whole subtree; each node of it reports
        /// its deletion, and a saved node is deleted from the database on the next save. The
        /// node keeps its parent as it was, so what it belonged to can still be found.
        /// </summary>
        public void RemovNodeBase(NodeConfig node)
        {
            if (!children.Remove(node))
                return;
            Utils.Navigator.FindBDNode(this)?.MarkDeleted(node);
            IsChanged = true;
            node.Deleted();
        }

        private void Deleted()
        {
            foreach (NodeConfig child in children)
                child.Deleted();
            DeleteChildHandler?.Invoke(this, new NodeConfigArg { NOD = this });
        }

        /// <summary>
        /// Removes this node from its parent.
        /// </summary>
        public void RemoveFull()
        {
            ParentNode?.RemovNodeBase(this);
        }

        /// <summary>
        /// Adds a child node at the end and reports it; a node that has a parent moves here.
        /// </summary>
        public void AddChild(NodeConfig node)
        {
            if (node.ParentNode != null && node.ParentNode.children.Remove(node))
            {
                // A node moved from another parent leaves its old place in the views first.
                node.ParentNode.IsChanged = node.IsChanged = true;
                node.Deleted();
            }
            node.ParentNode = this;
            children.Add(node);
            if (node.IsNew)
                IsChanged = true;
            else
                Utils.Navigator.FindBDNode(this)?.DeletedIds.Remove(node.id);
            AddChildHandler?.Invoke(this, new NodeConfigArg { NOD = node });
        }

        /// <summary>
        /// Hangs a child read from the database under this node, without reporting it.
        /// </summary>
        internal void Attach(NodeConfig node)
        {
            node.ParentNode = this;
            children.Add(node);
        }

        /// <summary>
        /// A new node of the class stored under this name, or null for an unknown name.
        /// </summary>
        internal static NodeConfig Create(string name)
        {
            Type type = typeof(NodeConfig).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(NodeConfig).IsAssignableFrom(t) && t.Namespace != null && t.Namespace.StartsWith(nameof(BDConfigTepl)));
            return type == null ? null : (NodeConfig)Activator.CreateInstance(type, true);
        }

        /// <summary>
        /// The first child of the given class, or null.
        /// </summary>
        public T FindChild<T>() where T : NodeConfig
        {
            return children.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// The node with its settings and its subtree, as XML.
        /// </summary>
        public XElement ToXml()
        {
            var properties = new NodeProperties(null, null);
            Store(properties);
            return new XElement("node", new XAttribute("type", GetType().Name), new XAttribute("name", Name),
                XElement.Parse(properties.ToString()), children.Select(child => child.ToXml()));
        }

        /// <summary>
        /// A new copy of a node written by ToXml; resolve finds the nodes its settings refer to by
        /// id.
        /// </summary>
        public static NodeConfig FromXml(XElement element, Func<int, NodeConfig> resolve)
        {
            NodeConfig node = Create((string)element.Attribute("type"));
            node.Name = (string)element.Attribute("name");
            node.Restore(new NodeProperties(element.Element("props").ToString(SaveOptions.DisableFormatting), resolve));
            foreach (XElement child in element.Elements("node"))
                node.Attach(FromXml(child, resolve));
            return node;
        }

        /// <summary>
        /// A node in a list or a choice box shows its display name.
        /// </summary>
        public override string ToString() => DisplayName;

        /// <summary>
        /// The node's type and name, for a tooltip.
        /// </summary>
        public string ToShortInfoString(string separator)
        {
            return string.Join(separator, GetEnumDiscription(typeof(TypeNodeConfig), typ), DisplayName);
        }

        /// <summary>
        /// The Description of an enum value, else its name.
        /// </summary>
        public static string GetEnumDiscription(Type type, object value)
        {
            string name = Enum.GetName(type, value) ?? Convert.ToString(value);
            var field = type.GetField(name);
            var description = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return description != null ? description.Description : name;
        }

        /// <summary>
        /// Writes the node's own settings into its stored properties.
        /// </summary>
        protected internal virtual void Store(NodeProperties properties)
        {
            properties.Set(nameof(Locked), Locked);
            properties.Set(nameof(SubLocked), SubLocked);
        }

        /// <summary>
        /// Reads the node's own settings back from its stored properties.
        /// </summary>
        protected internal virtual void Restore(NodeProperties properties)
        {
            Locked = properties.GetBool(nameof(Locked));
            SubLocked = properties.GetBool(nameof(SubLocked));
        }
    }
}
