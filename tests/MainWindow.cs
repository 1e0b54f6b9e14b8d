using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BDConfigTepl;
using Npgsql;
using PlatformTools.ext;

/// <summary>
/// The main program behind its licence check, as Main runs it once Initialize chose the
/// external-database mode, on a database made from the shipped schema on the PostgreSQL that
/// .ci/run starts (role iaskue, password iaskue).
/// </summary>
static class MainWindow
{
    internal const string Host = "127.0.0.1", Login = "iaskue", Password = "iaskue";
    internal const int Port = 5432;
    static readonly string AppPath = AppDomain.CurrentDomain.BaseDirectory;
    static bool applicationMade;

    internal static T Get<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);

    static object CallStatic(Type type, string name, params object[] arguments) =>
        type.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(null, arguments);

    /// <summary>
    /// A new database made from schema.sql; its name.
    /// </summary>
    internal static string CreateDatabase()
    {
        string name = "iaskue_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        using (var server = Open("postgres"))
        using (var command = new NpgsqlCommand("CREATE DATABASE " + name, server))
            command.ExecuteNonQuery();
        using (var database = Open(name))
        using (var command = new NpgsqlCommand(File.ReadAllText(Path.Combine(AppPath, "schema.sql")), database))
            command.ExecuteNonQuery();
        return name;
    }

    /// <summary>
    /// Drops the test database; a server process of its own (autovacuum) may hold it a moment,
    /// and a database that stays is left for the server's next clean-up.
    /// </summary>
    internal static void DropDatabase(string name)
    {
        NpgsqlConnection.ClearAllPools();
        for (int attempt = 0; attempt < 10; attempt++)
        {
            try
            {
                using (var server = Open("postgres"))
                using (var command = new NpgsqlCommand("DROP DATABASE IF EXISTS " + name + " WITH (FORCE)", server))
                    command.ExecuteNonQuery();
                return;
            }
            catch (PostgresException)
            {
                Thread.Sleep(300);
            }
        }
    }

    /// <summary>
    /// A loopback TCP port that was free a moment ago.
    /// </summary>
    internal static int FreePort()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    internal static NpgsqlConnection Open(string database)
    {
        var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder { Host = Host, Port = Port, Database = database, Username = Login, Password = Password, Pooling = false }.ConnectionString);
        connection.Open();
        return connection;
    }

    /// <summary>
    /// A place type "Котельная" with two points, each with a resource of the schema's first type
    /// (Теплоэнергия: Текущие: Q, V), and a connection with a configuration of two devices of
    /// the schema's Pulsar type (model 1).
    /// </summary>
    internal static void Fill(string database)
    {
        BDNode bd = Load(database);
        var placeType = new BDConfigTepl.Dictionary.TypePlaceNode { Name = "Котельная" };
        bd.Dictionaries.TypesPlace.AddChild(placeType);
        var resourceType = (BDConfigTepl.Dictionary.TypeResource)bd.Dictionaries.TypesResource.ChildNod.First();
        var deviceType = (BDConfigTepl.Dictionary.TypeDevice)bd.Dictionaries.TypesDevice.ChildNod.First(t => t.Name == "Pulsar");
        foreach (string name in new[] { "Котельная 1", "Котельная 2" })
        {
            var point = new BDConfigTepl.Assessment.Node(name, "", placeType);
            bd.Places.AddChild(point);
            point.NewResource(resourceType);
        }
        ConnectConfigNode configuration = bd.Places.Connects.NewConnection(ConnectType.enTypeConnect.HAND).NewCongiguration();
        configuration.Name = "Конфигурация";
        bd.bdconnect.Save(bd);
        configuration.NewDevice(deviceType.id).Numbe = "1001";
        configuration.NewDevice(deviceType.id).Numbe = "1002";
        bd.bdconnect.Save(bd);
        bd.bdconnect.Close();
    }

    /// <summary>
    /// The database's configuration as the program reads it.
    /// </summary>
    internal static BDNode Load(string database)
    {
        var node = new BDNode(new BDInfo(Host, Port, database, Login, Password, "", ""));
        if (node.Connect() != Storgs.StorageResponce.Connected)
            throw new InvalidOperationException(database);
        return node;
    }

    /// <summary>
    /// Starts the main window on the database the launcher chose as the external server (with
    /// structure updates allowed unless the password is another), and waits until its start
    /// ended.
    /// </summary>
    internal static MainForm2 Start(string database, string password = Password)
    {
        CallStatic(typeof(Program), "SetDataRoot", AppPath);
        // One window a process is what the program expects: the registrations of the last one go.
        NodeActionFactory.ActionsProvider = null;
        ConfigTreeNode.MenuProvider = null;
        ConfigTreeNode.TypeSets.Clear();
        LayoutHelper.SetConfirmSaveOnExit(false);
        // The launcher's folder of the settings file, under the same root.
        Directory.CreateDirectory(AppPath + "Data");
        // The embedded server's install directory, which the external mode keeps its tools in.
        Directory.CreateDirectory((string)typeof(EmbeddedServer).GetField("sWorkPath", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));

        LayoutHelper.GetSettingsStore().SetExternalDatabaseParams(LiteSharedTools.DatabaseState.Allowed | (password == Password ? LiteSharedTools.DatabaseState.ExecuteScripts : 0),
            new Database.ConnectionParameters { Host = Host, Port = Port, Database = database, Login = Login, Password = password });
        var parameters = LayoutHelper.GetSettingsStore().GetExternalDatabaseParams(out var state);
        CallStatic(typeof(Program), "SetStartupMode", AppMode.AssessmentLocal);
        EmbeddedServer.SetConnectInfo(new BDConnectInfo(parameters.Host, parameters.Port, parameters.Database, parameters.Login, parameters.Password));
        CallStatic(typeof(Program), "SetExternalDbMode", state.HasFlag(LiteSharedTools.DatabaseState.PartOfAssessmentOnline));
        if (!applicationMade)
        {
            AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppPath, "TestEntry.exe"));
            new PlatformTools.BelriniaApplication(Ks.se11142258f2ec7dbafac63c8);
            applicationMade = true;
        }
        // The program's quit ends its message loop; here the test's loop goes on.
        ProcessHelper.SetupQuitHook(() => false);

        var form = new MainForm2 { Text = Ks.s611b80e71eda001c685b7735 };
        form.Show();
        WaitFor(() => Get<ProgressOverlay>(form, "progressOverlay")?.Tag == null);
        return form;
    }

    /// <summary>
    /// Closes the window as its user does, and waits until it is gone.
    /// </summary>
    internal static void Close(MainForm2 form)
    {
        form.Close();
        WaitFor(() => form.IsDisposed);
    }

    /// <summary>
    /// Runs the message loop until the condition holds.
    /// </summary>
    internal static void WaitFor(Func<bool> condition, int milliseconds = 60000)
    {
        DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
        while (!condition())
        {
            if (DateTime.Now > end)
                throw new TimeoutException();
            Application.DoEvents();
            Thread.Sleep(10);
        }
        Application.DoEvents();
    }

    /// <summary>
    /// The right-click menu of the tree's rows of these nodes, as it opens.
    /// </summary>
    internal static ToolStripItemCollection Menu(ViewContext view, params NodeConfig[] rows)
    {
        Rows(view);
        view.SelectedIndices.Clear();
        foreach (NodeConfig row in rows)
            view.SelectedIndices.Add(view.IndexOf(ConfigTreeNode.GetNodeOf(row)));
        view.ContextMenuStrip.Show(view, System.Drawing.Point.Empty);
        view.ContextMenuStrip.Close();
        return view.ContextMenuStrip.Items;
    }

    /// <summary>
    /// Selects the nodes in the tree as a click does, opens the editor tab with this title
    /// that the panel builds for them, and waits until it loaded; its control is in Content.
    /// </summary>
    internal static ExtTabControl.TabItem OpenTab(AssessmentPanel panel, ViewContext view, string title, params NodeConfig[] nodes)
    {
        Rows(view);
        view.SelectedIndices.Clear();
        foreach (NodeConfig node in nodes)
            view.SelectedIndices.Add(view.IndexOf(ConfigTreeNode.GetNodeOf(node)));
        typeof(AssessmentPanel).GetMethod("Table_MouseUp", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(ViewContext), typeof(bool) }, null)
            .Invoke(panel, new object[] { view, false });
        view.Reset();
        var tabs = Get<ExtTabControl>(panel, "tableTemporaryWorkTabControl");
        Func<ExtTabControl.TabItem> tab = () => Enumerable.Range(0, tabs.TabCount).Select(i => tabs[i])
            .FirstOrDefault(t => ((NodeEditorBase)t.Tag).GetTitle() == title && Get<NodeConfig[]>(Get<object>(panel, "selection"), "_nodes")?.SequenceEqual(nodes) == true);
        WaitFor(() => tab() != null);
        tabs.SelectedIndex = tabs.GetTabIndex(tab());
        WaitFor(() => ((NodeEditorBase)tab().Tag).GetTabState() == TabState.Loaded);
        return tab();
    }

    /// <summary>
    /// Clicks the menu item with this text, looking into the submenus too.
    /// </summary>
    internal static void Click(ToolStripItemCollection items, string text)
    {
        ToolStripMenuItem item = Find(items, text) ?? throw new InvalidOperationException(text);
        item.PerformClick();
        Application.DoEvents();
    }

    internal static ToolStripMenuItem Find(ToolStripItemCollection items, string text) =>
        items.OfType<ToolStripMenuItem>().Select(i => i.Text == text ? i : Find(i.DropDownItems, text)).FirstOrDefault(i => i != null);

    /// <summary>
    /// The texts of a tree's rows after every branch was opened.
    /// </summary>
    internal static string[] Rows(ViewContext view)
    {
        for (int i = 0; i < view.GetItemCount(); i++)
            view.Expand(view.GetModelObject(i));
        return Enumerable.Range(0, view.GetItemCount()).Select(i => new string(' ', ((TreeNode)view.GetModelObject(i)).GetLevel() - 1) + ((TreeNode)view.GetModelObject(i)).GetText()).ToArray();
    }
}

