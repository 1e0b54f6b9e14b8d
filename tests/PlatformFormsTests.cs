using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using BDConfigTepl;
using BDConfigTepl.Assessment;
using BDConfigTepl.Dictionary;
using PlatformTools;
using PlatformTools.ext;
using UspdController;
using Xunit;

/// <summary>
/// The dialogs of the node actions (PlatformTools forms, InputDialog's file link, the section
/// host), each driven from a timer on its modal loop, on a database of their own.
/// </summary>
[Collection("AppDir")]
public class PlatformFormsTests : IDisposable
{
    string database;
    BDNode bd;
    readonly string folder = Path.Combine(Path.GetTempPath(), "forms_" + Guid.NewGuid().ToString("N"));

    public PlatformFormsTests()
    {
        Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
        if (database != null)
        {
            bd.bdconnect.Close();
            MainWindow.DropDatabase(database);
        }
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// A new database whose place, resource and device types are two place types, a resource type
    /// of one group of two parameters and one without, a device type; two points, the first with
    /// that resource; saved, so references have ids.
    /// </summary>
    BDNode Open()
    {
        database = MainWindow.CreateDatabase();
        using (var connection = MainWindow.Open(database))
        using (var command = new Npgsql.NpgsqlCommand("DELETE FROM nodes WHERE parent_id IN (SELECT id FROM nodes WHERE type IN ('TypesPlaceNode', 'TypesResourceNode', 'TypesDeviceNode'))", connection))
            command.ExecuteNonQuery();
        bd = MainWindow.Load(database);
        bd.Dictionaries.TypesPlace.AddChild(new TypePlaceNode { Name = "Котельная" });
        bd.Dictionaries.TypesPlace.AddChild(new TypePlaceNode { Name = "ЦТП" });
        var heat = new TypeResource { Name = "Теплоэнергия" };
        var hourly = new TypeResourceGroup { Name = "Часовые" };
        hourly.AddChild(new TypeResourceParameter { Name = "Q" });
        hourly.AddChild(new TypeResourceParameter { Name = "M" });
        heat.AddChild(hourly);
        bd.Dictionaries.TypesResource.AddChild(heat);
        bd.Dictionaries.TypesResource.AddChild(new TypeResource { Name = "Вода" });
        bd.Dictionaries.TypesDevice.AddChild(new TypeDevice { Name = "Pulsar", Model = 1 });
        foreach (string name in new[] { "Котельная 1", "Котельная 2" })
            bd.Places.AddChild(new Node(name, "", (TypePlaceNode)bd.Dictionaries.TypesPlace.ChildNod.First()));
        Point(0).NewResource(heat);
        bd.bdconnect.Save(bd);
        return bd;
    }

    Node Point(int index) => bd.Places.ChildNod.OfType<Node>().ElementAt(index);

    /// <summary>
    /// Saves the configuration and reads it back as a fresh start does.
    /// </summary>
    BDNode SaveAndReload()
    {
        bd.bdconnect.Save(bd);
        BDNode loaded = MainWindow.Load(database);
        loaded.bdconnect.Close();
        return loaded;
    }

    static string Tree(NodeConfig node) => node.DisplayName + (node.ChildCount > 0 ? "(" + string.Join(",", node.ChildNod.Select(Tree)) + ")" : "");

    static NodeContextMenu Menu() => new NodeContextMenu(NodeConfig.TypeNodeConfig.TERMINAL_USPD, new List<ConfigNodeBase>());

    /// <summary>
    /// Runs show, which opens a modal window, and hands the new window to drive from a timer on
    /// its message loop; what drive throws closes the window and is rethrown here.
    /// </summary>
    static void Drive(Action show, Action<Form> drive)
    {
        var before = Application.OpenForms.Cast<Form>().ToList();
        Exception error = null;
        var timer = new Timer { Interval = 50 };
        timer.Tick += delegate
        {
            Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !before.Contains(f) && f.Visible);
            if (form == null)
                return;
            timer.Stop();
            try
            {
                drive(form);
            }
            catch (Exception ex)
            {
                error = ex;
                form.Close();
            }
        };
        timer.Start();
        show();
        timer.Dispose();
        if (error != null)
            ExceptionDispatchInfo.Capture(error).Throw();
    }

    static IEnumerable<Control> All(Control root) => root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    static T Find<T>(Control root, Func<T, bool> match = null) where T : Control => All(root).OfType<T>().First(c => match == null || match(c));

    static Button FindButton(Control root, string text) => Find<Button>(root, b => b.Text == text);

