using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Obbelix.Lite;
using PlatformTools.ext;
using Xunit;

/// <summary>
/// Drives LauncherForm through its own handlers; the form works in the test's base directory.
/// </summary>
[Collection("AppDir")]
public class LauncherTests : IDisposable
{
    static readonly string AppPath = AppDomain.CurrentDomain.BaseDirectory;

    public LauncherTests() => Dispose();

    public void Dispose()
    {
        foreach (var dir in new[] { "Data", "Logs" })
            if (Directory.Exists(AppPath + dir)) Directory.Delete(AppPath + dir, true);
        foreach (var file in new[] { "NLog.config", "NLog.disabled" })
            File.Delete(AppPath + file);
    }

    internal static T Get<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

    internal static void Click(LauncherForm form, string button) =>
        typeof(LauncherForm).GetMethod("Buttons_Click", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(form, new object[] { Get<Control>(form, button), EventArgs.Empty });

    /// <summary>
    /// Chooses the built-in or an external server (through the "выбрать" panel) and saves.
    /// </summary>
    internal static void SaveChoice(bool external)
    {
        using (var form = new LauncherForm())
        {
            form.Show();
            Get<RadioButton>(form, external ? "useExtarnalRadio" : "useLoacalRadio").Checked = true;
            if (external)
            {
                Click(form, "selectExternal");
                var panel = Get<SelectDatabasePanel>(form, "externalDatabasePanel");
                panel.Host = "db.local";
                panel.Port = 5432;
                panel.Database = "askue";
                panel.Login = "admin";
                panel.Password = "secret";
                panel.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                Get<CheckBox>(form, "executeScripts").Checked = true;
            }
            Click(form, "saveButton");
        }
    }

    [Fact]
    public void SavedChoiceIsReadBack()
    {
        SaveChoice(true);

        using (var form = new LauncherForm())
        {
            Assert.True(Get<RadioButton>(form, "useExtarnalRadio").Checked);
            Assert.True(Get<CheckBox>(form, "executeScripts").Checked);
            Assert.Equal("admin@db.local:5432/askue", Get<TextBox>(form, "externalBaseNotice").Text);
        }
        var parameters = new XmlSettings(true, AppPath + "Data/settings.xml").GetExternalDatabaseParams(out var state);
        Assert.Equal(LiteSharedTools.DatabaseState.ExternalDB | LiteSharedTools.DatabaseState.ExecuteScripts, state);
        Assert.Equal("secret", parameters.Password);
    }

    [Fact]
    public void LoggingBoxRenamesNLogFile()
    {
        File.WriteAllText(AppPath + "NLog.disabled", "<nlog/>");
        using (var form = new LauncherForm())
        {
            var box = Get<CheckBox>(form, "enableLogging");
            Assert.True(box.Enabled);
            Assert.False(box.Checked);
            box.Checked = true;
            Click(form, "saveButton");
        }
        Assert.True(File.Exists(AppPath + "NLog.config"));
        Assert.False(File.Exists(AppPath + "NLog.disabled"));
    }

    [Fact]
    public void ClearLogDeletesLogsFolder()
    {
        Directory.CreateDirectory(AppPath + "Logs/2026");
        File.WriteAllText(AppPath + "Logs/2026/a.log", "x");
        using (var form = new LauncherForm())
        {
            var clear = Get<Button>(form, "clearLog");
            Assert.True(clear.Enabled);
            Click(form, "clearLog");
            Assert.False(clear.Enabled);
        }
        Assert.False(Directory.Exists(AppPath + "Logs"));
    }

    [Fact]
    public void ExternalWithoutParametersIsRefused()
    {
        string shown = null;
        using (var form = new LauncherForm())
        using (var timer = new Timer { Interval = 200 })
        {
            // closes the form's error box once it is up
            timer.Tick += (s, e) =>
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                if (box == null) return;
                shown = box.Text;
                box.Close();
            };
            timer.Start();
            Get<RadioButton>(form, "useExtarnalRadio").Checked = true;
            Click(form, "saveButton");
        }
        Assert.Equal("Настройка параметров запуска", shown);
        Assert.False(File.Exists(AppPath + "Data/settings.xml"));
    }
}
