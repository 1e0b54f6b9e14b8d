using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BDConfigTepl;
using BDConfigTepl.Assessment;
using Obbelix.Lite.Controls;
using OfficeOpenXml;
using Xunit;

/// <summary>
/// The "Параметры ресурсов" tab: the resource parameters of the selected points in a grid grouped
/// by point, resource and group, with merged cells, and its export to Excel.
/// </summary>
[Collection("AppDir")]
public class ParameterGridTests : IDisposable
{
    const string Title = "Параметры ресурсов";
    const string NoLink = "Связь с узлом (конечной точкой) ????????????";
    const string NoRead = "Тип параметра запрещает чтение тек. значения";

    readonly string database = MainWindow.CreateDatabase();
    MainForm2 form;
    AssessmentPanel panel;
    ViewContext places;

    public ParameterGridTests()
    {
        MainWindow.Fill(database);
        AddParameters();
    }

    public void Dispose()
    {
        if (form != null && !form.IsDisposed)
            MainWindow.Close(form);
        MainWindow.DropDatabase(database);
    }

    /// <summary>
    /// Котельная 1's resource gets a group Текущие with Q read from device 1001, a group Архивные
    /// with T whose device parameter forbids reading the current value, and a second group
    /// Текущие with P; Котельная 2's gets Q with no link to a device.
    /// </summary>
    void AddParameters()
    {
        BDNode bd = MainWindow.Load(database);
        var resourceType = (BDConfigTepl.Dictionary.TypeResource)bd.Dictionaries.TypesResource.ChildNod.First();
        var current = (BDConfigTepl.Dictionary.TypeResourceGroup)resourceType.ChildNod.Single();
        var q = (BDConfigTepl.Dictionary.TypeResourceParameter)current.ChildNod.First();
        var p = new BDConfigTepl.Dictionary.TypeResourceParameter { Name = "P" };
        current.AddChild(p);
        var archive = new BDConfigTepl.Dictionary.TypeResourceGroup { Name = "Архивные" };
        resourceType.AddChild(archive);
        var t = new BDConfigTepl.Dictionary.TypeResourceParameter { Name = "T" };
        archive.AddChild(t);

        DeviceNode device = bd.Places.Connects.ChildNod.Single().ChildNod.Single().ChildNod.Cast<DeviceNode>().First();
        var readable = new DeviceParametr { Name = "Q1" };
        var forbidden = new DeviceParametr { Name = "T1" };
        forbidden.Type.CurrentDataRead = false;
        device.AddChild(readable);
        device.AddChild(forbidden);

        Node[] points = bd.Places.ChildNod.OfType<Node>().ToArray();
        Resource first = points[0].Resource.Single();
        var pointQ = new PointNode();
        first.NewResourceGroup(current).NewResourceParametr(q).AddChild(pointQ);
        pointQ.Deviceparametr = readable;
        var pointT = new PointNode();
        first.NewResourceGroup(archive).NewResourceParametr(t).AddChild(pointT);
        pointT.Deviceparametr = forbidden;
        first.NewResourceGroup(current).NewResourceParametr(p);
        points[1].Resource.Single().NewResourceGroup(current).NewResourceParametr(q);
        bd.bdconnect.Save(bd);
        bd.bdconnect.Close();
    }

    void Start()
    {
        form = MainWindow.Start(database);
        panel = MainWindow.Get<AssessmentPanel>(form, "assessmentPanel");
        places = MainWindow.Get<ViewContext>(panel, "tableBD");
    }

    Node Point(string name) => panel.CurrentNode.ChildNod.OfType<Node>().First(n => n.Name == name);

    static ProportionalColumnGrid Grid(ParameterGridForm tab) => MainWindow.Get<ProportionalColumnGrid>(tab, "dgvPrmList");

