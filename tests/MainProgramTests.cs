using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using BDConfigTepl;
using BDConfigTepl.Assessment;
using BDConfigTepl.Dictionary;
using PlatformTools.ext;
using Xunit;

/// <summary>
/// IASKUE_lite's start: its settings file is the launcher's, and the licence server is asked
/// before anything else.
/// </summary>
[Collection("AppDir")]
public class MainProgramTests
{
    [Fact]
    public void RefusedLicenceEndsProgramBeforeAnyWindow()
    {
        int port = MainWindow.FreePort();

        string dir = AppDomain.CurrentDomain.BaseDirectory;
        using (var licenceServer = Start(Path.Combine(dir, "LicenseServer.exe"), port.ToString()))
        {
            Assert.Contains("refusing", licenceServer.StandardOutput.ReadLine());

            Directory.CreateDirectory(Path.Combine(dir, "Data"));
            var settings = new XmlSettings(false, Path.Combine(dir, "Data", "settings.xml"));
            settings.SetKeyValue("LicensingHost", "127.0.0.1");
            settings.SetKeyValue("com2oibus_port", port);
            settings.Save();

            using (var program = Start(Path.Combine(dir, "IASKUE_lite.exe"), ""))
            {
                Assert.True(program.WaitForExit(60000), "the program keeps running: a window or dialog is open");
                Assert.Equal(0, program.ExitCode);
                Assert.Equal("", program.StandardError.ReadToEnd());
            }
            licenceServer.Kill();
            Assert.Contains("PRODUCTS -> refused", licenceServer.StandardOutput.ReadToEnd());
        }
        Directory.Delete(Path.Combine(dir, "Data"), true);
    }

    static Process Start(string exe, string arguments)
    {
        var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = Path.GetDirectoryName(exe)
        };
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        return Process.Start(info);
    }

    [Fact]
    public void MainProgramReadsLauncherSettings()
    {
        LauncherTests.SaveChoice(true);
        try
        {
            var program = typeof(ParameterGridForm).Assembly;
            program.GetType("Program").GetMethod("SetDataRoot", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { AppDomain.CurrentDomain.BaseDirectory });
            var store = (XmlSettings)program.GetType("LayoutHelper").GetMethod("GetSettingsStore").Invoke(null, null);

            // The program's store is read once a process; its file is the launcher's.
            var parameters = new XmlSettings(true, store.FileName).GetExternalDatabaseParams(out var state);
            Assert.True(state.HasFlag(LiteSharedTools.DatabaseState.Allowed));
            Assert.True(state.HasFlag(LiteSharedTools.DatabaseState.PartOfAssessmentOnline));
            Assert.Equal("admin@db.local:5432/askue", parameters.ToString());
        }
        finally
        {
            new LauncherTests().Dispose();
        }
    }

    [Fact]
    public void WindowStartsOnTheDatabaseAndShowsBothTrees()
    {
        string database = MainWindow.CreateDatabase();
        try
        {
            MainWindow.Fill(database);
            MainForm2 form = MainWindow.Start(database);
            try
            {
                var panel = MainWindow.Get<AssessmentPanel>(form, "assessmentPanel");
                Assert.Same(panel, form.Controls[0]);
                Assert.True(panel.IsHandleCreated);
                Assert.Equal(form.ClientSize, panel.Size);
                Assert.Equal(1.0, form.Opacity);
                Assert.EndsWith("(Сервер: iaskue@127.0.0.1:5432/" + database + ")", form.Text);
                Assert.Equal(new[] { "Котельная 1", " Теплоэнергия", "Котельная 2", " Теплоэнергия" }, MainWindow.Rows(MainWindow.Get<ViewContext>(panel, "tableBD")));
                Assert.Equal(new[] { "HAND", " Конфигурация", "  Pulsar №1001", "  Pulsar №1002" }, MainWindow.Rows(MainWindow.Get<ViewContext>(panel, "tableConnects")));
                Assert.NotNull(form.GetCurrentView());
                BDNode bd = panel.CurrentNode.ParentBDNode;
                Assert.False(bd.bdconnect.HasChanges(bd));
            }
            finally
            {
                MainWindow.Close(form);
            }
        }
        finally
        {
            MainWindow.DropDatabase(database);
        }
    }

    [Fact]
    public void WrongPasswordEndsInTheStartFailureStatus()
    {
        string database = MainWindow.CreateDatabase();
        try
        {
            MainForm2 form = MainWindow.Start(database, "wrong");
            try
            {
                var overlay = MainWindow.Get<ProgressOverlay>(form, "progressOverlay");
                Assert.Same(overlay, form.Controls[0]);
                Assert.Equal("Не выполнены условия старта программы!", MainWindow.Get<string>(overlay, "statusText"));
                Assert.True(MainWindow.Get<bool>(overlay, "statusIsError"));
                Assert.True(MainWindow.Get<AssessmentPanel>(form, "assessmentPanel").IsDisposed);
            }
            finally
            {
                MainWindow.Close(form);
            }
        }
        finally
        {
            MainWindow.DropDatabase(database);
        }
    }

    [Fact]
    public void NodeRenamedInTheTreeIsSavedOnClose()
    {
        string database = MainWindow.CreateDatabase();
        try
        {
            MainWindow.Fill(database);
            MainForm2 form = MainWindow.Start(database);
            var tree = MainWindow.Get<ViewContext>(MainWindow.Get<AssessmentPanel>(form, "assessmentPanel"), "tableBD");
            tree.SelectedIndices.Add(0);
            var edit = typeof(BrightIdeasSoftware.ObjectListView).GetMethod("StartCellEdit", BindingFlags.Instance | BindingFlags.NonPublic);
            edit.Invoke(tree, new object[] { 0 });
            tree.Controls.OfType<TextBox>().Single().Text = "Котельная 1А";
            typeof(BrightIdeasSoftware.ObjectListView).GetMethod("FinishCellEdit", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tree, new object[] { false });
            MainWindow.WaitFor(() => ((TreeNode)tree.GetModelObject(0)).GetText() == "Котельная 1А");

            MainWindow.Close(form);
            Assert.Equal(new[] { "Котельная 1А", "Котельная 2" }, MainWindow.Load(database).Places.ChildNod.OfType<Node>().Select(n => n.Name));
        }
        finally
        {
            MainWindow.DropDatabase(database);
        }
    }
}
