using System;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using PlatformTools.ext;
using Xunit;

/// <summary>
/// The main window's own menus and status bar: the settings dialog, "about", the connections
/// pane's size, and the licence status against the refusing licence server stand-in.
/// </summary>
[Collection("AppDir")]
public class MenusTests : IDisposable
{
    readonly string database = MainWindow.CreateDatabase();
    readonly System.Net.Sockets.TcpListener licenceServer = LicenseServer.Program.Start(0);
    readonly string host, port;
    readonly MainForm2 form;
    readonly AssessmentPanel panel;

    public MenusTests()
    {
        // The settings store is read once a process, from the folder that Start sets; the
        // window's licence watcher asks the stand-in.
        typeof(Program).GetMethod("SetDataRoot", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, new object[] { AppDomain.CurrentDomain.BaseDirectory });
        host = LayoutHelper.GetSettingsStore().GetKeyString("LicensingHost", null);
        port = LayoutHelper.GetSettingsStore().GetKeyString("com2oibus_port", null);
        LayoutHelper.SetLicensingHost("127.0.0.1");
        LayoutHelper.SetPortNumber(((IPEndPoint)licenceServer.LocalEndpoint).Port);
        MainWindow.Fill(database);
        form = MainWindow.Start(database);
        panel = MainWindow.Get<AssessmentPanel>(form, "assessmentPanel");
    }

    public void Dispose()
    {
        if (!form.IsDisposed)
            MainWindow.Close(form);
        MainWindow.DropDatabase(database);
        licenceServer.Stop();
        LayoutHelper.GetSettingsStore().SetKeyValue("LicensingHost", host);
        LayoutHelper.GetSettingsStore().SetKeyValue("com2oibus_port", port);
    }

    ToolStripMenuItem Item(string name) => MainWindow.Get<ToolStripMenuItem>(panel, name);

    [Fact]
    public void LicenceStatusShowsTheServersRefusal()
    {
        var label = MainWindow.Get<ToolStripStatusLabel>(panel, "licenseStatusLabel");
        MainWindow.WaitFor(() => label.Text.StartsWith("Лицензия: "), 30000);
        Assert.Equal("Лицензия: отказано: no licence on this server", label.Text);
        Assert.Equal("Сервер лицензий 127.0.0.1:" + ((IPEndPoint)licenceServer.LocalEndpoint).Port + ", база iaskue@127.0.0.1:5432/" + database + ": REFUSED no licence on this server", label.ToolTipText);
        Assert.Equal("отказано: no licence on this server", AssessmentPanel.SharedLicenseState.licenseDescription);
        MainWindow.WaitFor(() => label.Image != null);

        // A click on the status shows its tooltip.
        using (var dialogs = new Dialogs())
        {
            label.PerformClick();
            Assert.Equal(new[] { label.ToolTipText }, dialogs.Messages);
        }
    }

    [Fact]
    public void SettingsDialogWritesTheSettingsFileAndAboutCloses()
    {
        using (new Dialogs(form =>
        {
            MainWindow.Get<CheckBox>(form, "analyticsAll").Checked = true;
            MainWindow.Get<ComboBox>(form, "accuracy").SelectedItem = "3";
            form.AcceptButton.PerformClick();
        }))
            Item("ParametersFormMenu").PerformClick();
        var file = new XmlSettings(true, LayoutHelper.GetSettingsStore().FileName);
        Assert.Equal("3", file.GetKeyString("AnalyticsAccuracy", null));
        Assert.True(file.GetKeyBool("AnalyticsLoadAll", false));
        Assert.Equal("127.0.0.1", file.GetKeyString("LicensingHost", null));
        Assert.Equal(3, LayoutHelper.GetAnalyticsAccuracy());
        LayoutHelper.SetAnalyticsAccuracy(null);
        LayoutHelper.SetAnalyticsLoadAll(false);

        string about = null;
        using (new Dialogs(form => { about = form.Controls.OfType<Label>().Single().Text; form.AcceptButton.PerformClick(); }))
            Item("AboutProgramMenuItem").PerformClick();
        Assert.Equal("IASKUE_lite" + Environment.NewLine + "Версия 1.0.0.0", about);
        Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is AboutForm);
    }

    [Fact]
    public void ConnectionsPaneSizeIsKeptAndItsButtonFollowsIt()
    {
        var bottom = MainWindow.Get<Panel>(panel, "pBottom");
        var button = MainWindow.Get<Button>(panel, "bActiveForm");
        bottom.Height = 150;
        Assert.Equal(150, LayoutHelper.GetWindowSize().Height);
        Assert.NotNull(button.Tag);
        bottom.Height = button.Height;
        Assert.Equal(button.Height, LayoutHelper.GetWindowSize().Height);
        Assert.Null(button.Tag);
    }
}
