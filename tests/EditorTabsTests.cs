using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BDConfigTepl;
using BDConfigTepl.Assessment;
using BDConfigTepl.Dictionary;
using Npgsql;
using OpenStreetMap;
using PlatformTools.ext;
using Xunit;

/// <summary>
/// The editor tabs the main window builds for a selection in its trees, and the device
/// configuration dialog: what they show of the configuration and what their edits change.
/// </summary>
[Collection("AppDir")]
public class EditorTabsTests : IDisposable
{
    static readonly DateTime Start = new DateTime(2030, 1, 1, 8, 0, 0);
    readonly string database = MainWindow.CreateDatabase();
    MainForm2 form;
    AssessmentPanel panel;
    ViewContext places;

    /// <summary>
    /// Besides what MainWindow.Fill makes: the place type's latitude and longitude properties,
    /// with values for "Котельная 1" and a third point, none for "Котельная 2"; a scale parameter
    /// "Q" under "Котельная 1" whose first task is active.
    /// </summary>
    public EditorTabsTests()
    {
        MainWindow.Fill(database);
        BDNode bd = MainWindow.Load(database);
        var placeType = (TypePlaceNode)bd.Dictionaries.TypesPlace.ChildNod.Last();
        var additions = new TypePlaceAdditionProperties { Name = "Дополнительные свойства" };
        placeType.AddChild(additions);
        additions.AddChild(new PropertyTypePlace { Name = "Широта" });
        additions.AddChild(new PropertyTypePlace { Name = "Долгота" });
        var third = new Node("Котельная 3", "", placeType);
        bd.Places.AddChild(third);
        Node first = bd.Places.ChildNod.OfType<Node>().First();
        first.PropertyValues["Широта"] = 53.9.ToString();
        first.PropertyValues["Долгота"] = 27.5.ToString();
        third.PropertyValues["Широта"] = 59.9.ToString();
        third.PropertyValues["Долгота"] = 30.3.ToString();
        var groupType = (TypeResourceGroup)bd.Dictionaries.TypesResource.ChildNod.First().ChildNod.Single();
        var parameter = new ScalesResourceParameter { Type = (TypeResourceParameter)groupType.ChildNod.First(), Name = "Q" };
        first.Resource.Single().NewResourceGroup(groupType).AddChild(parameter);
        parameter.ParametrTasks.tsk[TaskTypes.T1] = new TaskItem { Activ = true, DateStart = Start, Period = 900 };
        bd.bdconnect.Save(bd);
        bd.bdconnect.Close();

        form = MainWindow.Start(database);
        panel = MainWindow.Get<AssessmentPanel>(form, "assessmentPanel");
        places = MainWindow.Get<ViewContext>(panel, "tableBD");
    }

    public void Dispose()
    {
        if (!form.IsDisposed)
            MainWindow.Close(form);
        MainWindow.DropDatabase(database);
    }

    Node Point(string name) => panel.CurrentNode.ChildNod.OfType<Node>().First(n => n.Name == name);
    ResourceParameter Q => (ResourceParameter)Point("Котельная 1").Resource.Single().GroupParametrs.Single().ChildNod.Single();

    /// <summary>
    /// Selects the loaded tab again, as a click on it does.
    /// </summary>
    void Reselect(ExtTabControl.TabItem tab)
    {
        var tabs = MainWindow.Get<ExtTabControl>(panel, "tableTemporaryWorkTabControl");
        tabs.SelectedIndex = -1;
        tabs.SelectedIndex = tabs.GetTabIndex(tab);
        Application.DoEvents();
    }

