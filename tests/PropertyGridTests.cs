using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BDConfigTepl;
using BDConfigTepl.Assessment;
using BDConfigTepl.Dictionary;
using Npgsql;
using PlatformTools.ext;
using Xunit;

/// <summary>
/// The property grids of the selected nodes (the devices of a connection, the points of the
/// resource parameters) and the analytics table, as the main window's tabs show them.
/// </summary>
[Collection("AppDir")]
public class PropertyGridTests : IDisposable
{
    static readonly DateTime Start = new DateTime(2026, 12, 1, 8, 0, 0);
    readonly string database = MainWindow.CreateDatabase();
    MainForm2 form;
    AssessmentPanel panel;
    ViewContext places, connects;

    public PropertyGridTests()
    {
        MainWindow.Fill(database);
        AddParameters();
        StartWindow();
    }

    public void Dispose()
    {
        if (!form.IsDisposed)
            MainWindow.Close(form);
        MainWindow.DropDatabase(database);
        LayoutHelper.GetSettingsStore().SetKeyValue("AnalyticsAccuracy", "");
        LayoutHelper.GetSettingsStore().SetKeyValue("AnalyticsLoadAll", false);
    }

    void StartWindow()
    {
        form = MainWindow.Start(database);
        panel = MainWindow.Get<AssessmentPanel>(form, "assessmentPanel");
        places = MainWindow.Get<ViewContext>(panel, "tableBD");
        connects = MainWindow.Get<ViewContext>(panel, "tableConnects");
    }

    /// <summary>
    /// Each point's resource gets the group "Текущие" with a scales parameter "Q" and a bit
    /// parameter "Авария", each with its point; the values read: Q of point 1 at 8, 9 and 10
    /// o'clock, its alarm at 9, Q of point 2 at 8 and 9.
    /// </summary>
    void AddParameters()
    {
        BDNode bd = MainWindow.Load(database);
        var groupType = (TypeResourceGroup)bd.Dictionaries.TypesResource.ChildNod.First().ChildNod.Single();
        foreach (Node point in bd.Places.ChildNod.OfType<Node>())
        {
            ResourceGroup group = point.Resource.Single().NewResourceGroup(groupType);
            foreach (ResourceParameter parameter in new ResourceParameter[] { new ScalesResourceParameter { Name = "Q" }, new BitResourceParameter { Name = "Авария" } })
            {
                group.AddChild(parameter);
                parameter.AddChild(new PointNode { Name = "Регистр " + parameter.Name });
            }
        }
        bd.bdconnect.Save(bd);
        bd.bdconnect.Close();
        ResourceParameter[] q = bd.Places.ChildNod.OfType<Node>().Select(n => (ResourceParameter)n.Resource.Single().GroupParametrs.Single().ChildNod.First()).ToArray();
        using (var connection = MainWindow.Open(database))
        {
            foreach (var (parameter, hour, value) in new[] { (q[0], 0, 12.5), (q[0], 1, 13.25), (q[0], 2, 14.0), ((ResourceParameter)q[0].ParentNode.ChildNod.Last(), 1, 1.0), (q[1], 0, 7.5), (q[1], 1, 8.0) })
            {
                using (var command = new NpgsqlCommand("INSERT INTO parameter_values (parameter_id, time, value, quality) VALUES (@id, @time, @value, 192)", connection))
                {
                    command.Parameters.AddWithValue("id", parameter.id);
                    command.Parameters.AddWithValue("time", Start.AddHours(hour));
                    command.Parameters.AddWithValue("value", value);
                    command.ExecuteNonQuery();
                }
            }
        }
    }

    Node Point(string name) => panel.CurrentNode.ChildNod.OfType<Node>().First(n => n.Name == name);
    ConnectConfigNode Configuration => (ConnectConfigNode)panel.CurrentNode.Connects.ChildNod.First().ChildNod.First();

    BDNode CloseAndReload()
    {
        MainWindow.Close(form);
        return MainWindow.Load(database);
    }

