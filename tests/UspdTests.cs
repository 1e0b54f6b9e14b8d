using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UspdController;
using Xunit;

/// <summary>
/// USPD.Connection against the USPD stand-in, started here on a free port.
/// </summary>
public class UspdTests : IDisposable
{
    readonly UspdDevice.Device device = new UspdDevice.Device(0);
    readonly USPD.Connection connection;

    public UspdTests()
    {
        connection = new USPD.Connection(IPAddress.Loopback, device.Port) { AckTimeout = 2000 };
        Assert.True(connection.Connect());
    }

    public void Dispose()
    {
        connection.ExternalDisconnect();
        device.Dispose();
    }

    T Ask<T>(USPD.BaseRequestCommand command) where T : USPD.BaseResponseCommand
    {
        var request = new USPD.RequestCommands();
        request.Items.Add(command);
        Assert.True(connection.SendCommand(request, true));
        T answer = null;
        connection.WaitCondition(() => (answer = connection.GetReceivedCommands<T>().FirstOrDefault()) == null);
        Assert.NotNull(answer);
        return answer;
    }

    static string HexRecord(int address, int type, params byte[] data)
    {
        var bytes = new[] { (byte)data.Length, (byte)(address >> 8), (byte)address, (byte)type }.Concat(data).ToArray();
        return ":" + string.Concat(bytes.Select(b => b.ToString("X2"))) + ((byte)-bytes.Sum(b => b)).ToString("X2");
    }

    [Fact]
    public void ConnectsToADeviceThatCallsIn()
    {
        int port = MainWindow.FreePort();

        var listening = new USPD.Connection(port);
        var connect = Task.Run(() => listening.Connect());
        Thread.Sleep(300);
        device.CallIn(port);
        Assert.True(connect.Wait(5000) && connect.Result);
        Assert.Equal(device.ConnectionID, listening.ConnectionID);
        listening.ExternalDisconnect();
    }

    [Fact]
    public void CurrentValuesAreWrittenAndReadBack()
    {
        var write = new USPD.RequestCommandWriteCurrent { NodeID = { 1, 2, 3 }, TaskID = { 11, 12, 13 }, Values = { (byte)5, 2.5, "T1" } };
        Assert.Equal(new ushort[] { 192, 192, 192 }, Ask<USPD.ResponseCommandWriteCurrent>(write).Qualities);

        var read = Ask<USPD.ResponseCommandReadCurrent>(new USPD.RequestCommandReadCurrent { NodeID = { 1, 2, 3, 4 }, TaskID = { 21, 22, 23, 24 } });
        Assert.Equal(new[] { 21, 22, 23, 24 }, read.TaskID);
        Assert.Equal(new object[] { (byte)5, 2.5, "T1", null }, read.Values.Select(v => v.value));
        Assert.Equal(0, read.Values[3].quality);                    // a node without a value
    }

    [Fact]
    public void ArchiveComesFromTheDeviceMemory()
    {
        var day = DateTime.Today.AddDays(-3);
        for (int hour = 0; hour < 72; hour++)
            device.Record(7, day.AddHours(hour), hour * 1.5);

        var archive = Ask<USPD.ResponseCommandReadArhive>(new USPD.RequestCommandReadArhive
        {
            ArchiveType = 2, StartTime = day, EndTime = day.AddDays(2).AddHours(23), NodeID = { 7 }, TaskID = { 31 }
        });
        Assert.Equal(new[] { day, day.AddDays(1), day.AddDays(2) }, archive.Values[0].Select(p => p.date));
        Assert.Equal(new object[] { 23 * 1.5, 47 * 1.5, 71 * 1.5 }, archive.Values[0].Select(p => p.value));
    }

    [Fact]
    public void IdentityAndClock()
    {
        Assert.Equal("USPD stand-in", Ask<USPD.ResponseCommandBrowseID>(new USPD.RequestCommandBrowseID()).ConfID);

        var request = new USPD.RequestCommands();
        request.Items.Add(new USPD.RequestCommandTimeNow { DateTime = new DateTime(2030, 1, 2, 3, 4, 5) });
        Assert.True(connection.SendCommand(request, true));
        Assert.StartsWith("02.01.2030 03:04", Ask<USPD.ResponseCommandInformation>(new USPD.RequestCommandInformation()).Values[2]);
    }

