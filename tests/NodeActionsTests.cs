using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using BDConfigTepl;
using BDConfigTepl.Assessment;
using Xunit;

/// <summary>
/// The node actions of the main window's menus, as a user reaches them: the trees' right-click
/// menus and the configuration-table menu; what they change is saved on closing and read back.
/// </summary>
[Collection("AppDir")]
public class NodeActionsTests : IDisposable
{
    string database = MainWindow.CreateDatabase();
    MainForm2 form;
    AssessmentPanel panel;
    ViewContext places, connects;

    public NodeActionsTests()
    {
        MainWindow.Fill(database);
        Start();
    }

    void Start()
    {
        form = MainWindow.Start(database);
        panel = MainWindow.Get<AssessmentPanel>(form, "assessmentPanel");
        places = MainWindow.Get<ViewContext>(panel, "tableBD");
        connects = MainWindow.Get<ViewContext>(panel, "tableConnects");
    }

    public void Dispose()
    {
        if (!form.IsDisposed)
            MainWindow.Close(form);
        MainWindow.DropDatabase(database);
    }

    BDNode Bd => panel.CurrentNode.ParentBDNode;
    Node Point(string name) => panel.CurrentNode.ChildNod.OfType<Node>().First(n => n.Name == name);
    ConnectConfigNode Configuration => (ConnectConfigNode)panel.CurrentNode.Connects.ChildNod.First().ChildNod.First();

