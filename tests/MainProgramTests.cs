using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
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
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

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

            var parameters = store.GetExternalDatabaseParams(out var state);
            Assert.True(state.HasFlag(LiteSharedTools.DatabaseState.Allowed));
            Assert.True(state.HasFlag(LiteSharedTools.DatabaseState.PartOfAssessmentOnline));
            Assert.Equal("admin@db.local:5432/askue", parameters.ToString());
        }
        finally
        {
            new LauncherTests().Dispose();
        }
    }
}
