using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using BDConfigTepl.Dictionary;
using ReaderTepl;

namespace BDConfigTepl.Assessment
{
    /// <summary>
    /// Корень мест учета: the points of a database and its group of connections.
    /// </summary>
    public class Nodes : Node
    {
        public Nodes()
        {
            typ = TypeNodeConfig.USPD;
        }

        public BDNode ParentBDNode => ParentNode as BDNode;
    }

    /// <summary>
    /// Место учета: its resources, its connections and its concentrators.
    /// </summary>
    public class Node : NodeConfig, IconNodeConfig.IFriendlyIconConfig, NodeConfig.IMoveable
    {
        internal Node()
        {
            typ = TypeNodeConfig.TERMINAL_USPD;
        }

        public Node(string name, string address, TypePlaceNode type) : this()
        {
            Name = name;
            Address = address;
            TypePlace = type;
        }

        private string address = string.Empty;
        private TypePlaceNode typePlace;

        /// <summary>
        /// The point's values of its place type's additional properties, by property name.
        /// </summary>
        public Dictionary<string, string> PropertyValues = new Dictionary<string, string>();

        /// <summary>
        /// Адрес места учета.
        /// </summary>
        public string Address
        {
            get => address;
            set
            {
                address = value ?? string.Empty;
                RaisePropertyChanged(nameof(Address));
            }
        }