    [Fact]
    public void StructFileIsReadInBlocks()
    {
        device.Struct = Enumerable.Range(0, 5500).Select(i => (byte)('a' + i % 26)).ToArray();   // two frames of blocks
        Assert.Equal(device.Struct, connection.RequestFile(USPD.FileType.Struct));
    }

    [Fact]
    public void FirmwareFromHexFileIsUploaded()
    {
        string hex = Path.GetTempFileName();
        File.WriteAllLines(hex, new[] { HexRecord(0, 4, 0, 1), HexRecord(0xFFF0, 0, Enumerable.Range(0, 16).Select(i => (byte)i).ToArray()),
            HexRecord(0, 4, 0, 2), HexRecord(0x0010, 0, 0xAA, 0xBB), HexRecord(0, 1) });
        byte[] firmware = USPD.Utils.GetFileContent(USPD.FileType.Firmware, hex, out string error);
        Assert.Null(error);
        Assert.Equal(16 + 16 + 2, firmware.Length);                 // 0x1FFF0..0x1FFFF, the gap 0x20000..0x2000F, two bytes
        Assert.Equal(new byte[] { 0xFF, 0xAA, 0xBB }, firmware.Skip(firmware.Length - 3));

        var big = Enumerable.Repeat(firmware, 60).SelectMany(b => b).ToArray();
        connection.SendFile(USPD.FileType.Firmware, big);
        for (int i = 0; i < 50 && device.Firmware == null; i++) Thread.Sleep(100);
        Assert.Equal(big, device.Firmware);

        string record = HexRecord(0, 0, 1, 2);
        File.WriteAllLines(hex, new[] { record.Substring(0, record.Length - 2) + "00", HexRecord(0, 1) });   // wrong checksum
        Assert.Null(USPD.Utils.GetFileContent(USPD.FileType.Firmware, hex, out error));
        Assert.NotNull(error);
    }

    [Fact]
    public void StartAddressRecordIsNoFirmwareData()
    {
        string hex = Path.GetTempFileName();
        File.WriteAllLines(hex, new[] { HexRecord(0, 0, 1, 2, 3), ":0400000500000100F6", HexRecord(3, 0, 4), HexRecord(0, 1) });
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, new BootLoader(hex).FirmwareData);

        File.WriteAllLines(hex, new[] { HexRecord(0, 0, 1, 2, 3), HexRecord(0, 2, 0, 1), HexRecord(0, 0, 4), HexRecord(0, 1) });   // segment 1: 0x10
        Assert.Equal(new byte[] { 1, 2, 3 }.Concat(Enumerable.Repeat((byte)0xFF, 13)).Concat(new byte[] { 4 }), new BootLoader(hex).FirmwareData);
    }

    [Fact]
    public void SendErrorsEndTheConnection()
    {
        var remote = new IPEndPoint(IPAddress.Loopback, device.Port);
        Func<USPD.Connection> link = () => { var c = new USPD.Connection(remote) { AckTimeout = 300 }; Assert.True(c.Connect()); return c; };
        // Each send fails once the port is 0.

        var acking = link();                                        // the acknowledgement of an answer
        Assert.True(acking.SendTestConnection());
        Thread.Sleep(300);
        remote.Port = 0;
        acking.DoEvents(0);
        Assert.Equal(USPD.ConnectionState.Disconnected, acking.State);

        remote.Port = device.Port;
        var resending = link();                                     // the resend of an unanswered request
        remote.Port = MainWindow.FreePort();
        Assert.True(resending.SendTestConnection());
        remote.Port = 0;
        resending.WaitCondition(() => true);
        Assert.Equal(USPD.ConnectionState.Disconnected, resending.State);

        remote.Port = device.Port;
        var uploading = link();                                     // the last block of an upload
        Assert.Throws<USPD.TransactException>(() => uploading.SendFile(USPD.FileType.Firmware, new byte[2000], (done, total) =>
        {
            if (done == 1000) remote.Port = 0;
        }));
    }

    [Fact]
    public void UploadFailsWhenTheLinkDrops()
    {
        connection.AckTimeout = 200;
        var data = new byte[20000];
        Assert.Throws<USPD.TransactException>(() => connection.SendFile(USPD.FileType.Firmware, data, (done, total) =>
        {
            if (done >= 5000) device.Dispose();
        }));
    }
}
