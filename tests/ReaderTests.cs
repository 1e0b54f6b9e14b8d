using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using System.Windows.Forms;
using BDConfigTepl;
using BDConfigTepl.Assessment;
using BDConfigTepl.Dictionary;
using Meters;
using Npgsql;
using PlatformTools.ext;
using ReaderTepl;
using SerialTepl;
using Xunit;

/// <summary>
/// The reader as the main window starts it (the diagnostics panel's Starter): polling the
/// devices on their stand-in meters, the reads the grid and the node actions ask of it, and the
/// reader published in server mode.
/// </summary>
[Collection("AppDir")]
public class ReaderTests : IDisposable
{
    static readonly StandInMeter Meter = new StandInMeter(TimeSpan.Zero);
    static bool clientChannel;
    readonly string database = MainWindow.CreateDatabase();
    readonly MainForm2 form;
    readonly AssessmentPanel panel;
    readonly ViewContext places;
    readonly DirectReador reader;
    readonly ConnParToConnRead read;

    /// <summary>
    /// Besides MainWindow.Fill: device 1001 (Pulsar) has a channel "energy" read for a parameter
    /// "Q" of Котельная 1, whose task is active since an hour ago, hourly; a device 1003 of
    /// model 18, which has no driver, has one read for "Q" of Котельная 2; a device 1004 on a
    /// concentrator's connection, which has no line here, has one for "Q" of a Котельная 3.
    /// </summary>
    public ReaderTests()
    {
        MainWindow.Fill(database);
        BDNode bd = MainWindow.Load(database);
        var groupType = (TypeResourceGroup)bd.Dictionaries.TypesResource.ChildNod.First().ChildNod.Single();
        var configuration = (ConnectConfigNode)bd.Places.Connects.ChildNod.Single().ChildNod.Single();
        var noDriver = new TypeDevice { Name = "Модель 18", Model = 18 };
        bd.Dictionaries.TypesDevice.AddChild(noDriver);
        configuration.AddChild(new DeviceNode { Name = noDriver.Name, DeviceType = noDriver, Numbe = "1003" });
        var concentrated = new DeviceNode { Name = "Pulsar", DeviceType = configuration.ChildNod.Cast<DeviceNode>().First().DeviceType, Numbe = "1004" };
        bd.Places.Connects.NewConnection(ConnectType.enTypeConnect.USPD).NewCongiguration().AddChild(concentrated);
        DeviceNode[] devices = configuration.ChildNod.Cast<DeviceNode>().Where(d => d.Numbe != "1002").Concat(new[] { concentrated }).ToArray();
        var third = new Node("Котельная 3", "", (TypePlaceNode)bd.Dictionaries.TypesPlace.ChildNod.Last());
        bd.Places.AddChild(third);
        third.NewResource((TypeResource)bd.Dictionaries.TypesResource.ChildNod.First());
        Node[] points = bd.Places.ChildNod.OfType<Node>().ToArray();
        for (int i = 0; i < 3; i++)
        {
            ResourceParameter parameter = points[i].Resource.Single().NewResourceGroup(groupType).NewResourceParametr((TypeResourceParameter)groupType.ChildNod.First());
            parameter.ParametrTasks.tsk[TaskTypes.T1] = new TaskItem { Activ = true, DateStart = DateTime.Now.AddHours(-1), Period = 3600 };
            var channel = new DeviceParametr { Name = "energy" };
            devices[i].AddChild(channel);
            var point = new PointNode();
            parameter.AddChild(point);
            point.Deviceparametr = channel;
        }
        bd.bdconnect.Save(bd);
        bd.bdconnect.Close();

        form = MainWindow.Start(database);
        panel = MainWindow.Get<AssessmentPanel>(form, "assessmentPanel");
        places = MainWindow.Get<ViewContext>(panel, "tableBD");
        reader = form.GetCurrentView().GetReader();
        read = (ConnParToConnRead)reader.ConnectReads.First();
    }

    public void Dispose()
    {
        MainWindow.Close(form);
        MainWindow.DropDatabase(database);
    }

    ResourceParameter Parameter(int point) => panel.CurrentNode.ChildNod.OfType<Node>().ElementAt(point).Resource.Single().GroupParametrs.Single().ChildNod.Cast<ResourceParameter>().Single();

    /// <summary>
    /// The values kept for the parameter, by time.
    /// </summary>
    (DateTime Time, double? Value, int Quality)[] Kept(ResourceParameter parameter)
    {
        using (NpgsqlConnection connection = MainWindow.Open(database))
        using (var command = new NpgsqlCommand("SELECT time, value, quality FROM parameter_values WHERE parameter_id = @id ORDER BY time", connection))
        {
            command.Parameters.AddWithValue("id", parameter.id);
            var values = new List<(DateTime, double?, int)>();
            using (NpgsqlDataReader rows = command.ExecuteReader())
                while (rows.Read())
                    values.Add((rows.GetDateTime(0), rows.IsDBNull(1) ? (double?)null : rows.GetDouble(1), rows.GetInt32(2)));
            return values.ToArray();
        }
    }

