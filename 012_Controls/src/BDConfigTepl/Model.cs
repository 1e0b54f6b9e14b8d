using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Net;
using System.Xml;
using ReaderTepl;
using Storgs;

namespace BDConfigTepl
{
    /// <summary>
    /// Свойства узлов, о смене которых сообщает PropertyChangeArg.
    /// </summary>
    public class PropertyNames
    {
        public enum NameProperty
        {
            Name,
            Appearance
        }

        public int id;
    }

    /// <summary>
    /// Узел со своей иконкой.
    /// </summary>
    public class IconNodeConfig : NodeConfig
    {
        public interface IFriendlyIconConfig
        {
            IconNodeConfig GetIconConfig();
        }

        public Image Icon;

        public string GetIconListName() => throw new NotImplementedException();
    }

    /// <summary>
    /// Параметры подключения к базе данных конфигурации.
    /// </summary>
    public class BDConnectInfo
    {
        public BDConnectInfo(string host, int port, string bdName, string loginAdmin, string passwordAdm)
        {
            Host = host;
            Port = port;
            BDName = bdName;
            LoginAdmin = loginAdmin;
            PasswordAdm = passwordAdm;
        }

        public string Host;
        public int Port;
        public string BDName;
        public string LoginAdmin;
        public string PasswordAdm;

        /// <summary>
        /// A name for this server and database: the first length hex digits of the SHA-256 of the
        /// salt and the connection fields.
        /// </summary>
        public string GetUniqueHash(string salt, int length)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(string.Join("|", salt, Host, Port, BDName, LoginAdmin)));
                return BitConverter.ToString(hash).Replace("-", "").Substring(0, length);
            }
        }
    }

    public class BDInfo
    {
        public BDInfo(string host, int port, string bdName, string login, string password, string p5, string p6) => throw new NotImplementedException();

        public BDConnectBase ConnectBase;
    }

    /// <summary>
    /// Соединение с базой данных конфигурации.
    /// </summary>
    public class BDConnectBase
    {
        public bool HasChanges(BDNode node) => throw new NotImplementedException();
    }

    /// <summary>
    /// Корень конфигурации одной базы данных.
    /// </summary>
    public class BDNode : NodeConfig
    {
        public BDNode(BDInfo info) => throw new NotImplementedException();

        public StorageResponce Connect() => throw new NotImplementedException();
        public Assessment.Nodes Places;
        public StarterNode Starter;
        public BDInfo BdIndo;
        public BDConnectBase bdconnect;
        public IDbConnection BDConnection;
        public bool Connected;
        public Dictionary.DictionariesNode Dictionaries;
        public object TypePlaceProperties;
    }

    /// <summary>
    /// Внешний проект.
    /// </summary>
    public class ProjectItem
    {
        public System.IO.FileInfo GetFile() => throw new NotImplementedException();
        public ProjectSettings GetSettings() => throw new NotImplementedException();
    }

    public class ProjectSettings
    {
        public string Get(string key) => throw new NotImplementedException();
    }

    public class BDsNode : NodeConfig
    {
    }

    public class StarterNode : NodeConfig
    {
        public string remotingHost;
        public int remotingPort;
    }

    public class DeviceParametrType
    {
        public bool CurrentDataRead;
    }

    public class DeviceParametr : NodeConfig
    {
        public object DataHolder;
        public PointNode PointNod;
        public DeviceParametrType Type;
    }

    public class PointNode : NodeConfig
    {
        public Assessment.ResourceParameter ResourceParameter;
        public DeviceParametr Deviceparametr;
    }

    public class ConnectType : NodeConfig
    {
        public enum enTypeConnect
        {
            GSM,
            HAND,
            LPT,
            Modbus,
            USPD,
            HandGSM,
            IscraModem,
            OPTO,
            OWEN,
            AlfaOPTO
        }

        public enTypeConnect TypeConnect;

        public static bool IsSingleConfiguration(enTypeConnect type) => throw new NotImplementedException();
    }

    public class ConnectNode : NodeConfig
    {
        public bool MobileUsage;
        public ConnectType.enTypeConnect TypeConnect;
        public int Count;
        public ConnectType Type;

        public ConnectConfigNode NewCongiguration() => throw new NotImplementedException();
    }

    public class ConnectsNode : NodeConfig
    {
        public ConnectNode NewConnection(ConnectType.enTypeConnect type) => throw new NotImplementedException();
    }

    public class ConnectConfigNode : NodeConfig
    {
        public DeviceNode NewDevice(int typeId) => throw new NotImplementedException();
    }

    public class DeviceNode : NodeConfig
    {
        public ConnectConfigNode ParentConfigNode;
        public string Numbe;

        public void ReadOff(DirectReador reader, DateTime date) => throw new NotImplementedException();
    }

    public class USPDNode : NodeConfig
    {
        public bool SlaveOn;
        public IPEndPoint PriorityIP;
        public int MaxRepeat;
        public int TimeOutSend;

        public XmlDocument GetStruct() => throw new NotImplementedException();
    }

    public class USPDNode2 : NodeConfig
    {
        public XmlDocument GetStruct() => throw new NotImplementedException();
    }

    public class SensorConfig : NodeConfig
    {
    }

    public class MetrologicalValuesNode : NodeConfig
    {
        public NodeConfig NewMetrologicalValueNode() => throw new NotImplementedException();
    }

    public class UserValuesNode : NodeConfig
    {
        public NodeConfig NewUserValueNode() => throw new NotImplementedException();
    }

    public class ContractValuesNode : NodeConfig
    {
        public NodeConfig NewContractValueNode() => throw new NotImplementedException();
    }

    public class RadioChannelNode : NodeConfig
    {
        public interface IModem
        {
        }
    }

    public enum TaskTypes
    {
        T1 = 1,
        T2,
        T3,
        T4,
        T5,
        T6,
        T7
    }

    public class TaskItem
    {
        public DateTime DateStart;
        public bool Activ;
        public int Period;
    }

    public class TaskParametr
    {
        public Dictionary<TaskTypes, TaskItem> tsk;
    }

    public class AnalyticsParametersNode : NodeConfig
    {
    }

    /// <summary>
    /// Соединение с базой данных конфигурации (PostgreSQL).
    /// </summary>
    public class ConnectBDConfig
    {
        public StorageResponce Connect(BDConnectInfo info) => throw new NotImplementedException();
        public StringDictionary GetBDProperties() => throw new NotImplementedException();
        public void RefreshBDProperties(string[] keys, string[] values) => throw new NotImplementedException();
        public void Close() => throw new NotImplementedException();
    }

    public class BDConnectPostGre1 : ConnectBDConfig
    {
    }
}
