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

    internal static void DropDatabase(string name)
    {
        NpgsqlConnection.ClearAllPools();
        using (var server = Open("postgres"))
        using (var command = new NpgsqlCommand("DROP DATABASE IF EXISTS " + name + " WITH (FORCE)", server))
            command.ExecuteNonQuery();
    }

    internal static NpgsqlConnection Open(string database)
    {
        var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder { Host = Host, Port = Port, Database = database, Username = Login, Password = Password, Pooling = false }.ConnectionString);
        connection.Open();
        return connection;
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
    /// The texts of a tree's rows after every branch was opened.
    /// </summary>
    internal static string[] Rows(ViewContext view)
    {
        for (int i = 0; i < view.GetItemCount(); i++)
            view.Expand(view.GetModelObject(i));
        return Enumerable.Range(0, view.GetItemCount()).Select(i => new string(' ', ((TreeNode)view.GetModelObject(i)).GetLevel() - 1) + ((TreeNode)view.GetModelObject(i)).GetText()).ToArray();
    }
}
