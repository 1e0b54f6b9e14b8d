using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using UspdController;

/// <summary>
/// uspd [port] [firmware.hex]: talks to a USPD on 127.0.0.1 (by default the stand-in on port
/// 5555): test connection, current values written and read back, an hourly archive, the struct
/// file, a firmware upload (data/firmware.hex by default).
/// </summary>
static class UspdExample
{
    public static void Run(string[] args)
    {
        var connection = new USPD.Connection(IPAddress.Loopback, args.Length > 1 ? int.Parse(args[1]) : 5555);
        if (!connection.Connect())
        {
            Console.WriteLine("no answer from the USPD");
            return;
        }
        Console.WriteLine("connected, test connection acknowledged: {0}", connection.SendTestConnection(true));

        var write = new USPD.RequestCommandWriteCurrent { NodeID = { 1, 2 }, TaskID = { 101, 102 }, Values = { 1234.5, (byte)7 } };
        Console.WriteLine("written, qualities {0}", string.Join(", ", Ask<USPD.ResponseCommandWriteCurrent>(connection, write).Qualities));

        var read = new USPD.RequestCommandReadCurrent { NodeID = { 1, 2 }, TaskID = { 201, 202 } };
        foreach (var value in Ask<USPD.ResponseCommandReadCurrent>(connection, read).Values)
            Console.WriteLine("  current {0} at {1:g} (quality {2})", value.value, value.date, value.quality);

        var archive = new USPD.RequestCommandReadArhive { ArchiveType = 1, StartTime = DateTime.Now.AddDays(-1), EndTime = DateTime.Now.AddHours(1), NodeID = { 1 }, TaskID = { 301 } };
        foreach (var record in Ask<USPD.ResponseCommandReadArhive>(connection, archive).Values[0])
            Console.WriteLine("  hourly archive {0:g}: {1}", record.date, record.value);

        byte[] structure = connection.RequestFile(USPD.FileType.Struct);
        Console.WriteLine("struct file: {0} bytes, {1}", structure.Length, Encoding.ASCII.GetString(structure).Split('\n').FirstOrDefault());

        byte[] firmware = USPD.Utils.GetFileContent(USPD.FileType.Firmware, args.Length > 2 ? args[2] : "data/firmware.hex", out string error);
        if (firmware == null)
        {
            Console.WriteLine("firmware: " + error);
            return;
        }
        connection.SendFile(USPD.FileType.Firmware, firmware, (done, total) => Console.WriteLine("  firmware {0}/{1}", done, total));
        Console.WriteLine("firmware of {0} bytes sent", firmware.Length);
        connection.ExternalDisconnect();
    }

    /// <summary>
    /// Sends one command and waits for its answer.
    /// </summary>
    static T Ask<T>(USPD.Connection connection, USPD.BaseRequestCommand command) where T : USPD.BaseResponseCommand
    {
        var request = new USPD.RequestCommands();
        request.Items.Add(command);
        connection.SendCommand(request, true);
        T answer = null;
        connection.WaitCondition(() => (answer = connection.GetReceivedCommands<T>().FirstOrDefault()) == null);
        return answer ?? throw new USPD.TransactException("no answer to " + command);
    }
}