/// <summary>
/// Answers the modal dialogs the program opens while a test uses it: message boxes are kept in
/// Messages and answered yes; each other dialog goes, once, to the next handler.
/// </summary>
sealed class Dialogs : IDisposable
{
    readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
    readonly System.Collections.Generic.HashSet<Form> seen = new System.Collections.Generic.HashSet<Form>();
    readonly System.Collections.Generic.Queue<Action<Form>> handlers;
    public readonly System.Collections.Generic.List<string> Messages = new System.Collections.Generic.List<string>();

    public Dialogs(params Action<Form>[] handlers)
    {
        this.handlers = new System.Collections.Generic.Queue<Action<Form>>(handlers);
        timer.Tick += (sender, e) =>
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!form.Modal || !form.Visible || !seen.Add(form))
                    continue;
                if (form.GetType().Name == "MessageBoxForm")
                {
                    Messages.Add(MainWindow.Get<string>(form, "msgbox_text"));
                    form.DialogResult = DialogResult.Yes;
                }
                else if (this.handlers.Count > 0)
                    this.handlers.Dequeue()(form);
            }
        };
        timer.Start();
    }

    /// <summary>
    /// Fills an InputDialog's fields in order (a text, number, flag, date, the text of the choice,
    /// or a file) and presses OK.
    /// </summary>
    public static Action<Form> Fill(params object[] values) => form =>
    {
        Control[] inputs = form.Controls.Cast<Control>().Where(c => !(c is Label) && !(c is Panel)).ToArray();
        for (int i = 0; i < values.Length; i++)
        {
            switch (inputs[i])
            {
                case TextBox box when values[i] is FileInfo file: box.Tag = file; break;
                case TextBox box: box.Text = (string)values[i]; break;
                case NumericUpDown number: number.Value = (int)values[i]; break;
                case CheckBox flag: flag.Checked = (bool)values[i]; break;
                case DateTimePicker date: date.Value = (DateTime)values[i]; break;
                case ComboBox choice: choice.SelectedItem = choice.Items.Cast<object>().First(item => item.ToString() == (string)values[i]); break;
            }
        }
        form.DialogResult = DialogResult.OK;
    };

    /// <summary>
    /// Types the file's name into a file dialog and presses its save or open button; Mono's
    /// dialog refuses while the folder it opened in (the desktop) is missing.
    /// </summary>
    public static Action<Form> SaveAs(string file) => form =>
    {
        Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
        form.Controls.OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
        form.Controls.OfType<Button>().First(button => button.Text == "Save" || button.Text == "Open").PerformClick();
    };

    public void Dispose()
    {
        timer.Dispose();
    }
}