        /// <summary>
        /// Тип места учета: the point shows its icon.
        /// </summary>
        public TypePlaceNode TypePlace
        {
            get => typePlace;
            set
            {
                typePlace = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public ConnectsNode Connects => ChildNod.OfType<ConnectsNode>().FirstOrDefault(c => !(c is USPDNode) && !(c is USPDNode2));
        public Resource[] Resource => ChildNod.OfType<Resource>().ToArray();
        public NodeConfig USPD2 => FindChild<USPDNode2>();

        /// <summary>
        /// Points move into points, and resources between points.
        /// </summary>
        public bool CanMoveTo(NodeConfig node) => (node is Node && !(node is Nodes) || node is Resource) && !IsUnder(node);

        private bool IsUnder(NodeConfig node)
        {
            for (NodeConfig parent = ParentNode; parent != null; parent = parent.ParentNode)
                if (parent == node)
                    return true;
            return false;
        }

        /// <summary>
        /// The point shows the icon of its place type.
        /// </summary>
        public IconNodeConfig GetIconConfig() => TypePlace;

        /// <summary>
        /// Adds the group of connections when the point has none.
        /// </summary>
        public void AddConnectionGroup(bool value)
        {
            if (Connects == null)
                AddChild(new ConnectsNode());
        }

        /// <summary>
        /// Adds a resource of the given type.
        /// </summary>
        public Resource NewResource(TypeResource type)
        {
            var resource = new Resource { Type = type, Name = type.Name };
            AddChild(resource);
            return resource;
        }

        public NodeConfig AddUSPD()
        {
            var uspd = new USPDNode();
            AddChild(uspd);
            return uspd;
        }

        public NodeConfig AddUSPD2()
        {
            var uspd = new USPDNode2();
            AddChild(uspd);
            return uspd;
        }

        /// <summary>
        /// The node whose settings describe the point: the point itself.
        /// </summary>
        public NodeConfig FindConfig() => this;

        protected internal override void Store(NodeProperties properties)
        {
            base.Store(properties);
            properties.Set(nameof(Address), Address);
            properties.Set(nameof(TypePlace), TypePlace);
            properties.Set(nameof(PropertyValues), PropertyValues.Count == 0 ? null
                : new XElement(nameof(PropertyValues), PropertyValues.Select(v => new XElement("v", new XAttribute("n", v.Key), v.Value))).ToString(SaveOptions.DisableFormatting));
        }

        protected internal override void Restore(NodeProperties properties)
        {
            base.Restore(properties);
            Address = properties.Get(nameof(Address), string.Empty);
            TypePlace = properties.GetNode<TypePlaceNode>(nameof(TypePlace));
            string values = properties.Get(nameof(PropertyValues));
            PropertyValues = values == null ? new Dictionary<string, string>()
                : XElement.Parse(values).Elements("v").ToDictionary(v => (string)v.Attribute("n"), v => v.Value);
        }
    }

    /// <summary>
    /// Ресурс места учета.
    /// </summary>
    public class Resource : NodeConfig, NodeConfig.IMoveable
    {
        public Resource()
        {
            typ = TypeNodeConfig.Resource;
        }

        public TypeResource Type;
        public ResourceGroup[] GroupParametrs => ChildNod.OfType<ResourceGroup>().ToArray();

        /// <summary>
        /// Groups of parameters move between resources.
        /// </summary>
        public bool CanMoveTo(NodeConfig node) => node is ResourceGroup;
        public Node ParentNod => ParentNode as Node;

        /// <summary>
        /// Adds a group of parameters of the given type.
        /// </summary>
        public ResourceGroup NewResourceGroup(TypeResourceGroup type)
        {
            var group = new ResourceGroup { Type = type, Name = type.Name };
            AddChild(group);
            return group;
        }

        /// <summary>
        /// The first of the resource's parameters that are read for it (see the parameter's).
        /// </summary>
        public ResourceParameter GetPriorityResourceParameter(NodeConfig node, bool deprecateTask) =>
            ChildNod.SelectMany(group => group.ChildNod).OfType<ResourceParameter>().Select(p => p.GetPriorityResourceParameter(node, deprecateTask)).FirstOrDefault(p => p != null);

        protected internal override void Store(NodeProperties properties)
        {
            base.Store(properties);
            properties.Set(nameof(Type), Type);
        }

        protected internal override void Restore(NodeProperties properties)
        {
            base.Restore(properties);
            Type = properties.GetNode<TypeResource>(nameof(Type));
        }
    }

    /// <summary>
    /// Группа параметров ресурса.
    /// </summary>
    public class ResourceGroup : NodeConfig, NodeConfig.IMoveable
    {
        public ResourceGroup()
        {
            typ = TypeNodeConfig.ResourceGroupNode;
        }

        public TypeResourceGroup Type;
        public Resource ParentResource => ParentNode as Resource;

        /// <summary>
        /// Parameters move between groups.
        /// </summary>
        public bool CanMoveTo(NodeConfig node) => node is ResourceParameter;

        /// <summary>
        /// Adds a parameter of the given type.
        /// </summary>
        public ResourceParameter NewResourceParametr(TypeResourceParameter type)
        {
            var parameter = new ResourceParameter { Type = type, Name = type.Name };
            AddChild(parameter);
            return parameter;
        }

        protected internal override void Store(NodeProperties properties)
        {
            base.Store(properties);
            properties.Set(nameof(Type), Type);
        }

        protected internal override void Restore(NodeProperties properties)
        {
            base.Restore(properties);
            Type = properties.GetNode<TypeResourceGroup>(nameof(Type));
        }
    }

    /// <summary>
    /// Параметр ресурса: what is read, and its polling tasks.
    /// </summary>
    public class ResourceParameter : NodeConfig
    {
        public ResourceParameter()
        {
            typ = TypeNodeConfig.ResourceParameter;
        }

        public TypeResourceParameter Type;
        public TaskParametr ParametrTasks = new TaskParametr();
        /// <summary>
        /// The link to the device parameter read for this one.
        /// </summary>
        public PointNode PointNod => FindChild<PointNode>();
        public bool componentTask;
        public DirectReador TaskReadInterface;
        public DateTime ReadingTime;
        public bool Flag;
        public bool CRC;
        public bool TimeSync;
        public bool Regpod;
        public bool Utro;
        public bool Month;
        public ResourceGroup ParentResourceGroup => ParentNode as ResourceGroup;

        /// <summary>
        /// Writes the parameter's polling date to its device through the reader.
        /// </summary>
        public void WriteRegister(DirectReador reader) => reader.WriteSettings(this);

        /// <summary>
        /// The parameter itself when a device's channel is read for it and, unless its tasks are
        /// set aside (deprecateTask), it has an active task; otherwise null.
        /// </summary>
        public ResourceParameter GetPriorityResourceParameter(NodeConfig node, bool deprecateTask) =>
            PointNod?.Deviceparametr != null && (deprecateTask || ParametrTasks.tsk.Values.Any(t => t.Activ)) ? this : null;

        protected internal override void Store(NodeProperties properties)
        {
            base.Store(properties);
            properties.Set(nameof(Type), Type);
            properties.Set(nameof(ReadingTime), ReadingTime);
            properties.Set(nameof(Flag), Flag);
            properties.Set(nameof(CRC), CRC);
            properties.Set(nameof(TimeSync), TimeSync);
            properties.Set(nameof(Regpod), Regpod);
            properties.Set(nameof(Utro), Utro);
            properties.Set(nameof(Month), Month);
            ParametrTasks.Store(properties);
        }

        protected internal override void Restore(NodeProperties properties)
        {
            base.Restore(properties);
            Type = properties.GetNode<TypeResourceParameter>(nameof(Type));
            ReadingTime = properties.GetDate(nameof(ReadingTime));
            Flag = properties.GetBool(nameof(Flag));
            CRC = properties.GetBool(nameof(CRC));
            TimeSync = properties.GetBool(nameof(TimeSync));
            Regpod = properties.GetBool(nameof(Regpod));
            Utro = properties.GetBool(nameof(Utro));
            Month = properties.GetBool(nameof(Month));
            ParametrTasks.Restore(properties);
        }
    }

    public class ScalesResourceParameter : ResourceParameter
    {
    }

    public class BitResourceParameter : ResourceParameter
    {
    }
}