    /// <summary>
    /// The configuration-table menu of the places (tree == places) or of the connections.
    /// </summary>
    ToolStripItemCollection TableMenu()
    {
        var menu = MainWindow.Get<ToolStripMenuItem>(panel, "ConfigurationTableMenu");
        typeof(AssessmentPanel).GetMethod("menu_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { menu, EventArgs.Empty });
        return menu.DropDownItems;
    }

    BDNode CloseAndReload()
    {
        MainWindow.Close(form);
        return MainWindow.Load(database);
    }

    [Fact]
    public void NewDatabaseBringsTheEntriesThePointResourceConnectionAndDeviceAreAddedFrom()
    {
        MainWindow.Close(form);
        MainWindow.DropDatabase(database);
        database = MainWindow.CreateDatabase();
        Start();
        using (new Dialogs(Dialogs.Fill("Объект 1", "Место учета"), Dialogs.Fill("Электроэнергия"), Dialogs.Fill("Линия", "К1", "LPT"), Dialogs.Fill("PulsarM", "2001")))
        {
            MainWindow.Click(TableMenu(), "FULL_REQUEST");
            MainWindow.Click(MainWindow.Menu(places, Point("Объект 1")), "I_READ_DATA");
            MainWindow.Click(TableMenu(), "EDIT_PROPERTES");
            MainWindow.Click(MainWindow.Menu(connects, panel.CurrentNode.Connects.ChildNod.Single().ChildNod.Single()), StringLookup.Get(-1511604392));
        }
        Assert.Equal(new[] { "Объект 1", " Электроэнергия" }, MainWindow.Rows(places));
        Assert.Equal(new[] { "Линия", " К1", "  PulsarM №2001" }, MainWindow.Rows(connects));

        BDNode read = CloseAndReload();
        Assert.Equal(new[] { "Широта", "Долгота" }, read.Places.ChildNod.OfType<Node>().Single().TypePlace.AdditionProperties.ChildNod.Select(n => n.Name));
        var device = (DeviceNode)read.Places.Connects.ChildNod.Single().ChildNod.Single().ChildNod.Single();
        Assert.NotNull(DeviceTools.DeviceInitializer.Init(device.DeviceType.Model, null));
    }

    [Fact]
    public void DeletingDevicesOffersToDeleteTheConfigurationLeftEmpty()
    {
        var devices = Configuration.ChildNod.ToArray();
        using (var dialogs = new Dialogs())
        {
            MainWindow.Click(MainWindow.Menu(connects, devices), "Удалить");
            Assert.Equal(new[] { "Удалить устройства: \r\n'Pulsar №1001' 'Pulsar №1002'", "Удалить пустые конфигурации: \r\n'Конфигурация'" }, dialogs.Messages);
        }
        Assert.Equal(new[] { "HAND" }, MainWindow.Rows(connects));
        Assert.Empty(CloseAndReload().Places.Connects.ChildNod.Single().ChildNod);
    }

    [Fact]
    public void PollingDateIsSetUnderAPointWithASecondConcentrator()
    {
        Node point = Point("Котельная 1");
        point.AddUSPD2();
        var groupType = (BDConfigTepl.Dictionary.TypeResourceGroup)point.Resource.Single().Type.ChildNod.Single();
        ResourceParameter q = point.Resource.Single().NewResourceGroup(groupType).NewResourceParametr((BDConfigTepl.Dictionary.TypeResourceParameter)groupType.ChildNod.First());
        DateTime date = DateTime.Today.AddHours(-3);
        using (new Dialogs(Dialogs.Fill(date)))
            MainWindow.Click(MainWindow.Menu(places, point), "Установить дату опроса");
        Assert.Equal(date, q.ReadingTime);
    }

    [Fact]
    public void ConnectionsConfigurationsAndDevicesAreAdded()
    {
        string addresses = Path.GetTempFileName();
        File.WriteAllText(addresses, "3001\r\n\r\n  3002 \r\n", Encoding.GetEncoding(1251));
        using (var dialogs = new Dialogs(Dialogs.Fill("Линия", "К1", "LPT"), Dialogs.Fill("Модем", "К2", "GSM"), Dialogs.Fill("К3"),
            Dialogs.Fill("Pulsar", "2001"), Dialogs.Fill("Pulsar", new FileInfo(addresses))))
        {
            MainWindow.Click(TableMenu(), "EDIT_PROPERTES");
            MainWindow.Click(TableMenu(), "EDIT_PROPERTES");
            NodeConfig[] added = panel.CurrentNode.Connects.ChildNod.Skip(1).ToArray();
            // a dial-up connection takes one configuration only
            MainWindow.Click(MainWindow.Menu(connects, added[1]), StringLookup.Get(-1511604631));
            Assert.Equal("Тип подключения 'Модем' 'GSM' позволяет использовать только одну конфигурацию на подключение.", dialogs.Messages.Single());

            NodeConfig k1 = added[0].ChildNod.Single();
            MainWindow.Click(MainWindow.Menu(connects, k1), StringLookup.Get(-1511604392));
            MainWindow.Click(MainWindow.Menu(connects, k1), StringLookup.Get(-1511604746));
            Assert.Equal("Добавлено 2 устройство в каталог устройств \"Pulsar\"", dialogs.Messages.Last());
        }
        Assert.Equal(new[] { "HAND", " Конфигурация", "  Pulsar №1001", "  Pulsar №1002", "Линия", " К1", "  Pulsar №2001", "  Pulsar №3001", "  Pulsar №3002", "Модем", " К2" },
            MainWindow.Rows(connects));

        var connections = CloseAndReload().Places.Connects.ChildNod.OfType<ConnectNode>().ToArray();
        Assert.Equal(new[] { ConnectType.enTypeConnect.HAND, ConnectType.enTypeConnect.LPT, ConnectType.enTypeConnect.GSM }, connections.Select(c => c.TypeConnect).ToArray());
        Assert.Equal(new[] { "2001", "3001", "3002" }, connections[1].ChildNod.Single().ChildNod.Cast<DeviceNode>().Select(d => d.Numbe));
    }

    [Fact]
    public void PointsResourcesGroupsAndParametersAreAdded()
    {
        var start = new DateTime(2026, 12, 1, 8, 0, 0);
        using (new Dialogs(Dialogs.Fill("Котельная 3", "Котельная"), Dialogs.Fill("Теплоэнергия"), Dialogs.Fill("Текущие"),
            Dialogs.Fill("Q", start, true, false, false, false, false, false, true, 900)))
        {
            MainWindow.Click(TableMenu(), "FULL_REQUEST");
            Node point = Point("Котельная 3");
            MainWindow.Click(MainWindow.Menu(places, point), "I_READ_DATA");
            MainWindow.Click(MainWindow.Menu(places, point.Resource.Single()), StringLookup.Get(-1511607501));
            MainWindow.Click(MainWindow.Menu(places, point.Resource.Single().GroupParametrs.Single()), StringLookup.Get(-1511608290));
        }
        Assert.Equal(new[] { "Котельная 3", " Теплоэнергия", "  Текущие", "   Q" }, MainWindow.Rows(places).Skip(4));

        var parameter = (ResourceParameter)CloseAndReload().Places.ChildNod.OfType<Node>().Last().Resource.Single().GroupParametrs.Single().ChildNod.Single();
        Assert.Equal("Котельная", ((Node)parameter.ParentResourceGroup.ParentResource.ParentNode).TypePlace.Name);
        Assert.Equal(new[] { true, false, false, false, false, false, true }, parameter.ParametrTasks.tsk.Values.Select(t => t.Activ));
        Assert.All(parameter.ParametrTasks.tsk.Values, t => Assert.Equal((start, 900), (t.DateStart, t.Period)));
    }

    [Fact]
    public void DictionaryEntriesAndValueNodesAreAdded()
    {
        var dictionaries = Bd.Dictionaries;
        var items = new ToolStrip().Items;
        foreach (NodeConfig node in new NodeConfig[] { dictionaries.TypesPlace, dictionaries.TypesSensor, dictionaries.MetrologicalValues, dictionaries.UserValues, dictionaries.ContractValues })
        {
            items.Clear();
            FontHelper.BuildMenu(items, places, new[] { node }, true, 0, false);
            MainWindow.Click(items, "ONLY_MODEM_INIT");
        }
        var typePlace = (BDConfigTepl.Dictionary.TypePlaceNode)dictionaries.TypesPlace.ChildNod.Last();
        items.Clear();
        FontHelper.BuildMenu(items, places, new NodeConfig[] { typePlace.AdditionProperties }, true, 0, false);
        MainWindow.Click(items, "ONLY_MODEM_INIT");

        var read = CloseAndReload().Dictionaries;
        Assert.Equal(new[] { "Место учета", "Котельная", "Тип места учета" }, read.TypesPlace.ChildNod.Select(n => n.Name));
        Assert.Equal("Свойство", read.TypesPlace.ChildNod.Cast<BDConfigTepl.Dictionary.TypePlaceNode>().Last().AdditionProperties.ChildNod.Single().Name);
        Assert.Equal(new[] { "Тип датчика", "Метрологическое значение", "Пользовательское значение", "Договорное значение" },
            new NodeConfig[] { read.TypesSensor, read.MetrologicalValues, read.UserValues, read.ContractValues }.Select(n => n.ChildNod.Single().Name));
    }

    [Fact]
    public void CopiedConfigurationIsPastedOntoNodesOfItsType()
    {
        ConnectConfigNode second = ((ConnectNode)Configuration.ParentNode).NewCongiguration();
        second.Name = "Вторая";
        MainWindow.Click(MainWindow.Menu(connects, Configuration), "Копировать конфигурацию");
        Assert.Null(MainWindow.Find(MainWindow.Menu(places, Point("Котельная 1")), "Вставить конфигурацию"));
        MainWindow.Click(MainWindow.Menu(connects, second), "Вставить конфигурацию");

        var read = CloseAndReload().Places.Connects.ChildNod.Single().ChildNod.ToArray();
        Assert.Equal(new[] { "Конфигурация", "Вторая" }, read.Select(n => n.Name));
        Assert.Equal(new[] { "1001", "1002" }, read[1].ChildNod.Cast<DeviceNode>().Select(d => d.Numbe));
    }

    [Fact]
    public void ConcentratorIsAddedWithAConnectionAndItsStructureSaved()
    {
        string file = Path.Combine(Path.GetTempPath(), "uspd-" + Guid.NewGuid().ToString("N") + ".xml");
        Node point = Point("Котельная 1");
        using (new Dialogs(Dialogs.Fill("Порт 1", "К1"), Dialogs.SaveAs(file)))
        {
            MainWindow.Click(MainWindow.Menu(places, point), "RESPONSE_KD_CONFIG_MQTT");
            var uspd = point.ChildNod.OfType<USPDNode>().Single();
            MainWindow.Click(MainWindow.Menu(places, uspd), "DISCOVERY_DEVICES");
            Assert.Contains("Порт 1", MainWindow.Rows(connects));
            MainWindow.Click(MainWindow.Menu(places, uspd), "SET_RASP_DAY_СOPY");
        }
        var saved = System.Xml.Linq.XElement.Load(file);
        Assert.Equal("USPDNode", (string)saved.Attribute("type"));
        Assert.Equal("Порт 1", (string)saved.Element("node").Attribute("name"));

        var read = CloseAndReload().Places.ChildNod.OfType<Node>().First().ChildNod.OfType<USPDNode>().Single();
        Assert.Equal(ConnectType.enTypeConnect.HAND, ((ConnectNode)read.ChildNod.Single()).TypeConnect);
    }

    [Fact]
    public void SearchMarksFoundNodesAndRestoreBringsTheRestBack()
    {
        using (new Dialogs(Dialogs.Fill("котельная 2")))
            MainWindow.Click(MainWindow.Menu(connects, Configuration.ChildNod.First()), "Поиск ...");
        Assert.Equal(new[] { "Котельная 2", " Теплоэнергия" }, MainWindow.Rows(places));
        var found = ConfigTreeNode.GetNodeOf(Point("Котельная 2"));
        Assert.True(found.GetIsMarked());
        Assert.Equal(System.Drawing.Color.DeepSkyBlue, new ColoredTreeRenderer { ListItem = new BrightIdeasSoftware.OLVListItem(found) }.GetForegroundColor());

        typeof(AssessmentPanel).GetMethod("WorkspaceP1_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { null, EventArgs.Empty });
        Assert.Equal(new[] { "Котельная 1", " Теплоэнергия", "Котельная 2", " Теплоэнергия" }, MainWindow.Rows(places));
        Assert.True(found.IsSelected());
    }

    [Fact]
    public void DeviceDraggedOntoAnotherConfigurationMovesThere()
    {
        ConnectConfigNode second = ((ConnectNode)Configuration.ParentNode).NewCongiguration();
        second.Name = "Вторая";
        DeviceNode device = (DeviceNode)Configuration.ChildNod.First();
        MainWindow.Rows(connects);
        // The connections tree's list binder, with a drag started on the device's row.
        object binder = ((Delegate)typeof(BrightIdeasSoftware.ObjectListView).GetField("ItemsChanged", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(connects)).Target;
        binder.GetType().GetField("dragIndex", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(binder, connects.IndexOf(ConfigTreeNode.GetNodeOf(device)));
        var target = connects.PointToScreen(connects.GetItemRect(connects.IndexOf(ConfigTreeNode.GetNodeOf(second))).Location + new System.Drawing.Size(40, 3));
        var drop = new DragEventArgs(new DataObject(new[] { ConfigTreeNode.GetNodeOf(device) }), 0, target.X, target.Y, DragDropEffects.Move, DragDropEffects.None);
        foreach (var handler in new[] { "OnDragOver", "OnDragDrop" })
            binder.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(binder, new object[] { connects, drop });
        Assert.Equal(DragDropEffects.Move, drop.Effect);
        Assert.Same(second, device.ParentNode);

        var read = CloseAndReload().Places.Connects.ChildNod.Single().ChildNod.ToArray();
        Assert.Equal(new[] { "1002" }, read[0].ChildNod.Cast<DeviceNode>().Select(d => d.Numbe));
        Assert.Equal(new[] { "1001" }, read[1].ChildNod.Cast<DeviceNode>().Select(d => d.Numbe));
    }
}
