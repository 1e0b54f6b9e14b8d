using System;
using System.Linq;
using Pulsar.LoraRpc;
using Pulsar.LoraRpc.Output;

/// <summary>
/// lorarpc [host:port] [user] [password] [application] [meter number]: talks to a running LoRa
/// network server (by default the stand-in on 127.0.0.1:8080 with its data.json).
/// </summary>
static class LoraRpcExample
{
    public static void Run(string[] args)
    {
        string Arg(int i, string value) => args.Length > i ? args[i] : value;
        var client = new LoraClient(Arg(1, "127.0.0.1:8080"));

        if (!client.CreateSession(Arg(2, "admin"), Arg(3, "admin")))
        {
            Console.WriteLine("login refused: {0}", client.Status);
            return;
        }
        int application = client.GetApplicationID(Arg(4, "pulsar"));
        if (application < 0)
        {
            Console.WriteLine("application {0} not found ({1})", Arg(4, "pulsar"), client.Status);
            return;
        }
        Console.WriteLine("application {0}: id {1}", Arg(4, "pulsar"), application);

        var devices = client.Get_devEUIs(application);
        Console.WriteLine("{0} devices: {1}", devices.Count, string.Join(", ", devices.Keys));

        string eui = client.SearchPulsarEUI(devices, Arg(5, "043440"));
        if (eui == "")
        {
            Console.WriteLine("meter {0} not found", Arg(5, "043440"));
            return;
        }
        Console.WriteLine("meter {0}: devEUI {1}", Arg(5, "043440"), eui);

        int fCnt = client.SetQueue(eui, new byte[] { 0x01, 0x02, 0x03 });
        var queue = client.GetQueue(eui);
        if (fCnt < 0 || queue == null)
        {
            Console.WriteLine("meter {0}: device queue not found ({1})", Arg(5, "043440"), client.Status);
            return;
        }
        Console.WriteLine("downlink queued, fCnt {0}; queue: {1}", fCnt, string.Join(" ", queue.Select(q => q.fCnt + ":" + q.data)));

        var activation = client.DeviceActivation(eui);
        if (activation == null)
            Console.WriteLine("activation: not found ({0})", client.Status);
        else
            Console.WriteLine("activation: devAddr {0}, appSKey {1}, next downlink fCnt {2}", activation.devAddr, activation.appSKey, activation.aFCntDown);

        ResponseFrame frame = client.Getframes(eui);
        var uplink = frame?.result.uplinkFrame;
        Console.WriteLine(uplink != null
            ? string.Format("uplink frame: {0} Hz, rssi {1}, {2}", uplink.txInfo.frequency, uplink.rxInfo[0].rssi, uplink.phyPayloadJSON)
            : "no frame");
    }
}