    static string[][] Cells(DataGridView grid) =>
        Enumerable.Range(0, grid.RowCount).Select(r => Enumerable.Range(0, grid.ColumnCount).Select(c => grid[c, r].Value?.ToString() ?? "").ToArray()).ToArray();

    /// <summary>
    /// The bounds the grid paints the cell in: those of the whole block it merges into.
    /// </summary>
    static Rectangle PaintedBounds(DataGridView grid, int column, int row)
    {
        using (var bitmap = new Bitmap(grid.Width, grid.Height))
        using (Graphics graphics = Graphics.FromImage(bitmap))
        {
            DataGridViewCell cell = grid[column, row];
            var args = new DataGridViewCellPaintingEventArgs(grid, graphics, grid.ClientRectangle, grid.GetCellDisplayRectangle(column, row, false), row, column,
                cell.State, cell.Value, cell.FormattedValue, "", cell.InheritedStyle, new DataGridViewAdvancedBorderStyle(), DataGridViewPaintParts.All);
            typeof(DataGridView).GetMethod("OnCellPainting", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { args });
            return args.CellBounds;
        }
    }

    [Fact]
    public void TabOfTwoPointsGroupsTheirParametersAndMergesEqualPointAndResourceCells()
    {
        Start();
        Node first = Point("Котельная 1"), second = Point("Котельная 2");
        var tab = (ParameterGridForm)MainWindow.OpenTab(panel, places, Title, first, second).Content;
        ProportionalColumnGrid grid = Grid(tab);

        Assert.Equal(new[] { "Узел", "Ресурс", "Параметр ресурса", "Значение" }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
        // point, then resource type, then group type: both groups Текущие before Архивные
        Assert.Equal(new[]
        {
            new[] { "Котельная 1", "Теплоэнергия", "Q", "" },
            new[] { "Котельная 1", "Теплоэнергия", "P", NoLink },
            new[] { "Котельная 1", "Теплоэнергия", "T", NoRead },
            new[] { "Котельная 2", "Теплоэнергия", "Q", NoLink },
        }, Cells(grid));
        Resource resource = first.Resource.Single();
        ResourceGroup[] groups = resource.GroupParametrs;
        Assert.Equal(new NodeConfig[] { groups[0].ChildNod.Single(), groups[2].ChildNod.Single(), groups[1].ChildNod.Single(), second.Resource.Single().GroupParametrs.Single().ChildNod.Single() },
            tab.GetParameters());
        Assert.Equal(new object[] { first, first, first, second }, Enumerable.Range(0, 4).Select(r => grid[0, r].Tag));
        Assert.Equal(new object[] { resource, resource, resource, second.Resource.Single() }, Enumerable.Range(0, 4).Select(r => grid[1, r].Tag));
        Assert.Equal(tab.GetParameters(), Enumerable.Range(0, 4).Select(r => grid[2, r].Tag));

        int height = grid.Rows[0].Height;
        Rectangle Row(int c, int r) => grid.GetCellDisplayRectangle(c, r, false);
        Rectangle Block(int c, int r, int rows) => new Rectangle(Row(c, r).X, Row(c, r).Y, Row(c, r).Width, rows * height);
        Assert.Equal(Block(0, 0, 3), PaintedBounds(grid, 0, 1));
        Assert.Equal(Block(1, 0, 3), PaintedBounds(grid, 1, 2));
        // Котельная 2's resource has the same name but is another resource; parameters never merge
        Assert.Equal(Row(1, 3), PaintedBounds(grid, 1, 3));
        Assert.Equal(Row(2, 3), PaintedBounds(grid, 2, 3));
        Assert.Equal(Row(2, 0), PaintedBounds(grid, 2, 0));
    }

    [Fact]
    public void ExportWritesTheGridToAnExcelFile()
    {
        string file = Path.Combine(Path.GetTempPath(), "grid-" + Guid.NewGuid().ToString("N") + ".xlsx");
        Start();
        var tab = (ParameterGridForm)MainWindow.OpenTab(panel, places, Title, Point("Котельная 1"), Point("Котельная 2")).Content;
        string proposed = null;
        using (var dialogs = new Dialogs(f =>
        {
            proposed = f.Controls.OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text;
            Dialogs.SaveAs(file)(f);
        }))
        {
            MainWindow.Get<Button>(tab, "btnSave").PerformClick();
            Assert.Empty(dialogs.Messages);
        }
        Assert.Equal("Многоузловая выгрузка", proposed);

        string[][] cells = Cells(Grid(tab));
        using (var package = new ExcelPackage(new FileInfo(file)))
        {
            ExcelWorksheet sheet = package.Workbook.Worksheets.Single();
            // on a blank sheet the table starts at B2, the header above the rows
            Assert.Equal(new[] { "Узел", "Ресурс", "Параметр ресурса", "Значение" }, Enumerable.Range(2, 4).Select(c => sheet.Cells[2, c].Text));
            Assert.Equal(cells, Enumerable.Range(3, cells.Length).Select(r => Enumerable.Range(2, 4).Select(c => sheet.Cells[r, c].Text).ToArray()));
            Assert.Equal(2 + cells.Length, sheet.Dimension.End.Row);
        }
        File.Delete(file);
    }

    [Fact]
    public void ExportOfOnePointUsesTheChosenProfileAsTemplate()
    {
        string profile = Path.Combine(Program.GetTemplatePath(), "0Котельные.contxt");
        string file = Path.Combine(Path.GetTempPath(), "grid-" + Guid.NewGuid().ToString("N") + ".xlsx");
        Start();
        using (var package = new ExcelPackage())
        {
            var template = package.Workbook.Worksheets.Add("Профиль");
            template.Cells["A1"].Value = "Объект:";
            template.Cells["B1"].Value = "$ObjectName$";
            template.Cells["A3"].Value = "$DataTable$";
            package.SaveAs(new FileInfo(profile));
        }
        try
        {
            var tab = (ParameterGridForm)MainWindow.OpenTab(panel, places, Title, Point("Котельная 2")).Content;
            var profiles = MainWindow.Get<ComboBox>(tab, "comboBox1");
            Assert.Equal(new[] { "Шаблон по умолчанию", "Котельные" }, profiles.Items.Cast<object>().Select(v => v.ToString()));
            profiles.SelectedIndex = 1;
            string proposed = null;
            using (new Dialogs(f =>
            {
                proposed = f.Controls.OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text;
                Dialogs.SaveAs(file)(f);
            }))
                MainWindow.Get<Button>(tab, "btnSave").PerformClick();
            Assert.Equal("Котельная 2", proposed);

            using (var package = new ExcelPackage(new FileInfo(file)))
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets.Single();
                Assert.Equal("Профиль", sheet.Name);
                Assert.Equal(("Объект:", "Котельная 2"), (sheet.Cells["A1"].Text, sheet.Cells["B1"].Text));
                Assert.Equal(new[] { "Узел", "Ресурс", "Параметр ресурса", "Значение" }, Enumerable.Range(1, 4).Select(c => sheet.Cells[3, c].Text));
                Assert.Equal(new[] { "Котельная 2", "Теплоэнергия", "Q", NoLink }, Enumerable.Range(1, 4).Select(c => sheet.Cells[4, c].Text));
            }
        }
        finally
        {
            File.Delete(profile);
            File.Delete(file);
        }
    }