    static string[] Column(DataGridView grid, string column) =>
        grid.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[column].Value)).ToArray();

    /// <summary>
    /// Types the text into the cell as its user does.
    /// </summary>
    static void Type(DataGridView grid, string column, int row, string text)
    {
        grid.CurrentCell = grid[column, row];
        grid.BeginEdit(true);
        grid.EditingControl.Text = text;
        grid.EndEdit();
        Application.DoEvents();
    }

    /// <summary>
    /// Double-clicks the column's header as its user does.
    /// </summary>
    static void DoubleClickHeader(DataGridView grid, string column)
    {
        grid.FirstDisplayedScrollingColumnIndex = grid.Columns[column].Index;
        System.Drawing.Rectangle header = grid.GetCellDisplayRectangle(grid.Columns[column].Index, -1, false);
        typeof(DataGridView).GetMethod("OnMouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 2, header.X + header.Width / 2, header.Y + header.Height / 2, 0) });
        Application.DoEvents();
    }

    [Fact]
    public void DeviceListShowsTheDevicesAndItsEditsAreSaved()
    {
        var grid = (DataGridView)MainWindow.OpenTab(panel, connects, "Отключить субаккаунты", Configuration).Content;
        Assert.Equal(new[] { "Pulsar №1001", "Pulsar №1002" }, Column(grid, "FormReadOnly"));
        Assert.Equal(new[] { "1001", "1002" }, Column(grid, "Numbe"));
        Assert.IsType<DataGridViewCheckBoxColumn>(grid.Columns["Locked"]);
        Assert.Equal(Configuration.ChildNod.Select(d => d.Id), Column(grid, "Id"));
        Assert.True(grid["Id", 0].ReadOnly);

        Type(grid, "Numbe", 1, "2002");
        Assert.Equal("2002", ((DeviceNode)Configuration.ChildNod.Last()).Numbe);
        Assert.True(Configuration.ChildNod.Last().IsChanged);
        Assert.Equal(new[] { "1001", "2002" }, CloseAndReload().Places.Connects.ChildNod.Single().ChildNod.Single().ChildNod.Cast<DeviceNode>().Select(d => d.Numbe));
    }

    [Fact]
    public void HeaderDoubleClickFillsTheColumnPastLockedRows()
    {
        DeviceNode third = Configuration.NewDevice(((DeviceNode)Configuration.ChildNod.First()).DeviceType.id);
        third.Numbe = "1003";
        ((DeviceNode)Configuration.ChildNod.ElementAt(1)).SubLocked = true;
        var grid = (DataGridView)MainWindow.OpenTab(panel, connects, "Отключить субаккаунты", Configuration).Content;

        // the locked row 1 keeps its values; the read-only Id column takes no fill
        Type(grid, "Numbe", 1, "2002");
        string[] ids = Configuration.ChildNod.Select(d => d.Id).ToArray();
        DoubleClickHeader(grid, "Id");
        DoubleClickHeader(grid, "Numbe");
        DoubleClickHeader(grid, "Locked");
        Assert.Equal(ids, Configuration.ChildNod.Select(d => d.Id));
        Assert.Equal(new[] { "1001", "1002", "1001" }, Configuration.ChildNod.Cast<DeviceNode>().Select(d => d.Numbe));
        Assert.Equal(new[] { true, false, true }, Configuration.ChildNod.Select(d => d.Locked));
        Assert.Equal(new[] { "True", "False", "True" }, Column(grid, "Locked"));
        // with most boxes checked the next fill clears them
        DoubleClickHeader(grid, "Locked");
        Assert.Equal(new[] { false, false, false }, Configuration.ChildNod.Select(d => d.Locked));
        DoubleClickHeader(grid, "Locked");

        var read = CloseAndReload().Places.Connects.ChildNod.Single().ChildNod.Single().ChildNod.Cast<DeviceNode>().ToArray();
        Assert.Equal(new[] { "1001", "1002", "1001" }, read.Select(d => d.Numbe));
        Assert.Equal(new[] { true, false, true }, read.Select(d => d.Locked));
    }

    [Fact]
    public void PointGridShowsThePointsOfTheParametersAndLockedOnesKeepTheirValues()
    {
        Node point = Point("Котельная 1");
        var alarm = (ResourceParameter)point.Resource.Single().GroupParametrs.Single().ChildNod.Last();
        alarm.SubLocked = true;
        var grid = (DataGridView)MainWindow.OpenTab(panel, places, "ModbusPoint", point).Content;
        Assert.Equal(new[] { "Регистр Q", "Регистр Авария" }, Column(grid, "FormReadOnly"));
        Assert.Equal(new[] { "Регистр Q", "Регистр Авария" }, Column(grid, "Name"));

        Type(grid, "Name", 0, "Регистр 1");
        Type(grid, "Name", 1, "Регистр 2");
        Assert.Equal(new[] { "Регистр 1", "Регистр Авария" }, Column(grid, "Name"));

        var parameters = CloseAndReload().Places.ChildNod.OfType<Node>().First().Resource.Single().GroupParametrs.Single().ChildNod.Cast<ResourceParameter>();
        Assert.Equal(new[] { "Регистр 1", "Регистр Авария" }, parameters.Select(p => p.PointNod.Name));
    }

    [Fact]
    public void ColumnWidthsAreKeptInTheSettingsFile()
    {
        var grid = (DataGridView)MainWindow.OpenTab(panel, connects, "Отключить субаккаунты", Configuration).Content;
        grid.Columns["Numbe"].Width = 123;
        MainWindow.Close(form);

        NodeGridPage.GridStateRegistry.entries.Clear();
        using (var reader = new BinaryReader(new XmlSettings(true, LayoutHelper.GetSettingsStore().FileName).GetKeyReadStream("FSquery_key")))
            NodeGridPage.GridStateRegistry.Read(reader);
        StartWindow();
        grid = (DataGridView)MainWindow.OpenTab(panel, connects, "Отключить субаккаунты", Configuration).Content;
        Assert.Equal(123, grid.Columns["Numbe"].Width);
    }

    static void ResetSavedState()
    {
        AnalyticsParametersPanel.SavedState.SavedPageIndex = AnalyticsParametersPanel.SavedState.SavedPageSize = 0;
        AnalyticsParametersPanel.SavedState.SavedFromDate = AnalyticsParametersPanel.SavedState.SavedToDate = null;
        AnalyticsParametersPanel.SavedState.SavedSortOrder = null;
    }

    [Fact]
    public void AnalyticsTableShowsTheValuesOfTheSelection()
    {
        LayoutHelper.GetSettingsStore().SetKeyValue("AnalyticsAccuracy", 1);
        string title = new AnalyticsParametersPanel().GetTitle();
        Node point = Point("Котельная 1");
        ResourceGroup group = point.Resource.Single().GroupParametrs.Single();
        var table = (AnalyticsParametersTable)MainWindow.OpenTab(panel, places, title, point).Content;
        var grid = table.Controls.OfType<DataGridView>().Single();
        Assert.Equal(new[] { "Котельная 1" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value).Distinct());
        Assert.Equal(new[] { "Теплоэнергия" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[1].Value).Distinct());
        Assert.Equal(new[] { "Текущие" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[2].Value).Distinct());
        Assert.Equal(new[] { "Q", "Q", "Авария", "Q" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[3].Value));
        Assert.Equal(new[] { 12.5, 13.25, 1, 14 }.Select(v => v.ToString("F1")), grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[5].Value));

        table = (AnalyticsParametersTable)MainWindow.OpenTab(panel, places, title, group.ChildNod.First()).Content;
        Assert.Equal(new[] { Start, Start.AddHours(1), Start.AddHours(2) }, grid.Rows.Cast<DataGridViewRow>().Select(r => (DateTime)r.Cells[4].Value));
        table = (AnalyticsParametersTable)MainWindow.OpenTab(panel, places, title, Point("Котельная 2").Resource.Single()).Content;
        Assert.Equal(new[] { "Котельная 2" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value).Distinct());
        Assert.Equal(2, grid.RowCount);

        // a locked parameter's values show only while a locked node is selected
        ((ResourceParameter)group.ChildNod.Last()).SubLocked = true;
        MainWindow.Close(form);
        StartWindow();
        table = (AnalyticsParametersTable)MainWindow.OpenTab(panel, places, title, Point("Котельная 1")).Content;
        Assert.Equal(3, table.Controls.OfType<DataGridView>().Single().RowCount);
        LayoutHelper.GetSettingsStore().SetKeyValue("AnalyticsLoadAll", true);
        table = (AnalyticsParametersTable)MainWindow.OpenTab(panel, places, title, Point("Котельная 2")).Content;
        Assert.Equal(6, table.Controls.OfType<DataGridView>().Single().RowCount);
    }

    [Fact]
    public void AnalyticsTableOfANodeOutsideADatabaseShowsTheError()
    {
        var table = new AnalyticsParametersPanel();
        table.BuildControl(null, places, new NodeConfig[] { new Node("Котельная 9", "", null) });
        using (var dialogs = new Dialogs())
        {
            table.Commit();
            Assert.Single(dialogs.Messages);
        }
    }

    [Fact]
    public void AnalyticsPagesDatesAndSortAreKeptInTheSettingsFile()
    {
        ResetSavedState();
        string title = new AnalyticsParametersPanel().GetTitle();
        var table = (AnalyticsParametersTable)MainWindow.OpenTab(panel, places, title, Point("Котельная 1")).Content;
        var grid = table.Controls.OfType<DataGridView>().Single();
        var bar = table.Controls.OfType<FlowLayoutPanel>().Single();
        var from = bar.Controls.OfType<DateTimePicker>().First();
        from.Value = Start.AddHours(1);
        from.Checked = true;
        bar.Controls.OfType<NumericUpDown>().Single().Value = 2;
        bar.Controls.OfType<Button>().Single(b => b.Text == "Показать").PerformClick();
        typeof(DataGridView).GetMethod("OnColumnHeaderMouseClick", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(grid, new object[] { new DataGridViewCellMouseEventArgs(4, -1, 0, 0, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)) });
        Assert.Equal(new[] { "Q", "Авария" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[3].Value));
        Assert.Equal("Страница 1 из 2", bar.Controls.OfType<Label>().Single(l => l.Text.StartsWith("Страница")).Text);
        typeof(DataGridView).GetMethod("OnColumnHeaderMouseClick", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(grid, new object[] { new DataGridViewCellMouseEventArgs(4, -1, 0, 0, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)) });
        bar.Controls.OfType<Button>().Single(b => b.Text == ">").PerformClick();
        Assert.Equal(new[] { Start.AddHours(1) }, grid.Rows.Cast<DataGridViewRow>().Select(r => (DateTime)r.Cells[4].Value));
        Assert.Equal(SortOrder.Descending, grid.Columns[4].HeaderCell.SortGlyphDirection);
        MainWindow.Close(form);

        ResetSavedState();
        using (var reader = new BinaryReader(new XmlSettings(true, LayoutHelper.GetSettingsStore().FileName).GetKeyReadStream("ccitt_key")))
            AnalyticsParametersPanel.SavedState.Read(reader);
        Assert.Equal((1, 2, (DateTime?)Start.AddHours(1), (DateTime?)null, (int?)-5),
            (AnalyticsParametersPanel.SavedState.SavedPageIndex, AnalyticsParametersPanel.SavedState.SavedPageSize, AnalyticsParametersPanel.SavedState.SavedFromDate,
                AnalyticsParametersPanel.SavedState.SavedToDate, AnalyticsParametersPanel.SavedState.SavedSortOrder));

        // a loaded tab selected again takes the saved state
        StartWindow();
        ExtTabControl.TabItem tab = MainWindow.OpenTab(panel, places, title, Point("Котельная 1"));
        var tabs = MainWindow.Get<ExtTabControl>(panel, "tableTemporaryWorkTabControl");
        // another tab and back
        tabs.SelectedIndex = Enumerable.Range(0, tabs.TabCount).Single(i => ((NodeEditorBase)tabs[i].Tag).GetTitle() == "ModbusPoint");
        MainWindow.WaitFor(() => ((NodeEditorBase)tabs[tabs.SelectedIndex].Tag).GetTabState() == TabState.Loaded);
        tabs.SelectedIndex = tabs.GetTabIndex(tab);
        table = (AnalyticsParametersTable)tab.Content;
        Assert.Equal((1, 2, Start.AddHours(1), (int?)-5), (table.GetPageIndex(), table.GetPageSize(), table.GetFromDate(), table.GetSortOrder()));
        Assert.Equal(new[] { Start.AddHours(1) }, table.Controls.OfType<DataGridView>().Single().Rows.Cast<DataGridViewRow>().Select(r => (DateTime)r.Cells[4].Value));
    }
}
