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
        public TypesSensor TypesSensor => FindChild<TypesSensor>();
        public MetrologicalValuesNode MetrologicalValues => FindChild<MetrologicalValuesNode>();
        public UserValuesNode UserValues => FindChild<UserValuesNode>();
        public ContractValuesNode ContractValues => FindChild<ContractValuesNode>();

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
            if (TypesSensor == null)
                AddChild(new TypesSensor());
            if (MetrologicalValues == null)
                AddChild(new MetrologicalValuesNode());
            if (UserValues == null)
                AddChild(new UserValuesNode());
            if (ContractValues == null)
                AddChild(new ContractValuesNode());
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

        /// <summary>
        /// Adds a place type with its group of additional properties.
        /// </summary>
        public NodeConfig NewTypePlace()
        {
            var type = new TypePlaceNode { Name = "Тип места учета" };
            type.Attach(new TypePlaceAdditionProperties { Name = "Дополнительные свойства" });
            AddChild(type);
            return type;
        }
    }

    /// <summary>
    /// Тип места учета, with the icon its points show and its additional properties.
    /// </summary>
    public class TypePlaceNode : IconNodeConfig
    {
        public TypePlaceNode()
        {
            typ = TypeNodeConfig.LINE_FROM_IVK;
        }

        public TypePlaceAdditionProperties AdditionProperties => FindChild<TypePlaceAdditionProperties>();
    }

    /// <summary>
    /// Дополнительные свойства мест учета одного типа.
    /// </summary>
    public class TypePlaceAdditionProperties : NodeConfig
    {
        public TypePlaceAdditionProperties()
        {
            typ = TypeNodeConfig.MODEM_GSM;
        }

        public NodeConfig NewPropertyTypePlace()
        {
            var property = new PropertyTypePlace { Name = "Свойство" };
            AddChild(property);
            return property;
        }
    }

    public class PropertyTypePlace : NodeConfig
    {
        public PropertyTypePlace()
        {
            typ = TypeNodeConfig.MODEM_GSM_FROM_IVK;
        }
    }

    /// <summary>
    /// Типы датчиков.
    /// </summary>
    public class TypesSensor : NodeConfig
    {
        public TypesSensor()
        {
            typ = TypeNodeConfig.HIGHT_BORDER_DEVICE;
        }

        public NodeConfig NewTypeSensor()
        {
            var type = new TypeSensor { Name = "Тип датчика" };
            AddChild(type);
            return type;
        }
    }

    public class TypeSensor : NodeConfig
    {
        public TypeSensor()
        {
            typ = TypeNodeConfig.HIGHT_BORDER_DEVICE_FROM_IVK;
        }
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