    static string[][] Cells(DataGridView grid) =>
        grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.FormattedValue)).ToArray()).ToArray();

    [Fact]
    public void MapHasAPinForEachPointWithCoordinatesAndFitsThem()
    {
        Node[] points = { Point("Котельная 1"), Point("Котельная 2"), Point("Котельная 3") };
        var tab = MainWindow.OpenTab(panel, places, "Карта", points);
        Reselect(tab);
        var map = (OpenStreetMapViewer)tab.Content;
        Assert.Equal(new[] { (points[0].Id, new PointF(27.5f, 53.9f)), (points[2].Id, new PointF(30.3f, 59.9f)) },
            map.Labels.Select(l => (l.Title, l.Coords)));
        Assert.Equal(new PointF(28.9f, 56.9f), map.CenterCoord);
        Assert.Equal(map.TileManager.GetOptimalZoomLevel(map.Size, new PointF(27.5f, 53.9f), new PointF(30.3f, 59.9f)), map.Zoom);
        Assert.InRange(map.Zoom, 4, 17);
    }

    [Fact]
    public void TasksTabListsTheParametersTasks()
    {
        var tab = MainWindow.OpenTab(panel, places, "Задания", Point("Котельная 1"));
        Reselect(tab);
        var rows = ((Control)tab.Content).Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>()
            .Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
        Assert.Equal(7, rows.Length);
        Assert.Equal("Котельная 1 / Теплоэнергия / Текущие / Q|T1|да|01.01.2030 08:00:00|900|01.01.2030 08:00:00", rows[0]);
        Assert.Equal("Котельная 1 / Теплоэнергия / Текущие / Q|T2|нет||0|", rows[1]);
    }

    [Fact]
    public void TaskListEditsReachTheConfigurationAndTheDatabase()
    {
        var tab = MainWindow.OpenTab(panel, places, "Задания параметров", Point("Котельная 1"));
        var grid = (DataGridView)tab.Content;
        Assert.Equal(new[] { "Котельная 1 / Теплоэнергия / Текущие / Q", "T1", "True", "01.01.2030 08:00:00", "900" }, Cells(grid)[0]);
        Assert.Equal(7, grid.RowCount);
        grid.Rows[0].Cells[4].Value = 600;
        grid.Rows[1].Cells[2].Value = true;
        grid.Rows[1].Cells[3].Value = Start.AddDays(1);
        Assert.Equal((600, true, Start.AddDays(1)), (Q.ParametrTasks.tsk[TaskTypes.T1].Period, Q.ParametrTasks.tsk[TaskTypes.T2].Activ, Q.ParametrTasks.tsk[TaskTypes.T2].DateStart));

        MainWindow.Close(form);
        var read = (ResourceParameter)MainWindow.Load(database).Places.ChildNod.OfType<Node>().First().Resource.Single().GroupParametrs.Single().ChildNod.Single();
        Assert.Equal(600, read.ParametrTasks.tsk[TaskTypes.T1].Period);
        Assert.True(read.ParametrTasks.tsk[TaskTypes.T2].Activ);
        Assert.Equal(Start.AddDays(1), read.ParametrTasks.tsk[TaskTypes.T2].DateStart);
    }

    [Fact]
    public void WeekHistoryCountsTheValuesReadEachDay()
    {
        using (var connection = MainWindow.Open(database))
        {
            foreach (DateTime time in new[] { DateTime.Today.AddHours(1), DateTime.Today.AddHours(2), DateTime.Today.AddDays(-2), DateTime.Today.AddDays(-10) })
            {
                using (var command = new NpgsqlCommand("INSERT INTO parameter_values (parameter_id, time, value) VALUES (@id, @time, 1)", connection))
                {
                    command.Parameters.AddWithValue("id", Q.id);
                    command.Parameters.AddWithValue("time", time);
                    command.ExecuteNonQuery();
                }
            }
        }
        var tab = MainWindow.OpenTab(panel, places, "Опрос за неделю", Point("Котельная 1"));
        var grid = ((Control)tab.Content).Controls.OfType<DataGridView>().Single();
        Assert.Equal(new[] { "Параметр" }.Concat(Enumerable.Range(-6, 7).Select(d => DateTime.Today.AddDays(d).ToString("dd.MM"))),
            grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
        Assert.Equal(new[] { new[] { "Котельная 1 / Теплоэнергия / Текущие / Q", "0", "0", "0", "0", "1", "0", "2" } }, Cells(grid));
    }

    [Fact]
    public void DeviceConfigurationDialogShowsItsTabsAndOkAppliesTheConfiguration()
    {
        Point("Котельная 2").Name = "Котельная 9";
        string[] tabs = null;
        using (new Dialogs(dialog =>
        {
            tabs = dialog.Controls.OfType<TabControl>().Single().TabPages.Cast<TabPage>().Select(p => p.Text).ToArray();
            dialog.Controls.Find("bOK", true).OfType<Button>().Single().PerformClick();
        }))
        {
            var menu = MainWindow.Get<ToolStripMenuItem>(panel, "StartConfigurationTableMenu");
            typeof(AssessmentPanel).GetMethod("menu_Click", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(panel, new object[] { menu, EventArgs.Empty });
        }
        Assert.Equal(new[] { "CONPTP", "CONSIG", "CONOTHR", "SOUCOM8MOXA" }, tabs);
        BDNode read = MainWindow.Load(database);
        Assert.Contains("Котельная 9", read.Places.ChildNod.Select(n => n.Name));
        read.bdconnect.Close();
    }
}
