using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using BDConfigTepl;
using ICSharpCode.SharpZipLib.Zip;
using Storgs;
using Xunit;

/// <summary>
/// The embedded database server's steps on real input: the server package unpacked by the start,
/// the server's config file, the structure updates and the database creation on the local
/// PostgreSQL. Its file names are placeholders, so the steps get their paths from the test.
/// </summary>
[Collection("AppDir")]
public class EmbeddedServerTests : IDisposable
{
    const BindingFlags Private = BindingFlags.Static | BindingFlags.NonPublic;
    readonly BDConnectInfo connectInfo = EmbeddedServer.GetConnectInfo();
    readonly List<string> databases = new List<string>();
    readonly List<string> labels = new List<string>();

    public void Dispose()
    {
        EmbeddedServer.SetConnectInfo(connectInfo);
        foreach (string database in databases)
            MainWindow.DropDatabase(database);
    }

    static T Field<T>(string name) => (T)typeof(EmbeddedServer).GetField(name, Private).GetValue(null);

    static object Call(string name, params object[] arguments)
    {
        try
        {
            return typeof(EmbeddedServer).GetMethod(name, Private).Invoke(null, arguments);
        }
        catch (TargetInvocationException ex)
        {
            throw ex.InnerException;
        }
    }

    static string Temp()
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(path);
        return path;
    }

    BDConnectInfo Connect(string database, int port = MainWindow.Port)
    {
        var info = new BDConnectInfo(MainWindow.Host, port, database, MainWindow.Login, MainWindow.Password);
        EmbeddedServer.SetConnectInfo(info);
        return info;
    }

    [Fact]
    public void StartUnpacksTheServerPackage()
    {
        string work = Field<string>("sWorkPath"), archive = Field<string>("sInstallerArchive");
        byte[] tool = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
        using (var zip = new ZipOutputStream(File.Create(archive)))
        {
            zip.PutNextEntry(new ZipEntry("bin/"));
            zip.PutNextEntry(new ZipEntry("bin/tool"));
            zip.Write(tool, 0, tool.Length);
            zip.PutNextEntry(new ZipEntry("readme.txt"));
            zip.Write(Encoding.UTF8.GetBytes("server"), 0, 6);
        }
        try
        {
            EmbeddedServer.RemoveInstallDirectory(false);
            Assert.False(EmbeddedServer.InstallDirectoryExists());
            Connect("postgres");
            // Deployed when missing; with its connection set the server counts as running.
            Assert.Null(EmbeddedServer.StartServer(labels.Add));
            Assert.Equal(tool, File.ReadAllBytes(Path.Combine(work, "bin", "tool")));
            Assert.Equal("server", File.ReadAllText(Path.Combine(work, "readme.txt")));
            Assert.Single(labels);

            // An existing file is replaced only on overwrite. The package is only read, so it
            // loads while another reader has it open.
            ZipPackage package;
            using (File.OpenRead(archive))
                package = new ZipPackage(archive);
            Assert.Equal(3, package.GetEntryCount());
            File.WriteAllText(Path.Combine(work, "readme.txt"), "changed");
            package[2].Unpack(work, false);
            Assert.Equal("changed", File.ReadAllText(Path.Combine(work, "readme.txt")));
            package[2].Unpack(work, true);
            Assert.Equal("server", File.ReadAllText(Path.Combine(work, "readme.txt")));

            // Without its package the start ends with the package's error, deploying nothing.
            File.Delete(archive);
            EmbeddedServer.RemoveInstallDirectory(false);
            Assert.Equal(StringLookup.Get(-1511623966), EmbeddedServer.StartServer(null));
            Assert.False(EmbeddedServer.InstallDirectoryExists());
        }
        finally
        {
            File.Delete(archive);
            EmbeddedServer.RemoveInstallDirectory(false);
            Directory.CreateDirectory(work);
        }
    }

    [Fact]
    public void ConfigFileAndClusterInit()
    {
        string folder = Temp(), path = Path.Combine(folder, "postgresql.conf");
        File.WriteAllText(path, "# settings\n  #port = 5432\t\t# (change requires restart)\nmax_connections = 100\n#max_connections = 50\n", new UTF8Encoding(true));
        Type type = typeof(EmbeddedServer).GetNestedType("ConfigFile", BindingFlags.NonPublic);
        object conf = Activator.CreateInstance(type, path);
        type.GetMethod("SetValue").Invoke(conf, new object[] { "port", "40123" });
        type.GetMethod("SetValue").Invoke(conf, new object[] { "max_connections", "20" });
        type.GetMethod("SetValue").Invoke(conf, new object[] { "shared_buffers", "1MB" });
        Assert.Contains("#port = 5432", File.ReadAllText(path));
        type.GetMethod("Save").Invoke(conf, null);
        Assert.Equal(new[] { "# settings", "port = 40123", "max_connections = 20", "#max_connections = 50" }, File.ReadAllLines(path));
        Assert.NotEqual(0xEF, File.ReadAllBytes(path)[0]);

        // The init program's output is the error of a failed cluster init; no cluster is made.
        string bin = Temp() + Path.DirectorySeparatorChar, data = Path.Combine(folder, "data");
        Assert.NotEmpty((string)Call("InitializeClusterAlt", bin, data));
        File.Copy("/usr/lib/postgresql/15/bin/initdb", bin + StringLookup.Get(-1511622780));
        Assert.Contains(StringLookup.Get(-1511622780) + " --help", (string)Call("InitializeClusterAlt", bin, data));
        Assert.False(Directory.Exists(data));
    }

    [Fact]
    public void UpdatesFollowTheStoredVersion()
    {
        string database = MainWindow.CreateDatabase(), key = StringLookup.Get(-1511634270);
        databases.Add(database);
        BDConnectInfo info = Connect(database);
        var bd = new BDConnectPostGre1();
        bd.Connect(info);
        bd.RefreshBDProperties(new[] { key }, new[] { "3" });

        // Scripts are the files of the updates folder matching the search pattern whose name
        // starts with a number above the stored version; a name without a number is no script.
        string updates = Field<string>("sUpdatesPath");
        Directory.CreateDirectory(updates);
        string unnumbered = Path.Combine(updates, StringLookup.Get(-1511620787));
        File.WriteAllBytes(unnumbered, new byte[] { 0xEF, 0xBB, 0xBF, (byte)'-' });
        try
        {
            Assert.Empty((Dictionary<int, string>)Call("GetUpdateScripts", 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => Call("GetUpdateScripts", -1));
            Assert.Null(EmbeddedServer.ApplyVersionUpgrades(labels.Add));
            Assert.Single(labels);
            Assert.Equal("3", bd.GetBDProperties()[key]);
            EmbeddedServer.StripBomFromVersions();
            Assert.Equal(4, File.ReadAllBytes(unnumbered).Length);
        }
        finally
        {
            File.Delete(unnumbered);
            bd.Close();
        }

        // The BOM goes from a script before it is restored; other bytes stay.
        string script = Path.Combine(Temp(), "1-update.sql");
        File.WriteAllText(script, "SELECT 1;", new UTF8Encoding(true));
        PostgresHelper.StripBOM(script);
        Assert.Equal(Encoding.ASCII.GetBytes("SELECT 1;"), File.ReadAllBytes(script));
        PostgresHelper.StripBOM(script);
        Assert.Equal(Encoding.ASCII.GetBytes("SELECT 1;"), File.ReadAllBytes(script));

        // A server that cannot be reached is an error.
        Connect(database, MainWindow.FreePort());
        Assert.Equal(StringLookup.Get(-1511634237), EmbeddedServer.ApplyVersionUpgrades(null));
    }

    [Fact]
    public void DatabaseCreation()
    {
        var admin = new PostGR1(null);
        Assert.Equal(StorageResponce.Error, admin.Connect(new InfoConnectPostGr { HostName = MainWindow.Host, Port = MainWindow.Port, BDName = PostgresHelper.DB_INITIAL_NAME, UserName = MainWindow.Login, Password = "wrong" }));
        Assert.Equal(StorageResponce.SUC, admin.Connect(new InfoConnectPostGr { HostName = MainWindow.Host, Port = MainWindow.Port, BDName = PostgresHelper.DB_INITIAL_NAME, UserName = MainWindow.Login, Password = MainWindow.Password }));
        string name = "iaskue_Test_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        databases.Add(name);
        string[] names;
        try
        {
            Assert.True(admin.New(name));
            Assert.False(admin.New(name));
            Assert.True(admin.GetDatabaseList(out names));
            Assert.Contains(name, names);
            Assert.DoesNotContain("template0", names);
            admin.Drop(name);
            Assert.True(admin.GetDatabaseList(out names));
            Assert.DoesNotContain(name, names);
        }
        finally
        {
            admin.Disconnect();
        }

        // An existing database counts as created: nothing is made or imported.
        string existing = MainWindow.CreateDatabase();
        databases.Add(existing);
        Connect(existing);
        Assert.Null(Call("CreateDatabase", (Action<string>)labels.Add));
        Assert.Single(labels);

        // A new database whose initial dump is missing is dropped again.
        string undumped = "iaskue_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        databases.Add(undumped);
        Connect(undumped);
        Assert.Equal(StringLookup.Get(-1511622588), Call("CreateDatabase", (Action<string>)null));
        using (var server = MainWindow.Open(PostgresHelper.DB_INITIAL_NAME))
        using (var command = new Npgsql.NpgsqlCommand("SELECT count(*) FROM pg_database WHERE datname = @name", server))
        {
            command.Parameters.AddWithValue("name", undumped);
            Assert.Equal(0L, command.ExecuteScalar());
        }

        // No server to connect to, or none running, is an error.
        Connect(existing, MainWindow.FreePort());
        Assert.Equal(StringLookup.Get(-1511621237), Call("CreateDatabase", (Action<string>)null));
        EmbeddedServer.SetConnectInfo(null);
        Assert.Equal(StringLookup.Get(-1511621490), Call("CreateDatabase", (Action<string>)null));
    }
}
