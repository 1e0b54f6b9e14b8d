using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BDConfigTepl
{
    /// <summary>
    /// Узел конфигурации: a node of the configuration tree kept in the database.
    /// </summary>
    public class NodeConfig
    {
        /// <summary>
        /// Типы узлов конфигурации.
        /// </summary>
        public enum TypeNodeConfig
        {
            AISKUE_ROOT,
            AddressNode,
            ArchiveNode,
            BD,
            BDNode,
            BDOffer,
            BDViewObj,
            BDViewObjReport,
            BLOCK,
            BORDER_DEVICE,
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
            ConnectNode,
            Connects,
            ContractValues,
            DSTableParametr,
            DataMemberParam,
            DeviceNode,
            DeviceParametr,
            Devices,
            DocNode,
            Driver,
            DriverTerminal,
            ENTERPRISE,
            ETHERNET_DEVICE,
            Elevator,
            ExpandTree,
            FolderOption,
            GPS_USPD,
            GROUP_DEVICES,
            GSM_MODEM,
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
            LOW_BORDER_DEVICE,
            LinkNode,
            MODEM,
            MODEM_ETHERNET,
            MODEM_ETHERNET_FROM_IVK,
            MODEM_GSM,
            MODEM_GSM_FROM_IVK,
            MetrologicalValues,
            Metrology,
            Network,
            Option,
            POINTS_LINE,
            POINTS_LINE_FROM_IVK,
            PREDPRIATIE,
            PRIBOR_USPD,
            Param,
            ParamEnum,
            ParamEnumValue,
            ParamSett,
            ParameterNode,
            ParameterSettingItem,
            Parametr,
            ParametrDevice,
            ParametrManageData,
            PeriodicData,
            Port,
            Property,
            ROOT,
            ReCreate,
            RegUserDefFunctHandler,
            ReportForm,
            ReportQuery,
            ReportQueryForm,
            ReportQueryPMF,
            Resource,
            ResourceGroupNode,
            ResourceNode,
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
            SerialPort,
            Shablon,
            ShablonData,
            TERMINAL_USPD,
            TerminalIndicationControl,
            TerminalPort,
            ToolNode,
            TypeProperty,
            UDF,
            UNKNOWCPU,
            USPD,
            USPD32,
            USPDNODE,
            User,
            UserValues,
            VDevNode,
            View,
            VirtualDevices,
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

        public TypeNodeConfig typ;
        public int id;
        public string Id;
        public string Name { get; set; }
        public virtual string DisplayName => Name;
        public NodeConfig ParentNode;
        public NodeConfig ParentConnects;
        public IEnumerable<NodeConfig> ChildNod => throw new NotImplementedException();
        public int ChildCount => throw new NotImplementedException();
        public object GuiNode { get; set; }
        public bool SubLocked;
        public bool Locked;
        public bool IsNew;
        public bool IsChanged;

        public event EventHandler ChangPropertyHandler;
        public event EventHandler AddChildHandler;
        public event EventHandler DeleteChildHandler;

        public PropertyDescriptor TryGetNameProperty(string name) => throw new NotImplementedException();
        public string InvokeChange(string property, object value) => throw new NotImplementedException();
        public void InvokeClearChange() => throw new NotImplementedException();
        public void RemovNоdeBase(NodeConfig node) => throw new NotImplementedException();
        public void RemoveFull() => throw new NotImplementedException();
        public void AddChild(NodeConfig node) => throw new NotImplementedException();
        public string ToShortInfoString(string separator) => throw new NotImplementedException();
        public static string GetEnumDiscription(Type type, object value) => throw new NotImplementedException();
    }
}