    /// <summary>
    /// A grid on a shown form with one merging column of these values.
    /// </summary>
    static ProportionalColumnGrid MergingGrid(Form host, params string[] values)
    {
        var grid = new ProportionalColumnGrid { Dock = DockStyle.Fill, RowHeadersVisible = false };
        host.Controls.Add(grid);
        host.Show();
        grid.GetStructure().Add(new ColumnNode { HeaderText = "A", CellTemplate = new ExtDataGridViewCell() }, 0);
        grid.BeginSuspend();
        grid.EndSuspend();
        grid.RowCount = values.Length;
        for (int r = 0; r < values.Length; r++)
        {
            grid[0, r].Value = values[r];
            grid[0, r].SetMergeMode(ExtDataGridViewCellMergeMode.Vertical);
        }
        return grid;
    }

    [Fact]
    public void OnlyEqualNeighbouringCellsMerge()
    {
        using (var host = new Form { Size = new Size(300, 300) })
        {
            ProportionalColumnGrid grid = MergingGrid(host, "a", "a", "a", "b", "a", null, null);
            int height = grid.Rows[0].Height;
            Rectangle Row(int r) => grid.GetCellDisplayRectangle(0, r, false);
            Assert.Equal(new Rectangle(Row(0).X, Row(0).Y, Row(0).Width, 3 * height), PaintedBounds(grid, 0, 1));
            Assert.Equal(PaintedBounds(grid, 0, 0), PaintedBounds(grid, 0, 2));
            // "a" two rows below "b" is not its neighbour, nor the block's
            Assert.Equal(Row(3), PaintedBounds(grid, 0, 3));
            Assert.Equal(Row(4), PaintedBounds(grid, 0, 4));
            // empty cells never merge
            Assert.Equal(Row(5), PaintedBounds(grid, 0, 5));

            // a comparer may keep equal values apart
            grid.SetCellComparer((x, y) => x.RowIndex / 2 - y.RowIndex / 2);
            Assert.Equal(new Rectangle(Row(0).X, Row(0).Y, Row(0).Width, 2 * height), PaintedBounds(grid, 0, 0));
            Assert.Equal(Row(2), PaintedBounds(grid, 0, 2));
        }
    }

