using System.IO;
using System.Linq;
using Logging;
using NLog.Config;
using NLog.Targets;
using ReaderTepl;
using Xunit;

public class LoggingTests
{
    [Fact]
    public void LoggerWritesOnceSettingsEnableIt()
    {
        var target = new MemoryTarget { Layout = "${level}|${message}" };
        var config = new LoggingConfiguration();
        config.AddRuleForAllLevels(target);
        NLog.LogManager.Configuration = config;

        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        LSettings.settingsLocation = dir;
        LSettings.settingsFileName = "log.conf";
        Logger.EnabledLog = false;
        Logger.Info("before");
        Assert.Empty(target.Logs);

        LSettings.LoadSettings();          // no file yet: defaults are written and enable logging
        Logger.Info("after");
        Logger.AddMessage("debug");
        Assert.Contains("Info|after", target.Logs);
        Assert.Contains("Debug|debug", target.Logs);
        Assert.DoesNotContain(target.Logs, l => l.EndsWith("before"));

        // saved values come back on the next load
        LSettings.settings.EnabledLog = false;
        LSettings.settings.LICENSEPORT = 12345;
        LSettings.SaveSettings();
        LSettings.setDefaultSettings();
        LSettings.LoadSettings();
        Assert.Equal(12345, LSettings.settings.LICENSEPORT);
        Assert.False(Logger.EnabledLog);
    }

    [Fact]
    public void EventsHistoryKeepsTheNewestInOrder()
    {
        var history = new EventsHistory(3);
        foreach (var m in new[] { "a", "b", "c", "d", "d", "e" })
            history.Info(m);

        Assert.Equal(new[] { "c", "d", "e" }, history.Events.Select(e => e.Message).ToArray());

        history.Error("e");
        history.Error("e");
        Assert.Equal(new[] { "d", "e", "e" }, history.Events.Select(e => e.Message).ToArray());
    }
}
