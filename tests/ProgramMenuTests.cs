using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using BDConfigTepl;
using BDConfigTepl.Assessment;
using Microsoft.Data.Sqlite;
using Npgsql;
using Xunit;

/// <summary>
/// The main window's ПРОГРАММА menu, as it opens on the database node: backups through
/// PostgreSQL's tools, tables added to the database, xml saves and exit.
/// </summary>
[Collection("AppDir")]
public class ProgramMenuTests : IDisposable
{
    readonly string database = MainWindow.CreateDatabase();
    readonly string folder = Path.Combine(Path.GetTempPath(), "program-menu-" + Guid.NewGuid().ToString("N"));
    MainForm2 form;
    AssessmentPanel panel;

    public ProgramMenuTests()
    {
        Directory.CreateDirectory(folder);
        MainWindow.Fill(database);
        // A port of its own for the reader the window publishes, beside other test runs.
        BDNode bd = MainWindow.Load(database);
        bd.Starter.remotingPort = MainWindow.FreePort();
        bd.bdconnect.Save(bd);
        bd.bdconnect.Close();
        form = MainWindow.Start(database);
        panel = MainWindow.Get<AssessmentPanel>(form, "assessmentPanel");
    }

    public void Dispose()
    {
        if (!form.IsDisposed)
            MainWindow.Close(form);
        MainWindow.DropDatabase(database);
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// The ПРОГРАММА menu as it is built when the mouse comes over it.
    /// </summary>
    ToolStripItemCollection ProgramMenu()
    {
        var menu = MainWindow.Get<ToolStripMenuItem>(panel, "ApplicationMenu");
        typeof(AssessmentPanel).GetMethod("menu_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { menu, EventArgs.Empty });
        return menu.DropDownItems;
    }

    string[] Points() => MainWindow.Load(database).Places.ChildNod.OfType<Node>().Select(n => n.Name).ToArray();

    const string Query = "Данные базы данных будут заменены данными из файла. Продолжить?";

    [Fact]
    public void SavedBackupRestoresTheDatabaseAndItsStructure()
    {
        string backup = Path.Combine(folder, "iaskue.backup");
        using (new Dialogs(Dialogs.SaveAs(backup)))
            MainWindow.Click(ProgramMenu(), "Сохранить базу данных в файл *.backup");
        Assert.True(new FileInfo(backup).Length > 0);

        BDNode bd = panel.CurrentNode.ParentBDNode;
        bd.Places.ChildNod.OfType<Node>().First().Name = "Изменено";
        bd.bdconnect.Save(bd);
        Assert.Equal(new[] { "Изменено", "Котельная 2" }, Points());

        using (var dialogs = new Dialogs(Dialogs.SaveAs(backup)))
        {
            MainWindow.Click(ProgramMenu(), "Восстановить базу данных из файла *.backup");
            Assert.Equal(new[] { Query, "База данных восстановлена. Программа будет перезапущена." }, dialogs.Messages);
        }
        Assert.Equal(new[] { "Котельная 1", "Котельная 2" }, Points());

        using (new Dialogs(Dialogs.SaveAs(backup)))
            MainWindow.Click(ProgramMenu(), "Восстановить структуру базы данных из файла *.backup");
        Assert.Empty(Points());
    }

    [Fact]
    public void FileThatIsNoBackupIsRefused()
    {
        string file = Path.Combine(folder, "notes.backup");
        File.WriteAllText(file, "это не резервная копия");
        using (var dialogs = new Dialogs(Dialogs.SaveAs(file)))
        {
            MainWindow.Click(ProgramMenu(), "Восстановить базу данных из файла *.backup");
            Assert.Equal(new[] { Query, "Не удалось восстановить базу данных из файла \"" + file + "\" (см. журнал)." }, dialogs.Messages);
        }
        Assert.Equal(new[] { "Котельная 1", "Котельная 2" }, Points());
    }

    [Fact]
    public void TablesAreAddedEmptyOrFromASqliteFile()
    {
        string file = Path.Combine(folder, "readings.sqlite"), text = Path.Combine(folder, "notes.sqlite");
        File.WriteAllText(text, "это не база данных");
        SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3());
        using (var sqlite = new SqliteConnection("Data Source=" + file))
        {
            sqlite.Open();
            new SqliteCommand("CREATE TABLE readings (id INTEGER, name TEXT, value REAL, note);" +
                "INSERT INTO readings VALUES (1, 'Q', 1.5, NULL), (2, NULL, NULL, 7), (3, 'V', 2, 'a''b')", sqlite).ExecuteNonQuery();
        }

        using (var dialogs = new Dialogs(Dialogs.Fill("Журнал", "Дата, Текст"), Dialogs.SaveAs(file), Dialogs.Fill("readings"), Dialogs.SaveAs(text)))
        {
            MainWindow.Click(ProgramMenu(), "Добавить таблицу ");
            MainWindow.Click(ProgramMenu(), "Добавить таблицу из файла *.sqlite");
            // a column declared without a type keeps its values, a NULL first among them
            Assert.Equal("Таблица \"readings\" добавлена, строк: 3.", dialogs.Messages.Single());
            MainWindow.Click(ProgramMenu(), "Добавить таблицу из файла *.sqlite");
            Assert.Contains("file is not a database", dialogs.Messages.Last());
        }

        using (var connection = MainWindow.Open(database))
        {
            using (var reader = new NpgsqlCommand("SELECT id, name, value, note FROM readings ORDER BY id", connection).ExecuteReader())
            {
                Assert.True(reader.Read());
                Assert.Equal((1L, "Q", 1.5, true), (reader.GetInt64(0), reader.GetString(1), reader.GetDouble(2), reader.IsDBNull(3)));
                Assert.True(reader.Read());
                Assert.Equal((2L, true, true, "7"), (reader.GetInt64(0), reader.IsDBNull(1), reader.IsDBNull(2), reader.GetString(3)));
                Assert.True(reader.Read());
                Assert.Equal("a'b", reader.GetString(3));
            }
            var columns = new NpgsqlCommand("SELECT string_agg(column_name || ' ' || data_type, ', ' ORDER BY ordinal_position) FROM information_schema.columns WHERE table_name = 'Журнал'", connection).ExecuteScalar();
            Assert.Equal("Дата text, Текст text", columns);
            var tables = new NpgsqlCommand("SELECT string_agg(table_name, ', ' ORDER BY table_name) FROM information_schema.tables WHERE table_schema = 'public'", connection).ExecuteScalar();
            Assert.Equal("bd_properties, nodes, parameter_values, readings, Журнал", tables);
        }
    }

    [Fact]
    public void TemplateAndIl3500DataAreSavedThenExitClosesTheWindow()
    {
        bool backupPathExisted = Directory.Exists(Program.GetBackupPath());
        string templates = Program.GetBackupPath() + "/Struct";
        string template = Path.Combine(templates, StringLookup.Get(-1511628258));
        Directory.CreateDirectory(templates);
        File.WriteAllText(template, "<Шаблон><Устройства type=\"DeviceNode\" /></Шаблон>");
        string saved = Path.Combine(folder, "template.xml"), il3500 = Path.Combine(folder, "il3500.xml");
        try
        {
            using (new Dialogs(Dialogs.SaveAs(saved), Dialogs.SaveAs(il3500)))
            {
                MainWindow.Click(ProgramMenu(), "Сохранить данные по шаблону " + Path.GetFileNameWithoutExtension(template));
                MainWindow.Click(ProgramMenu(), "Сохранить данные по IL3500 (ТЕСТ)");
            }
        }
        finally
        {
            File.Delete(template);
            if (!backupPathExisted)
                Directory.Delete(Program.GetBackupPath(), true);
        }
        Assert.Equal(new[] { "1001", "1002" }, XElement.Load(saved).Element("Устройства").Elements("node").Select(n => n.Element("props").Elements("p").Single(p => (string)p.Attribute("n") == "Numbe").Value));
        var connections = XElement.Load(il3500).Elements("node").First();
        Assert.Equal("Конфигурация", connections.Descendants("node").Select(n => (string)n.Attribute("name")).ElementAt(1));

        MainWindow.Click(ProgramMenu(), "Выход ...");
        MainWindow.WaitFor(() => form.IsDisposed);
    }
}