    [Fact]
    public void HeaderMakesTheColumnsAndTheyShareTheWidth()
    {
        using (var host = new Form { Size = new Size(400, 300) })
        {
            var grid = new ProportionalColumnGrid { RowHeadersVisible = false };
            host.Controls.Add(grid);
            host.Show();
            GridStructure header = grid.GetStructure();
            grid.BeginSuspend();
            foreach (string text in new[] { "Узел", "Ресурс", "Параметр ресурса" })
                header.Add(new ColumnNode { HeaderText = text, CellTemplate = new ExtDataGridViewCell() }, 0);
            Assert.Equal(0, grid.ColumnCount);
            grid.EndSuspend();

            Assert.Equal(new[] { "Узел", "Ресурс", "Параметр ресурса" }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
            Assert.All(grid.Columns.Cast<DataGridViewColumn>(), c => Assert.IsType<ExtDataGridViewCell>(c.CellTemplate));
            var groupLevel = typeof(ProportionalColumnGrid).GetMethod("GroupLevel", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.Equal(1, groupLevel.Invoke(grid, new object[] { header }));

            // arranging is on while ColumnPadding is above 0: the columns share the width less the line
            grid.ColumnPadding = 100;
            grid.ApplyWidth(301);
            Assert.Equal(new[] { 100, 100, 100 }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Width));
            Assert.Equal(301, grid.Width);

            header.Add(new ColumnNode { HeaderText = "Значение" }, 1);
            Assert.Equal(2, groupLevel.Invoke(grid, new object[] { header }));
            header.Clear();
            grid.BeginSuspend();
            grid.EndSuspend();
            Assert.Equal(0, grid.ColumnCount);

            // an invisible column stays hidden, and the visible ones share the width
            grid.BeginSuspend();
            foreach (string text in new[] { "Узел", "Скрытый", "Ресурс" })
                header.Add(new ColumnNode { HeaderText = text, CellTemplate = new ExtDataGridViewCell(), Visible = text != "Скрытый" }, 0);
            grid.EndSuspend();
            Assert.Equal(new[] { 150, 150 }, grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Select(c => c.Width));
        }
    }
}