    [Fact]
    public void PanelShowsTheConnectionsWhosePollKeepsTheMetersValuesAndCountsTheFailures()
    {
        var rows = MainWindow.Get<ListView>(form.GetCurrentView(), "lvConnectReads");
        var lineless = (ConnParToConnRead)reader.ConnectReads.Last();
        // the panel's traffic totals add up its rows' traffic
        var received = MainWindow.Get<Label>(form.GetCurrentView(), "stmInputCnt");
        var sent = MainWindow.Get<Label>(form.GetCurrentView(), "stmTotalSentQueryCnt");
        MainWindow.WaitFor(() => Kept(Parameter(0)).Length > 0 && read.TotalCountMissingQueries > 0 && lineless.TotalCountQueries > 0 && rows.Items.Count == 2
            && received.Text == "Входящий трафик: " + rows.Items[0].SubItems[3].Text && read.RxBytes > 0
            && sent.Text == "Запросов ТУ отправлено: " + (read.TotalCountQueries + lineless.TotalCountQueries));

        (DateTime time, double? value, int quality) = Kept(Parameter(0)).Single();
        Assert.InRange(Math.Abs(value.Value - (double)Meter.Read("energy", time)), 0, 0.0015);
        Assert.Equal(192, quality);
        // no driver: nothing read; no line: the device's failure is kept
        Assert.Empty(Kept(Parameter(1)));
        Assert.Equal((null, 12), (Kept(Parameter(2)).Single().Value, Kept(Parameter(2)).Single().Quality));
        Assert.Equal(1, lineless.TotalCountMissingQueries);
        Assert.Equal(2, read.TotalCountQueries);
        Assert.Equal((1, 1), (read.AmountApuQueries, read.CurrentMissingQueries));
        Assert.Equal(reader.ConnectReads.Select(r => r.OwnerConnect.DisplayName), rows.Items.Cast<ListViewItem>().Select(r => r.Text));
        // each row shows its state, queries and losses; the panel adds up those of both rows
        Assert.Equal(new[] { "Опрашивается 2 1", "Опрашивается 1 1" }, rows.Items.Cast<ListViewItem>().Select(r => r.SubItems[1].Text + " " + r.SubItems[2].Text + " " + r.SubItems[5].Text));
        Assert.Equal("Запросов ТУ потеряно: 2", MainWindow.Get<Label>(form.GetCurrentView(), "stmTotalMissingQueryCnt").Text);
        Assert.True(File.Exists(Path.Combine(Program.GetReportsPath(), "LogSettings.xml")));

        // stopped from its menu, it polls no more; the task that is due ran once
        typeof(ConnectionStatusPanel).GetMethod("ExecuteReadAction", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(form.GetCurrentView(), new object[] { null, read });
        Assert.Equal(ConnectRead.StateConnectRead.Stopped, read.State);
        Assert.Equal(1, form.GetCurrentView().GetPollingCount());
    }

    [Fact]
    public void GridReadsTheCurrentValuesAndACancelledTaskGivesNone()
    {
        var tab = (ParameterGridForm)MainWindow.OpenTab(panel, places, "Параметры ресурсов", panel.CurrentNode.ChildNod.OfType<Node>().Take(2).ToArray()).Content;
        DataGridView grid = MainWindow.Get<DataGridView>(tab, "dgvPrmList");
        MainWindow.Get<Button>(tab, "btnExec").PerformClick();
        MainWindow.WaitFor(() => grid[3, 0].Value != null && grid[3, 1].Value != null && MainWindow.Get<Button>(tab, "btnExec").Text == "Обновить");

        Assert.InRange(Math.Abs((double)grid[3, 0].Value - (double)Meter.Read("energy", DateTime.Now)), 0, 0.01);
        Assert.Equal("Нет данных", grid[3, 1].Value);

        object result = "none";
        TaskInfo[] tasks;
        reader.BgnActivity();
        try
        {
            tasks = reader.SubmitCollectTask(new List<ResourceParameter> { Parameter(0) }, (task, value) => result = value);
            ((ICancel)tasks[0].Cancel).Cancel();
        }
        finally
        {
            reader.EndActivity();
        }
        // the next polls (a second apart) drop it
        Thread.Sleep(2500);
        Assert.True(tasks[0].Canceled);
        Assert.Equal("none", result);
    }

    [Fact]
    public void PollingDateIsWrittenToTheMeterAndTheSearchReadsTheArchiveFromIt()
    {
        DateTime from = DateTime.Today.AddHours(DateTime.Now.Hour - 3);
        Node point = panel.CurrentNode.ChildNod.OfType<Node>().First();
        using (new Dialogs(Dialogs.Fill(from)))
            MainWindow.Click(MainWindow.Menu(places, point), "Установить дату опроса");
        Assert.Equal(from, Parameter(0).ReadingTime);
        reader.BgnActivity();
        try
        {
            var line = (StandInLink)MainWindow.Get<IConnectorSerial>(read, "Link");
            line.Address = "1001";
            Assert.Equal(from, line.Meter.Read("energy.ReadingTime", DateTime.Now));
        }
        finally
        {
            reader.EndActivity();
        }

        using (new Dialogs(Dialogs.Fill()))
            MainWindow.Click(MainWindow.Menu(places, point), "Поиск параметров");
        DateTime[] hours = Enumerable.Range(0, 4).Select(h => from.AddHours(h)).ToArray();
        Assert.Equal(hours, Kept(Parameter(0)).Select(v => v.Time).Where(t => t >= from && t.Minute == 0 && t.Second == 0 && t.Millisecond == 0));
        Assert.All(Kept(Parameter(0)).Where(v => hours.Contains(v.Time)), v => Assert.Equal((double)Meter.Read("energy", v.Time), v.Value.Value));
    }

    [Fact]
    public void ServerModePublishesTheReader()
    {
        if (!clientChannel)
            ChannelServices.RegisterChannel(new TcpClientChannel(), false);
        clientChannel = true;
        StarterNode starter = panel.CurrentNode.ParentBDNode.Starter;
        var remote = (DirectReador)Activator.GetObject(typeof(DirectReador), "tcp://" + starter.remotingHost + ":" + starter.remotingPort + "/DirectReador");
        MainWindow.WaitFor(() =>
        {
            try
            {
                return remote.WriteAllData() == null;
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                return false;
            }
        });
    }
}
