using System;
using System.Linq;

namespace BDConfigTepl.Dictionary
{
    /// <summary>
    /// Справочники базы данных конфигурации: one group for each kind of entry.
    /// </summary>
    public class DictionariesNode : NodeConfig
    {
        public DictionariesNode()
        {
            typ = TypeNodeConfig.Option;
        }

        public NodeConfig TypesConnect => FindChild<TypesConnectNode>();
        public TypesPlaceNode TypesPlace => FindChild<TypesPlaceNode>();
        public NodeConfig TypesResource => FindChild<TypesResourceNode>();
        public TypesDeviceNode TypesDevice => FindChild<TypesDeviceNode>();
        public AnalyticsParametersNode AnalyticsParameters => FindChild<AnalyticsParametersNode>();

        /// <summary>
        /// Adds the groups that the database does not have yet.
        /// </summary>
        internal void CompleteGroups()
        {
            if (TypesConnect == null)
                AddChild(new TypesConnectNode());
            if (TypesPlace == null)
                AddChild(new TypesPlaceNode());
            if (TypesResource == null)
                AddChild(new TypesResourceNode());
            if (TypesDevice == null)
                AddChild(new TypesDeviceNode());
            if (AnalyticsParameters == null)
                AddChild(new AnalyticsParametersNode());
        }
    }

    /// <summary>
    /// Типы подключений.
    /// </summary>
    public class TypesConnectNode : NodeConfig
    {
        public TypesConnectNode()
        {
            typ = TypeNodeConfig.Network;
        }
    }

    /// <summary>
    /// Типы приборов.
    /// </summary>
    public class TypesDeviceNode : NodeConfig
    {
        public TypesDeviceNode()
        {
            typ = TypeNodeConfig.DriverTerminal;
        }

        /// <summary>
        /// The name of the device type with this id, or an empty string.
        /// </summary>
        public string GetDevName(int id) => ChildNod.FirstOrDefault(t => t.id == id)?.DisplayName ?? string.Empty;
    }

    /// <summary>
    /// Тип прибора: the model number its driver is chosen by.
    /// </summary>
    public class TypeDevice : NodeConfig
    {
        public TypeDevice()
        {
            typ = TypeNodeConfig.Component;
        }

        public int Model;

        protected internal override void Store(NodeProperties properties)
        {
            base.Store(properties);
            properties.Set(nameof(Model), Model);
        }

        protected internal override void Restore(NodeProperties properties)
        {
            base.Restore(properties);
            Model = properties.GetInt(nameof(Model));
        }
    }

    /// <summary>
    /// Типы мест учета.
    /// </summary>
    public class TypesPlaceNode : NodeConfig
    {
        public TypesPlaceNode()
        {
            typ = TypeNodeConfig.LINE;
        }

        public NodeConfig NewTypePlace() => throw new NotImplementedException();
    }

    /// <summary>
    /// Тип места учета, with the icon its points show.
    /// </summary>
    public class TypePlaceNode : IconNodeConfig
    {
        public TypePlaceNode()
        {
            typ = TypeNodeConfig.LINE_FROM_IVK;
        }
    }

    public class TypePlaceAdditionProperties : NodeConfig
    {
        public NodeConfig NewPropertyTypePlace() => throw new NotImplementedException();
    }

    public class TypesSensor : NodeConfig
    {
        public NodeConfig NewTypeSensor() => throw new NotImplementedException();
    }

    /// <summary>
    /// Типы ресурсов.
    /// </summary>
    public class TypesResourceNode : NodeConfig
    {
        public TypesResourceNode()
        {
            typ = TypeNodeConfig.STypeProperty;
        }
    }

    /// <summary>
    /// Тип ресурса with the types of its groups of parameters.
    /// </summary>
    public class TypeResource : NodeConfig
    {
        public TypeResource()
        {
            typ = TypeNodeConfig.TypeProperty;
        }

        public NodeConfig[] TypeResourceGroups => ChildNod.ToArray();
    }

    /// <summary>
    /// Тип группы параметров with the types of its parameters.
    /// </summary>
    public class TypeResourceGroup : NodeConfig
    {
        public TypeResourceGroup()
        {
            typ = TypeNodeConfig.Property;
        }

        public NodeConfig[] TypeResourceParameter => ChildNod.ToArray();
    }

    /// <summary>
    /// Тип параметра ресурса.
    /// </summary>
    public class TypeResourceParameter : NodeConfig
    {
        public TypeResourceParameter()
        {
            typ = TypeNodeConfig.Param;
        }
    }
}
