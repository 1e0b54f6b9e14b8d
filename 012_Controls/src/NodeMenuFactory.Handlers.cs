using BDConfigTepl;
using Microsoft.Data.Sqlite;
using Storgs;
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Drawing;
using System.Windows.Forms;
using Generic = System.Collections.Generic;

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

        public NodeMenuBuilder(NodeConfig.TypeNodeConfig type, ViewContext view, ToolStripItemCollection items, ConfigTreeNode[] nodes)
            : base(type)
        {
            // All three arguments are required; any null throws before base state is used.
            if (((view == null) || (items == null)) || (nodes == null))
            {
                throw new ArgumentNullException(StringLookup.Get(-1511612456));
            }
            this.view = view;
            this.items = items;
            this.nodes = nodes;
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
            var found = new Generic.List<ConfigTreeNode>();
            var shown = new Generic.List<NodeConfig>();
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
        private static bool Find(ConfigTreeNode node, string text, Generic.List<ConfigTreeNode> found, Generic.List<NodeConfig> shown)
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
            var free = new Generic.List<NodeConfig>();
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
        /// <summary>
        /// Fills the template (an xml file) with the configuration: every element whose type
        /// attribute names a node class gets the nodes of that class, and saves it to a file.
        /// </summary>
        public void SaveByTemplate(NodeConfig[] nodes)
        {
            XElement template = XElement.Load(FilePath);
            var all = new Generic.List<NodeConfig>();
            Utils.Navigator.ReqursiveLoop(nodes[0], (NodeConfig n) => all.Add(n));
            foreach (XElement element in template.DescendantsAndSelf().Where(e => e.Attribute("type") != null).ToArray())
                element.Add(all.Where(n => n.GetType().Name == (string)element.Attribute("type")).Select(n => n.ToXml()));
            NodeActions.SaveXml(template, Path.GetFileNameWithoutExtension(FilePath));
        }
    }

    private sealed partial class NodeActions
    {
        private static bool sqliteProviderSet;

        private static BDNode Bd(NodeConfig[] nodes) => Utils.Navigator.FindBDNode(nodes[0]);

        private static string Quote(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";

        /// <summary>
        /// Creates an empty table of text columns in the configuration database.
        /// </summary>
        public void AddTable(NodeConfig[] nodes)
        {
            object[] result = InputDialog.Show("Новая таблица", new object[] { "Наименование", string.Empty, "Столбцы (через запятую)", string.Empty });
            if (result == null || string.IsNullOrEmpty((string)result[0]))
                return;
            string[] columns = ((string)result[1]).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).Where(c => c.Length > 0).ToArray();
            try
            {
                Execute(Bd(nodes).BDConnection, null, "CREATE TABLE " + Quote((string)result[0]) + " (" + string.Join(", ", columns.Select(c => Quote(c) + " text")) + ")");
            }
            catch (System.Data.Common.DbException ex)
            {
                PlatformTools.ext.GuiHelper.ShowDialog(ex.Message, true);
            }
        }

        /// <summary>
        /// Copies a table of a SQLite file, its columns and rows, into a new table of the same
        /// name in the configuration database.
        /// </summary>
        public void AddTableFromFile(NodeConfig[] nodes)
        {
            string file = ChooseFile(new OpenFileDialog { CheckFileExists = true, DefaultExt = "sqlite", Filter = "Файлы SQLite|*.sqlite|Все файлы|*.*" });
            if (file == null)
                return;
            if (!sqliteProviderSet)
            {
                SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3());
                sqliteProviderSet = true;
            }
            try
            {
                CopyTable(nodes, file);
            }
            catch (System.Data.Common.DbException ex)
            {
                PlatformTools.ext.GuiHelper.ShowDialog(ex.Message, true);
            }
        }

        /// <summary>
        /// Copies the table chosen of those of the SQLite file.
        /// </summary>
        private static void CopyTable(NodeConfig[] nodes, string file)
        {
            using (var sqlite = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Mode = SqliteOpenMode.ReadOnly }.ToString()))
            {
                sqlite.Open();
                var tables = new Generic.List<object>();
                using (SqliteCommand command = new SqliteCommand("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name", sqlite))
                using (SqliteDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        tables.Add(reader.GetString(0));
                object[] result = InputDialog.Show("Таблица из файла", new object[] { "Таблица", tables.ToArray() });
                if (result == null || result[0] == null)
                    return;
                string table = (string)result[0];
                IDbConnection connection = Bd(nodes).BDConnection;
                int count = 0;
                var declared = new Generic.List<string>();
                using (SqliteCommand command = new SqliteCommand("PRAGMA table_info(" + Quote(table) + ")", sqlite))
                using (SqliteDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        declared.Add(reader.GetString(2));
                using (SqliteCommand command = new SqliteCommand("SELECT * FROM " + Quote(table), sqlite))
                using (SqliteDataReader reader = command.ExecuteReader())
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    // Columns get the types of their SQLite affinity by their declared types (a
                    // column declared without one keeps any value: text); values of a text column
                    // are written as text whatever SQLite kept them as.
                    var types = declared.Select(PostgresType).ToArray();
                    var names = Enumerable.Range(0, reader.FieldCount).Select(i => Quote(reader.GetName(i))).ToArray();
                    Execute(connection, transaction, "CREATE TABLE " + Quote(table) + " (" + string.Join(", ", names.Select((n, i) => n + " " + types[i])) + ")");
                    string insert = "INSERT INTO " + Quote(table) + " (" + string.Join(", ", names) + ") VALUES (" + string.Join(", ", names.Select((n, i) => "@p" + i)) + ")";
                    while (reader.Read())
                    {
                        object[] values = new object[reader.FieldCount * 2];
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            values[i * 2] = "p" + i;
                            values[i * 2 + 1] = types[i] == "text" && !reader.IsDBNull(i) ? Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture) : reader.GetValue(i);
                        }
                        Execute(connection, transaction, insert, values);
                        count++;
                    }
                    transaction.Commit();
                }
                PlatformTools.ext.GuiHelper.ShowDialog(string.Format("Таблица \"{0}\" добавлена, строк: {1}.", table, count), false);
            }
        }

        /// <summary>
        /// The PostgreSQL type of a SQLite column by the affinity rules of its declared type.
        /// </summary>
        private static string PostgresType(string declared)
        {
            declared = (declared ?? string.Empty).ToUpperInvariant();
            if (declared.Contains("INT"))
                return "bigint";
            if (declared.Contains("REAL") || declared.Contains("FLOA") || declared.Contains("DOUB"))
                return "double precision";
            if (declared.Contains("BLOB"))
                return "bytea";
            return "text";
        }

        /// <summary>
        /// Runs a statement with parameters given as name, value pairs.
        /// </summary>
        private static void Execute(IDbConnection connection, IDbTransaction transaction, string sql, params object[] parameters)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.Transaction = transaction;
                for (int i = 0; i + 1 < parameters.Length; i += 2)
                {
                    IDbDataParameter parameter = command.CreateParameter();
                    parameter.ParameterName = (string)parameters[i];
                    parameter.Value = parameters[i + 1];
                    command.Parameters.Add(parameter);
                }
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The file chosen in the dialog, or null.
        /// </summary>
        private static string ChooseFile(FileDialog dialog)
        {
            using (dialog)
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
        }

        private static string ChooseBackup(FileDialog dialog)
        {
            dialog.DefaultExt = "backup";
            dialog.Filter = "Резервные копии базы данных|*.backup|Все файлы|*.*";
            return ChooseFile(dialog);
        }

        /// <summary>
        /// Runs a PostgreSQL tool (from PATH) on the database; its output when it failed, else
        /// null.
        /// </summary>
        private static string RunTool(string tool, string arguments, BDConnectInfo info)
        {
            string output = null;
            int code = PlatformTools.ext.ProcessHelper.ExecuteProgram(tool, string.Format("-h {0} -p {1} -U {2} {3}", info.Host, info.Port, info.LoginAdmin, arguments),
                new Generic.Dictionary<string, string> { { "PGPASSWORD", info.PasswordAdm } }, ref output);
            if (code == 0)
                return null;
            Logging.Logger.Error(output);
            return output;
        }

        public void RestoreDatabase(NodeConfig[] nodes)
        {
            Restore(nodes, null);
        }

        /// <summary>
        /// Only the tables and other objects of the backup, without their data.
        /// </summary>
        public void RestoreDatabaseStructure(NodeConfig[] nodes)
        {
            Restore(nodes, "-s");
        }

        /// <summary>
        /// Replaces the database (or its structure) by the backup's; the program then restarts
        /// to read the configuration anew, without writing its own over it.
        /// </summary>
        private static void Restore(NodeConfig[] nodes, string options)
        {
            string file = ChooseBackup(new OpenFileDialog { CheckFileExists = true });
            if (file == null || !PlatformTools.ext.GuiHelper.ShowDialogQuery("Данные базы данных будут заменены данными из файла. Продолжить?", false))
                return;
            BDConnectInfo info = Bd(nodes).BdIndo.ConnectInfo;
            bool restored = options == null ? PostgresHelper.RestoreDump(null, file, info)
                : RunTool("pg_restore", string.Format("{0} --clean --if-exists -d {1} \"{2}\"", options, info.BDName, file), info) == null;
            if (!restored)
            {
                PlatformTools.ext.GuiHelper.ShowDialog(string.Format("Не удалось восстановить базу данных из файла \"{0}\" (см. журнал).", file), true);
                return;
            }
            PlatformTools.ext.GuiHelper.ShowDialog("База данных восстановлена. Программа будет перезапущена.", false);
            PlatformTools.ext.ProcessHelper.Restart();
        }

        public void SaveDatabase(NodeConfig[] nodes)
        {
            string file = ChooseBackup(new SaveFileDialog { AddExtension = true });
            if (file == null)
                return;
            BDConnectInfo info = Bd(nodes).BdIndo.ConnectInfo;
            string error = RunTool("pg_dump", string.Format("-Fc -f \"{0}\" {1}", file, info.BDName), info);
            if (error != null)
                PlatformTools.ext.GuiHelper.ShowDialog(error, true);
        }

        /// <summary>
        /// Saves the xml to a file the user chooses, in the encoding of the program's other xml
        /// files.
        /// </summary>
        internal static void SaveXml(XElement xml, string name)
        {
            string file = ChooseFile(new SaveFileDialog { AddExtension = true, FileName = name, DefaultExt = "xml", Filter = "Конфигурационные файлы|*.xml|Все файлы|*.*" });
            if (file == null)
                return;
            using (var writer = new XmlTextWriter(file, Encoding.GetEncoding(1251)) { Formatting = Formatting.Indented })
                xml.Save(writer);
        }

        /// <summary>
        /// The IL3500's polling area: the connections with their devices, and the dictionaries
        /// as its templates.
        /// </summary>
        public void SaveIl3500Data(NodeConfig[] nodes)
        {
            BDNode bd = Bd(nodes);
            SaveXml(new XElement("IL3500", bd.Places.Connects?.ToXml(), bd.Dictionaries.ToXml()), "IL3500");
        }

        /// <summary>
        /// The IL5000's: the whole places' tree (with the connections) and the dictionaries.
        /// </summary>
        public void SaveIl5000Data(NodeConfig[] nodes)
        {
            BDNode bd = Bd(nodes);
            SaveXml(new XElement("IL5000", bd.Places.ToXml(), bd.Dictionaries.ToXml()), "IL5000");
        }

        public void ExitApplication(NodeConfig[] nodes)
        {
            Program.GetMainForm().ExitApplication();
        }

        public void RestartApplication(NodeConfig[] nodes)
        {
            PlatformTools.ext.ProcessHelper.Restart();
        }
    }
}
