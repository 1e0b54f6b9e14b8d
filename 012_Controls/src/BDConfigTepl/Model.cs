using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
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
            /// <summary>The name of a node with an icon: the icon follows it.</summary>
            Name,
            /// <summary>The row's colour.</summary>
            Appearance,
            /// <summary>Any other property.</summary>
            Value
        }

        public int id;
    }

    /// <summary>
    /// The stored settings of a node (the properties column of its row): text values by name,
    /// with other nodes referred to by their row id.
    /// </summary>
    public class NodeProperties
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private readonly Func<int, NodeConfig> resolve;

        public NodeProperties(string text, Func<int, NodeConfig> resolve)
        {
            this.resolve = resolve;
            if (string.IsNullOrEmpty(text))
                return;
            foreach (XElement element in XElement.Parse(text).Elements("p"))
                values[(string)element.Attribute("n")] = element.Value;
        }

        /// <summary>
        /// Keeps a value; a node is kept as its id, null removes the value.
        /// </summary>
        public void Set(string key, object value)
        {
            if (value is NodeConfig node)
                value = node.id;
            if (value == null)
                values.Remove(key);
            else if (value is DateTime date)
                values[key] = date.ToString("o", CultureInfo.InvariantCulture);
            else
                values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public string Get(string key, string defaultValue = null) => values.TryGetValue(key, out string value) ? value : defaultValue;

        public int GetInt(string key, int defaultValue = 0) => int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;

        public double GetDouble(string key) => double.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : 0d;

        public bool GetBool(string key) => Get(key) == bool.TrueString;

        public DateTime GetDate(string key) => DateTime.TryParse(Get(key), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime value) ? value : DateTime.MinValue;

        public T GetEnum<T>(string key) where T : struct => Enum.TryParse(Get(key), out T value) ? value : default(T);

        /// <summary>
        /// The node whose id is kept under the key, when it is of type T.
        /// </summary>
        public T GetNode<T>(string key) where T : NodeConfig => resolve == null ? null : resolve(GetInt(key)) as T;

        public override string ToString()
        {
            return new XElement("props", values.OrderBy(v => v.Key, StringComparer.Ordinal).Select(v => new XElement("p", new XAttribute("n", v.Key), v.Value))).ToString(SaveOptions.DisableFormatting);
        }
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

        /// <summary>
        /// The key of the node's icon in the trees' image list.
        /// </summary>
        public string GetIconListName() => Name;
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

        public override string ToString()
        {
            return string.Format("{0}@{1}:{2}/{3}", LoginAdmin, Host, Port, BDName);
        }
    }

    /// <summary>
    /// Описание базы данных: where it is and the connection to it.
    /// </summary>
    public class BDInfo
    {
        public BDInfo(string host, int port, string bdName, string login, string password, string p5, string p6)
        {
            ConnectInfo = new BDConnectInfo(host, port, bdName, login, password);
            ConnectBase = new BDConnectBase();
        }

        public BDConnectInfo ConnectInfo;
        public BDConnectBase ConnectBase;
    }

    /// <summary>
    /// Соединение с базой данных конфигурации: loads a database's nodes into its BDNode and
    /// writes their changes back.
    /// </summary>
    public class BDConnectBase : BDConnectPostGre1
    {
        /// <summary>
        /// Each saved node's row as it was last read or written, to find what changed.
        /// </summary>
        private readonly Dictionary<NodeConfig, string> savedRows = new Dictionary<NodeConfig, string>();

        public bool HasChanges(BDNode node)
        {
            if (node.DeletedIds.Count > 0)
                return true;
            bool changed = false;
            Utils.Navigator.ReqursiveLoop(node, (NodeConfig n) => { changed = changed || n != node && (n.IsNew || RowOf(n) != GetSavedRow(n)); });
            return changed;
        }

        private string GetSavedRow(NodeConfig node) => savedRows.TryGetValue(node, out string row) ? row : null;

        /// <summary>
        /// What the node's row holds: parent, position, type (its class), name and properties.
        /// </summary>
        private static string RowOf(NodeConfig node)
        {
            var properties = new NodeProperties(null, null);
            node.Store(properties);
            return string.Join("\n", ParentId(node), Position(node), node.GetType().Name, node.Name, properties);
        }

        private static object ParentId(NodeConfig node) => node.ParentNode is BDNode || node.ParentNode == null ? (object)DBNull.Value : node.ParentNode.id;

        private static int Position(NodeConfig node) => node.ParentNode == null ? 0 : node.ParentNode.ChildNod.ToList().IndexOf(node);

        /// <summary>
        /// Reads every node of the database and hangs them under the BDNode.
        /// </summary>
        public void Load(BDNode bdNode)
        {
            var nodes = new Dictionary<int, NodeConfig>();
            var rows = new List<Tuple<NodeConfig, int?, string>>();
            savedRows.Clear();
            using (IDbCommand command = CreateCommand("SELECT id, parent_id, type, name, properties FROM nodes ORDER BY position, id"))
            using (IDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    NodeConfig node = NodeConfig.Create(reader.GetString(2));
                    if (node == null)
                        continue;
                    node.id = reader.GetInt32(0);
                    node.Name = reader.GetString(3);
                    node.IsNew = false;
                    nodes[node.id] = node;
                    rows.Add(Tuple.Create(node, reader.IsDBNull(1) ? (int?)null : reader.GetInt32(1), reader.GetString(4)));
                }
            }
            Func<int, NodeConfig> resolve = id => nodes.TryGetValue(id, out NodeConfig found) ? found : null;
            foreach (var row in rows)
                row.Item1.Restore(new NodeProperties(row.Item3, resolve));
            // Children are hung under their parents first, so that a branch reaches the views
            // whole when it is attached to the database node.
            foreach (var row in rows)
                if (row.Item2.HasValue && nodes.TryGetValue(row.Item2.Value, out NodeConfig parent))
                    parent.Attach(row.Item1);
            foreach (var row in rows)
                if (!row.Item2.HasValue)
                    bdNode.AddChild(row.Item1);
            foreach (var row in rows)
                savedRows[row.Item1] = RowOf(row.Item1);
        }

        /// <summary>
        /// Writes the changes under the BDNode in one transaction: deleted nodes, new nodes, then
        /// every node whose row changed.
        /// </summary>
        public void Save(BDNode bdNode)
        {
            var all = new List<NodeConfig>();
            Utils.Navigator.ReqursiveLoop(bdNode, (NodeConfig n) => { if (n != bdNode) all.Add(n); });
            using (IDbTransaction transaction = Connection.BeginTransaction())
            {
                foreach (int id in bdNode.DeletedIds)
                    Execute(transaction, "DELETE FROM nodes WHERE id = @id", "id", id);
                // New nodes get their ids first (parents before children), so that parents and
                // references can be written by id.
                foreach (NodeConfig node in all.Where(n => n.IsNew))
                {
                    using (IDbCommand command = CreateCommand("INSERT INTO nodes (type) VALUES (@type) RETURNING id", transaction))
                    {
                        AddParameter(command, "type", node.GetType().Name);
                        node.id = Convert.ToInt32(command.ExecuteScalar());
                    }
                }
                var written = new Dictionary<NodeConfig, string>();
                foreach (NodeConfig node in all)
                {
                    string row = RowOf(node);
                    if (!node.IsNew && row == GetSavedRow(node))
                        continue;
                    var properties = new NodeProperties(null, null);
                    node.Store(properties);
                    using (IDbCommand command = CreateCommand("UPDATE nodes SET parent_id = @parent, position = @position, name = @name, properties = @properties WHERE id = @id", transaction))
                    {
                        AddParameter(command, "parent", ParentId(node));
                        AddParameter(command, "position", Position(node));
                        AddParameter(command, "name", node.Name);
                        AddParameter(command, "properties", properties.ToString());
                        AddParameter(command, "id", node.id);
                        command.ExecuteNonQuery();
                    }
                    written[node] = row;
                }
                transaction.Commit();
                foreach (var row in written)
                    savedRows[row.Key] = row.Value;
            }
            bdNode.DeletedIds.Clear();
            foreach (NodeConfig node in all)
                node.IsNew = node.IsChanged = false;
            bdNode.IsChanged = false;
        }
    }

    /// <summary>
    /// Корень конфигурации одной базы данных.
    /// </summary>
    public class BDNode : NodeConfig
    {
        public BDNode(BDInfo info)
        {
            typ = TypeNodeConfig.BDNode;
            BdIndo = info;
            bdconnect = info.ConnectBase;
            Name = info.ConnectInfo.BDName;
        }

        /// <summary>
        /// Connects to the database and reads its configuration; a database without the places,
        /// dictionaries or starter nodes gets new ones.
        /// </summary>
        public StorageResponce Connect()
        {
            StorageResponce result = bdconnect.Connect(BdIndo.ConnectInfo);
            if (result != StorageResponce.SUC)
                return result;
            bdconnect.Load(this);
            Places = FindChild<Assessment.Nodes>();
            if (Places == null)
                AddChild(Places = new Assessment.Nodes());
            Dictionaries = FindChild<Dictionary.DictionariesNode>();
            if (Dictionaries == null)
                AddChild(Dictionaries = new Dictionary.DictionariesNode());
            Dictionaries.CompleteGroups();
            Starter = FindChild<StarterNode>();
            if (Starter == null)
                AddChild(Starter = new StarterNode());
            Connected = true;
            return StorageResponce.Connected;
        }

        /// <summary>
        /// Remembers a saved node taken out of the configuration, to delete it on the next save.
        /// </summary>
        internal void MarkDeleted(NodeConfig node)
        {
            if (!node.IsNew)
                DeletedIds.Add(node.id);
        }

        internal readonly List<int> DeletedIds = new List<int>();
        public Assessment.Nodes Places;
        public StarterNode Starter;
        public BDInfo BdIndo;
        public BDConnectBase bdconnect;
        public IDbConnection BDConnection => bdconnect.Connection;
        public bool Connected;
        public Dictionary.DictionariesNode Dictionaries;
    }

    /// <summary>
    /// Внешний проект.
    /// </summary>
    public class ProjectItem
    {
        private readonly System.IO.FileInfo file;

        /// <summary>
        /// The project's settings file, in the folder of the project.
        /// </summary>
        public ProjectItem(System.IO.FileInfo file)
        {
            this.file = file;
        }

        public System.IO.FileInfo GetFile() => file;
        public ProjectSettings GetSettings() => new ProjectSettings(file.FullName);
    }

    /// <summary>
    /// Настройки проекта: the keys of its settings file, a missing one null.
    /// </summary>
    public class ProjectSettings
    {
        private readonly PlatformTools.ext.XmlSettings settings;

        public ProjectSettings(string fileName)
        {
            settings = new PlatformTools.ext.XmlSettings(true, fileName);
        }

        public string Get(string key) => settings.GetKeyString(key, null);
    }

    /// <summary>
    /// Корень всех баз данных.
    /// </summary>
    public class BDsNode : NodeConfig
    {
        public BDsNode()
        {
            typ = TypeNodeConfig.BD;
        }
    }

    /// <summary>
    /// Настройки запуска опроса: where server mode publishes its reader.
    /// </summary>
    public class StarterNode : NodeConfig
    {
        public StarterNode()
        {
            typ = TypeNodeConfig.Driver;
        }

        public string remotingHost = "127.0.0.1";
        public int remotingPort = 8090;

        protected internal override void Store(NodeProperties properties)
        {
            base.Store(properties);
            properties.Set(nameof(remotingHost), remotingHost);
            properties.Set(nameof(remotingPort), remotingPort);
        }

        protected internal override void Restore(NodeProperties properties)
        {
            base.Restore(properties);
            remotingHost = properties.Get(nameof(remotingHost), remotingHost);
            remotingPort = properties.GetInt(nameof(remotingPort), remotingPort);
        }
    }

    public class DeviceParametrType
    {
        /// <summary>
        /// The device answers the parameter's current value.
        /// </summary>
        public bool CurrentDataRead = true;
    }

    /// <summary>
    /// Параметр устройства: a channel the device's driver reads, named as the driver names it.
    /// </summary>
    public class DeviceParametr : NodeConfig
    {
        public DeviceParametr()
        {
            typ = TypeNodeConfig.DeviceParametr;
        }

        /// <summary>
        /// The last value read, while the program runs.
        /// </summary>
        public object DataHolder;
        /// <summary>
        /// The link to the resource parameter that this channel feeds.
        /// </summary>
        public PointNode PointNod;
        public DeviceParametrType Type = new DeviceParametrType();

        protected internal override void Store(NodeProperties properties)
        {
            base.Store(properties);
            properties.Set(nameof(Type.CurrentDataRead), Type.CurrentDataRead);
        }

        protected internal override void Restore(NodeProperties properties)
        {
            base.Restore(properties);
            Type.CurrentDataRead = properties.Get(nameof(Type.CurrentDataRead), bool.TrueString) == bool.TrueString;
        }
    }

    /// <summary>
    /// Точка опроса: the link of a resource parameter (its parent) to the device parameter read
    /// for it.
    /// </summary>
    public class PointNode : NodeConfig
    {
        private DeviceParametr deviceparametr;

        public PointNode()
        {
            typ = TypeNodeConfig.ParametrDevice;
        }

        public Assessment.ResourceParameter ResourceParameter => ParentNode as Assessment.ResourceParameter;

        public DeviceParametr Deviceparametr
        {
            get => deviceparametr;
            set
            {
                if (deviceparametr != null && deviceparametr.PointNod == this)
                    deviceparametr.PointNod = null;
                deviceparametr = value;
                if (value != null)
                    value.PointNod = this;
            }
        }

        protected internal override void Store(NodeProperties properties)
        {
            base.Store(properties);
            properties.Set(nameof(Deviceparametr), Deviceparametr);
        }

        protected internal override void Restore(NodeProperties properties)
        {
            base.Restore(properties);
            Deviceparametr = properties.GetNode<DeviceParametr>(nameof(Deviceparametr));
        }
    }

    /// <summary>
    /// Адрес: a node of an address tree.
    /// </summary>
    public class AddressNode : NodeConfig
    {
        public AddressNode()
        {
            typ = TypeNodeConfig.AddressNode;
        }
    }

    /// <summary>
    /// Тип подключения (справочник).
    /// </summary>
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

        public ConnectType()
        {
            typ = TypeNodeConfig.Call;
        }

        public enTypeConnect TypeConnect;

        /// <summary>
        /// A dial-up connection polls one configuration a call.
        /// </summary>
        public static bool IsSingleConfiguration(enTypeConnect type)
        {
            return type == enTypeConnect.GSM || type == enTypeConnect.HandGSM || type == enTypeConnect.IscraModem;
        }

        protected internal override void Store(NodeProperties properties)
        {
            base.Store(properties);
            properties.Set(nameof(TypeConnect), TypeConnect);
        }

        protected internal override void Restore(NodeProperties properties)
        {
            base.Restore(properties);
            TypeConnect = properties.GetEnum<enTypeConnect>(nameof(TypeConnect));
        }
    }

    /// <summary>
    /// Подключение: a link to the devices of its configurations.
    /// </summary>
    public class ConnectNode : NodeConfig, NodeConfig.IMoveable
    {
        public ConnectNode()
        {
            typ = TypeNodeConfig.ConnectNode;
        }

        public bool MobileUsage;
        public ConnectType.enTypeConnect TypeConnect;
        /// <summary>
        /// Конфигурации подключения.
        /// </summary>
        public int Count => ChildCount;
        /// <summary>
        /// The dictionary entry of the connection's type.
        /// </summary>
        public ConnectType Type => Utils.Navigator.FindDictonarys(this)?.TypesConnect.ChildNod.OfType<ConnectType>().FirstOrDefault(t => t.TypeConnect == TypeConnect);

        /// <summary>
        /// Configurations move between connections.
        /// </summary>
        public bool CanMoveTo(NodeConfig node) => node is ConnectConfigNode;

        /// <summary>
        /// Adds a configuration to the connection.
        /// </summary>
        public ConnectConfigNode NewCongiguration()
        {
            var configuration = new ConnectConfigNode();
            AddChild(configuration);
            return configuration;
        }

        protected internal override void Store(NodeProperties properties)
        {
            base.Store(properties);
            properties.Set(nameof(TypeConnect), TypeConnect);
            properties.Set(nameof(MobileUsage), MobileUsage);
        }

        protected internal override void Restore(NodeProperties properties)
        {
            base.Restore(properties);
            TypeConnect = properties.GetEnum<ConnectType.enTypeConnect>(nameof(TypeConnect));
            MobileUsage = properties.GetBool(nameof(MobileUsage));
        }
    }

    /// <summary>
    /// Группа подключений.
    /// </summary>
    public class ConnectsNode : NodeConfig, NodeConfig.IMoveable
    {
        public ConnectsNode()
        {
            typ = TypeNodeConfig.Connects;
        }

        /// <summary>
        /// Connections move between groups.
        /// </summary>
        public bool CanMoveTo(NodeConfig node) => node is ConnectNode;

        /// <summary>
        /// Adds a connection of the given type.
        /// </summary>
        public ConnectNode NewConnection(ConnectType.enTypeConnect type)
        {
            var connection = new ConnectNode { TypeConnect = type };
            connection.Name = connection.Type?.DisplayName ?? type.ToString();
            AddChild(connection);
            return connection;
        }
    }

    /// <summary>
    /// Конфигурация подключения: the devices polled together on a connection.
    /// </summary>
    public class ConnectConfigNode : NodeConfig, NodeConfig.IMoveable
    {
        public ConnectConfigNode()
        {
            typ = TypeNodeConfig.GROUP_DEVICES;
        }

        /// <summary>
        /// Devices move between configurations.
        /// </summary>
        public bool CanMoveTo(NodeConfig node) => node is DeviceNode;

        /// <summary>
        /// Adds a device of the given dictionary type.
        /// </summary>
        public DeviceNode NewDevice(int typeId)
        {
            var device = new DeviceNode { DeviceType = Utils.Navigator.FindDictonarys(this)?.TypesDevice.ChildNod.OfType<Dictionary.TypeDevice>().FirstOrDefault(t => t.id == typeId) };
            device.Name = device.DeviceType?.DisplayName ?? string.Empty;
            AddChild(device);
            return device;
        }
    }

    /// <summary>
    /// Устройство (прибор учета) of a configuration.
    /// </summary>
    public class DeviceNode : NodeConfig
    {
        public DeviceNode()
        {
            typ = TypeNodeConfig.DeviceNode;
        }

        public ConnectConfigNode ParentConfigNode => ParentNode as ConnectConfigNode;
        private string numbe = string.Empty;

        /// <summary>
        /// Серийный номер.
        /// </summary>
        public string Numbe
        {
            get => numbe;
            set
            {
                numbe = value ?? string.Empty;
                RaisePropertyChanged(nameof(Numbe));
            }
        }
        public Dictionary.TypeDevice DeviceType;

        public override string DisplayName => string.IsNullOrEmpty(Numbe) ? Name : Name + " №" + Numbe;

        /// <summary>
        /// Reads the device's archives off, up to the date, through the reader.
        /// </summary>
        public void ReadOff(DirectReador reader, DateTime date) => reader.ReadOff(this, date);

        protected internal override void Store(NodeProperties properties)
        {
            base.Store(properties);
            properties.Set(nameof(Numbe), Numbe);
            properties.Set(nameof(DeviceType), DeviceType);
        }

        protected internal override void Restore(NodeProperties properties)
        {
            base.Restore(properties);
            Numbe = properties.Get(nameof(Numbe), string.Empty);
            DeviceType = properties.GetNode<Dictionary.TypeDevice>(nameof(DeviceType));
        }
    }

    /// <summary>
    /// УСПД: a data concentrator that polls its own connections and answers on its address.
    /// </summary>
    public class USPDNode : ConnectsNode
    {
        public USPDNode()
        {
            typ = TypeNodeConfig.USPDNODE;
        }

        public bool SlaveOn;
        public IPEndPoint PriorityIP = new IPEndPoint(IPAddress.Loopback, 5555);
        public int MaxRepeat = 3;
        public int TimeOutSend = 1000;

        /// <summary>
        /// The concentrator's structure: its settings, connections, configurations and devices.
        /// </summary>
        public XmlDocument GetStruct()
        {
            var document = new XmlDocument();
            document.LoadXml(ToXml().ToString());
            return document;
        }

        protected internal override void Store(NodeProperties properties)
        {
            base.Store(properties);
            properties.Set(nameof(SlaveOn), SlaveOn);
            properties.Set(nameof(PriorityIP), PriorityIP);
            properties.Set(nameof(MaxRepeat), MaxRepeat);
            properties.Set(nameof(TimeOutSend), TimeOutSend);
        }

        protected internal override void Restore(NodeProperties properties)
        {
            base.Restore(properties);
            SlaveOn = properties.GetBool(nameof(SlaveOn));
            string[] address = properties.Get(nameof(PriorityIP), string.Empty).Split(':');
            if (address.Length == 2 && IPAddress.TryParse(address[0], out IPAddress ip) && int.TryParse(address[1], out int port))
                PriorityIP = new IPEndPoint(ip, port);
            MaxRepeat = properties.GetInt(nameof(MaxRepeat), MaxRepeat);
            TimeOutSend = properties.GetInt(nameof(TimeOutSend), TimeOutSend);
        }
    }

    /// <summary>
    /// УСПД второй версии: a concentrator whose structure is only its connections.
    /// </summary>
    public class USPDNode2 : ConnectsNode
    {
        public USPDNode2()
        {
            typ = TypeNodeConfig.USPDNODE;
        }

        public XmlDocument GetStruct()
        {
            var document = new XmlDocument();
            document.LoadXml(ToXml().ToString());
            return document;
        }
    }

    public class SensorConfig : NodeConfig
    {
    }

    /// <summary>
    /// Метрологические значения.
    /// </summary>
    public class MetrologicalValuesNode : NodeConfig
    {
        public MetrologicalValuesNode()
        {
            typ = TypeNodeConfig.MetrologicalValues;
        }

        public NodeConfig NewMetrologicalValueNode()
        {
            var value = new MetrologicalValue { Name = "Метрологическое значение" };
            AddChild(value);
            return value;
        }
    }

    public class MetrologicalValue : NodeConfig
    {
        public MetrologicalValue()
        {
            typ = TypeNodeConfig.POINTS_LINE_FROM_IVK;
        }
    }

    /// <summary>
    /// Пользовательские значения.
    /// </summary>
    public class UserValuesNode : NodeConfig
    {
        public UserValuesNode()
        {
            typ = TypeNodeConfig.UserValues;
        }

        public NodeConfig NewUserValueNode()
        {
            var value = new UserValue { Name = "Пользовательское значение" };
            AddChild(value);
            return value;
        }
    }

    public class UserValue : NodeConfig
    {
        public UserValue()
        {
            typ = TypeNodeConfig.MODEM_ETHERNET_FROM_IVK;
        }
    }

    /// <summary>
    /// Договорные значения.
    /// </summary>
    public class ContractValuesNode : NodeConfig
    {
        public ContractValuesNode()
        {
            typ = TypeNodeConfig.ContractValues;
        }

        public NodeConfig NewContractValueNode()
        {
            var value = new ContractValue { Name = "Договорное значение" };
            AddChild(value);
            return value;
        }
    }

    public class ContractValue : NodeConfig
    {
        public ContractValue()
        {
            typ = TypeNodeConfig.BORDER_DEVICE_FROM_IVK;
        }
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

    /// <summary>
    /// Задания опроса параметра: one task of each type.
    /// </summary>
    public class TaskParametr
    {
        public Dictionary<TaskTypes, TaskItem> tsk = ((TaskTypes[])Enum.GetValues(typeof(TaskTypes))).ToDictionary(t => t, t => new TaskItem());

        internal void Store(NodeProperties properties)
        {
            foreach (var task in tsk)
            {
                properties.Set("Task" + (int)task.Key + ".DateStart", task.Value.DateStart);
                properties.Set("Task" + (int)task.Key + ".Activ", task.Value.Activ);
                properties.Set("Task" + (int)task.Key + ".Period", task.Value.Period);
            }
        }

        internal void Restore(NodeProperties properties)
        {
            foreach (var task in tsk)
            {
                task.Value.DateStart = properties.GetDate("Task" + (int)task.Key + ".DateStart");
                task.Value.Activ = properties.GetBool("Task" + (int)task.Key + ".Activ");
                task.Value.Period = properties.GetInt("Task" + (int)task.Key + ".Period");
            }
        }
    }

    public class AnalyticsParametersNode : NodeConfig
    {
    }

    /// <summary>
    /// Соединение с базой данных конфигурации (PostgreSQL): its connection and its properties
    /// table.
    /// </summary>
    public class ConnectBDConfig
    {
        public IDbConnection Connection { get; private set; }

        public StorageResponce Connect(BDConnectInfo info)
        {
            Connection = PostgresHelper.Open(info.Host, info.Port, info.BDName, info.LoginAdmin, info.PasswordAdm);
            return Connection != null ? StorageResponce.SUC : StorageResponce.Error;
        }

        public StringDictionary GetBDProperties()
        {
            var properties = new StringDictionary();
            using (IDbCommand command = CreateCommand("SELECT key, value FROM bd_properties"))
            using (IDataReader reader = command.ExecuteReader())
                while (reader.Read())
                    properties[reader.GetString(0)] = reader.IsDBNull(1) ? null : reader.GetString(1);
            return properties;
        }

        /// <summary>
        /// Writes the given properties, adding those that are missing.
        /// </summary>
        public void RefreshBDProperties(string[] keys, string[] values)
        {
            for (int i = 0; i < keys.Length; i++)
                Execute(null, "INSERT INTO bd_properties (key, value) VALUES (@key, @value) ON CONFLICT (key) DO UPDATE SET value = EXCLUDED.value", "key", keys[i], "value", values[i]);
        }

        public void Close()
        {
            Connection?.Close();
            Connection = null;
        }

        protected IDbCommand CreateCommand(string sql, IDbTransaction transaction = null)
        {
            IDbCommand command = Connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = transaction;
            return command;
        }

        protected static void AddParameter(IDbCommand command, string name, object value)
        {
            IDbDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Runs a statement with parameters given as name, value pairs.
        /// </summary>
        protected void Execute(IDbTransaction transaction, string sql, params object[] parameters)
        {
            using (IDbCommand command = CreateCommand(sql, transaction))
            {
                for (int i = 0; i + 1 < parameters.Length; i += 2)
                    AddParameter(command, (string)parameters[i], parameters[i + 1]);
                command.ExecuteNonQuery();
            }
        }
    }

    public class BDConnectPostGre1 : ConnectBDConfig
    {
    }
}