    static void Ok(Form form) => ((Button)form.AcceptButton).PerformClick();

    static void Click(Control control) => typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });

    /// <summary>
    /// Answers Mono's file dialog window with the path, as typed into its name box and confirmed.
    /// </summary>
    static FileDialog AnswerFileDialog(Form form, string path)
    {
        var dialog = (FileDialog)form.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        var name = (ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
        name.Text = path;
        typeof(FileDialog).GetMethod("OnClickOpenSaveButton", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, new object[] { null, EventArgs.Empty });
        return dialog;
    }

    [Fact]
    public void InsertResourcesGivesEachPointTheCheckedTypesItLacks()
    {
        Open();
        Drive(() => Menu().ShowInsertResources(new NodeConfig[] { Point(0), Point(1) }), form =>
        {
            var types = Find<CheckedListBox>(form);
            Assert.Equal(new[] { "Теплоэнергия", "Вода" }, types.Items.Cast<object>().Select(t => t.ToString()));
            types.SetItemChecked(0, true);
            types.SetItemChecked(1, true);
            Ok(form);
        });

        Node[] points = SaveAndReload().Places.ChildNod.OfType<Node>().ToArray();
        Assert.Equal("Котельная 1(Теплоэнергия,Вода)", Tree(points[0]));
        Assert.Equal("Котельная 2(Теплоэнергия(Часовые(Q,M)),Вода)", Tree(points[1]));
        Assert.Equal("Q", points[1].Resource[0].GroupParametrs[0].ChildNod.OfType<ResourceParameter>().First().Type.Name);
    }

    [Fact]
    public void PatternIsSavedFromOnePointAndAppliedToAnother()
    {
        Open();
        var images = new ImageList();
        using (var form = new PlacePaternEditForm(Point(0), images, folder))
        {
            form.CreatePatern(Point(0), images);
            Drive(() => form.ShowDialog(), f =>
            {
                Assert.Equal("Котельная 1", Find<TreeView>(f).Nodes[0].Text);
                Find<TextBox>(f).Text = "Котельная с теплом";
                FindButton(f, "Сохранить как шаблон").PerformClick();
                f.Close();
            });
        }
        Assert.Equal(Point(0).ToXml().ToString(), XElement.Load(Path.Combine(folder, "Котельная с теплом.pattern.xml")).ToString());

        using (var form = new PlacePaternEditForm(Point(1), images, folder))
        {
            form.CreatePatern(Point(1), images);
            Drive(() => form.ShowDialog(), f =>
            {
                var patterns = Find<ListBox>(f);
                Assert.Equal(new[] { "Котельная с теплом" }, patterns.Items.Cast<string>());
                patterns.SelectedIndex = 0;
                FindButton(f, "Применить к месту учета").PerformClick();
                Assert.Equal("Теплоэнергия", Find<TreeView>(f).Nodes[0].Nodes[0].Text);
                f.Close();
            });
        }

        Node applied = SaveAndReload().Places.ChildNod.OfType<Node>().ElementAt(1);
        Assert.Equal("Котельная 2(Теплоэнергия)", Tree(applied));
        Assert.Equal(Point(0).Resource[0].Type.id, applied.Resource[0].Type.id);
    }

    [Fact]
    public void ComplexEditWritesNameAddressAndTypeOfEachPoint()
    {
        Open();
        var central = (TypePlaceNode)bd.Dictionaries.TypesPlace.ChildNod.Last();
        Drive(() => Menu().EditPlaceComplex(new NodeConfig[] { Point(0), Point(1) }), form =>
        {
            var grid = Find<DataGridView>(form);
            Assert.Equal(new object[] { "Котельная 1", "Котельная 2" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));
            grid.Rows[1].Cells[0].Value = "ЦТП 2";
            grid.Rows[1].Cells[1].Value = "ул. Мира, 5";
            grid.Rows[1].Cells[2].Value = central;
            Ok(form);
        });

        Node[] points = SaveAndReload().Places.ChildNod.OfType<Node>().ToArray();
        Assert.Equal(new[] { "Котельная 1|", "ЦТП 2|ул. Мира, 5" }, points.Select(p => p.Name + "|" + p.Address));
        Assert.Equal(new[] { "Котельная", "ЦТП" }, points.Select(p => p.TypePlace.Name));
    }

    [Fact]
    public void InsertDevicesAddsListedAndCountedSerialsToEveryConfiguration()
    {
        Open();
        Point(0).AddConnectionGroup(true);
        ConnectNode connection = Point(0).Connects.NewConnection(ConnectType.enTypeConnect.HAND);
        var configurations = new NodeConfig[] { connection.NewCongiguration(), connection.NewCongiguration() };
        Drive(() => Menu().InsertDevices(configurations), form =>
        {
            Assert.Equal("Pulsar", Find<ComboBox>(form).Text);
            Find<TextBox>(form, t => t.Multiline).Text = "1001\r\n\r\n 1002 \r\n";
            Ok(form);
        });
        Drive(() => Menu().InsertDevices(configurations.Take(1).ToArray()), form =>
        {
            Find<RadioButton>(form, r => r.Text == "Диапазон номеров:").Checked = true;
            var numbers = All(form).OfType<NumericUpDown>().ToArray();
            numbers[0].Value = 5000;
            numbers[1].Value = 3;
            Ok(form);
        });

        ConnectConfigNode[] loaded = SaveAndReload().Places.ChildNod.OfType<Node>().First().Connects.ChildNod.First().ChildNod.OfType<ConnectConfigNode>().ToArray();
        Assert.Equal(new[] { "1001", "1002", "5000", "5001", "5002" }, loaded[0].ChildNod.OfType<DeviceNode>().Select(d => d.Numbe));
        Assert.Equal(new[] { "1001", "1002" }, loaded[1].ChildNod.OfType<DeviceNode>().Select(d => d.Numbe));
        Assert.All(loaded[0].ChildNod.OfType<DeviceNode>(), d => Assert.Equal("Pulsar", d.DeviceType.Name));
    }

    [Fact]
    public void PastedRowsBecomePointsOfTheChosenType()
    {
        Open();
        Drive(() => Menu().PasteFromExcel(new NodeConfig[] { bd.Places }), form =>
        {
            Find<TextBox>(form, t => t.Multiline).Text = "Котельная 3\tул. Мира, 5\textra\r\n\t\r\nКотельная 4\r\n";
            Find<ComboBox>(form).SelectedIndex = 1;
            Ok(form);
        });

        Node[] added = SaveAndReload().Places.ChildNod.OfType<Node>().Skip(2).ToArray();
        Assert.Equal(new[] { "Котельная 3|ул. Мира, 5|ЦТП", "Котельная 4||ЦТП" }, added.Select(p => p.Name + "|" + p.Address + "|" + p.TypePlace.Name));
    }

    [Fact]
    public void ExportWritesThePointUnderTheDatabase()
    {
        Open();
        string file = Path.Combine(folder, "export.xml");
        Drive(() => Menu().ExportElectro(new NodeConfig[] { Point(0) }), form => AnswerFileDialog(form, file));

        XElement root = XElement.Load(file);
        Assert.Equal("database", root.Name.LocalName);
        Assert.Equal(database, (string)root.Attribute("name"));
        Assert.Equal(Point(0).ToXml().ToString(), root.Element("node").ToString());
    }

    /// <summary>
    /// A concentrator under the first point that answers at the USPD stand-in.
    /// </summary>
    USPDNode Concentrator(UspdDevice.Device device)
    {
        var uspd = (USPDNode)Point(0).AddUSPD();
        uspd.Name = "УСПД 1";
        uspd.PriorityIP = new IPEndPoint(IPAddress.Loopback, device.Port);
        return uspd;
    }

    /// <summary>
    /// Presses the upload button and waits for the result line.
    /// </summary>
    static string Upload(Form form)
    {
        var status = (Label)form.Controls.Find("statusLabel", true)[0];
        ((Button)form.Controls.Find("uploadButton", true)[0]).PerformClick();
        MainWindow.WaitFor(() => status.Text.StartsWith("Файл") || status.Text.StartsWith("Ошибка"), 30000);
        return status.Text;
    }

    [Fact]
    public void StructureIsShownAndUploadedToTheConcentrator()
    {
        Open();
        using (var device = new UspdDevice.Device(0))
        {
            USPDNode uspd = Concentrator(device);
            Drive(() => Menu().ShowUspdStructure(new NodeConfig[] { uspd }), form =>
            {
                Assert.Contains("name=\"УСПД 1\"", form.Controls.Find("structureText", true)[0].Text);
                Assert.Equal("Файл загружен в УСПД.", Upload(form));
                form.Close();
            });
            MainWindow.WaitFor(() => device.Struct.Length > 0);
            Assert.Contains("name=\"УСПД 1\"", Encoding.GetEncoding(1251).GetString(device.Struct));
        }
    }

    [Fact]
    public void FirmwareIsReadFromItsHexFileAndUploaded()
    {
        Open();
        string hex = Path.Combine(folder, "firmware.uspd");
        byte[] data = Enumerable.Range(0, 16).Select(i => (byte)(i * 3)).ToArray();
        var record = new byte[] { 16, 0, 0, 0 }.Concat(data).ToArray();
        File.WriteAllLines(hex, new[] { ":" + string.Concat(record.Select(b => b.ToString("X2"))) + ((byte)-record.Sum(b => b)).ToString("X2"), ":00000001FF" });
        using (var device = new UspdDevice.Device(0))
        {
            USPDNode uspd = Concentrator(device);
            Drive(() => UspdUploadForm.ShowFirmware(uspd, hex), form =>
            {
                Assert.Contains(All(form).OfType<Label>(), l => l.Text.Contains("Размер прошивки: 16 байт"));
                Assert.Equal("Файл загружен в УСПД.", Upload(form));
                form.Close();
            });
            MainWindow.WaitFor(() => device.Firmware != null);
            Assert.Equal(data, device.Firmware);
        }
    }

    /// <summary>
    /// The process as NodeContextMenu.RunUspdTool makes it for a slave concentrator (the test
    /// host's base directory has no closing separator, so the path is joined here).
    /// </summary>
    [Fact]
    public void Server104RunsInTheOutputWindowUntilItCloses()
    {
        int port = MainWindow.FreePort();
        var process = new Process { StartInfo = { FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Server104.exe"), Arguments = "/Slave " + port + " 127.0.0.1 3 1000" } };
        using (var window = new ExternalExecuteForm(process))
        {
            Drive(() => window.ShowDialog(), form =>
            {
                var output = Find<TextBox>(form);
                MainWindow.WaitFor(() => output.Text.Contains("slave: listening on 127.0.0.1:" + port), 30000);
                Assert.StartsWith("Server104 stand-in started with: /Slave " + port + " 127.0.0.1 3 1000", output.Text);
                new TcpClient("127.0.0.1", port).Close();
                MainWindow.WaitFor(() => output.Text.Contains("slave: connection from 127.0.0.1"), 30000);
                form.Close();
            });
        }
        Assert.True(process.WaitForExit(10000));
    }

    [Fact]
    public void FileLinkBoxChoosesAnotherFile()
    {
        typeof(Program).GetMethod("SetDataRoot", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { AppDomain.CurrentDomain.BaseDirectory });
        string linked = Path.Combine(folder, "адреса.txt"), chosen = Path.Combine(folder, "адреса.csv");
        File.WriteAllText(linked, "1001");
        File.WriteAllText(chosen, "1002");
        object[] result = null;
        Drive(() => result = InputDialog.Show("Файл", new object[] { "Файл каталога адресов", new FileInfo(linked) }), form =>
        {
            TextBox box = Find<TextBox>(form, t => t.Tag is FileInfo);
            Drive(() => Click(box), fileForm => Assert.Equal(folder, AnswerFileDialog(fileForm, chosen).InitialDirectory));
            Assert.Equal("..csv File Selected (Double-Click to Change)", box.Text);
            Assert.NotEqual(box.BackColor.ToArgb(), box.ForeColor.ToArgb());
            Ok(form);
        });
        Assert.Equal(chosen, ((FileInfo)result[0]).FullName);
    }

    [Fact]
    public void SectionHeaderCollapsesAndExpandsItsContent()
    {
        using (var form = new Form { ClientSize = new System.Drawing.Size(300, 300) })
        {
            var host = new ControlFilterHost { Parent = form };
            var first = new Panel { Height = 80 };
            var second = new Panel { Height = 60 };
            host.AddSection(first, "Период", "Выбор периода", 0d, null, null, null, null, null, null, null, null);
            host.AddSection(second, "Каналы", "", 0d, true, null, null, null, null, null, null, null);
            form.Show();
            Label header = Find<Label>(host, l => l.Text == "Период");
            Assert.True(first.Visible);
            Assert.False(second.Visible);

            Click(header);
            Assert.False(first.Visible);
            Assert.Equal(header.Height, header.Parent.Height);
            Assert.Equal(header.Parent.Bottom, Find<Label>(host, l => l.Text == "Каналы").Parent.Top);
            Click(header);
            Assert.True(first.Visible);
            Assert.Equal(header.Height + 80, header.Parent.Height);

            host.SetAllowCollapse(false);
            Assert.True(second.Visible);
            Click(header);
            Assert.True(first.Visible);
            form.Close();
        }
    }
}
