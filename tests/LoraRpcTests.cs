using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Pulsar.LoraRpc;
using Xunit;

/// <summary>
/// LoraClient against the LoRa network server stand-in, started here on a free port with its
/// data.json (user admin/admin, application "pulsar" = 3 with 11 meters).
/// </summary>
public class LoraRpcTests
{
    static readonly LoraNetworkServer.Server server =
        new LoraNetworkServer.Server(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), 0);

    static LoraClient Client()
    {
        var client = new LoraClient("127.0.0.1:" + server.Port);
        Assert.True(client.CreateSession("admin", "admin"));
        return client;
    }

    [Fact]
    public void LoginAndApplicationSearch()
    {
        var stranger = new LoraClient("127.0.0.1:" + server.Port);
        Assert.False(stranger.CreateSession("admin", "wrong"));
        Assert.Equal(HttpStatusCode.Unauthorized, stranger.Status);
        Assert.Equal(-1, stranger.GetApplicationID("pulsar"));     // no token

        var client = Client();
        Assert.Equal(3, client.GetApplicationID("pulsar"));         // "pulsar-test" matches the search too
        Assert.Equal(-1, client.GetApplicationID("unknown"));
    }

    [Fact]
    public void DevicesArePagedAndFoundByMeterNumber()
    {
        var client = Client();
        var devices = client.Get_devEUIs(3);
        Assert.Equal(11, devices.Count);                            // two pages of 10
        Assert.Equal("70b3d5002d000033", client.SearchPulsarEUI(devices, "0043443"));
        Assert.Equal("", client.SearchPulsarEUI(devices, "77777"));
    }

    [Fact]
    public void QueuedDownlinksGetGrowingFrameCounters()
    {
        var client = Client();
        const string eui = "70b3d5002d000044";
        int first = client.SetQueue(eui, new byte[] { 1, 2, 3 });
        Assert.Equal(first + 1, client.SetQueue(eui, new byte[] { 4 }));

        var queue = client.GetQueue(eui).Where(q => q.fCnt >= first).ToArray();
        Assert.Equal(new[] { "AQID", "BA==" }, queue.Select(q => q.data));
        Assert.All(queue, q => Assert.Equal(22, q.fPort));
        Assert.Equal(first + 2, client.DeviceActivation(eui).aFCntDown);
        Assert.Equal(-1, client.SetQueue("0000000000000000", new byte[] { 1 }));
    }

    [Fact]
    public void FramesComeOverTheWebSocket()
    {
        var frame = Client().Getframes("70b3d5002d000000");
        Assert.Equal(-87, frame.result.uplinkFrame.rxInfo[0].rssi);
        Assert.Contains("\"fCnt\":100", frame.result.uplinkFrame.phyPayloadJSON);

        var heard = Client().Getframes("70b3d5002d000011").result.uplinkFrame.rxInfo;   // four gateways: over 1 KB
        Assert.Equal(new[] { -91, -104, -112, -118 }, heard.Select(r => r.rssi));
        Assert.Equal(53.9006, heard[0].location.latitude);
        Assert.Equal(27.559, heard[0].location.longitude);
    }

    [Fact]
    public void PayloadCryptoIsTheLoRaWanKeyStream()
    {
        var data = Enumerable.Range(0, 20).Select(i => (byte)i).ToArray();
        var client = new LoraClient("");
        client.sx_slave_lora_send_crypto("2b7e151628aed2a6abf7158809cf4f3c", LoraClient.proto_lwan_dir_t.PROTO_LWAN_DIR_UP, 0x01002000, 0x1234, data);
        Assert.Equal("f25c147effcb9ce1b96c2d9a5451864dc9fe423c", string.Concat(data.Select(b => b.ToString("x2"))));

        client.sx_slave_lora_send_crypto("2b7e151628aed2a6abf7158809cf4f3c", LoraClient.proto_lwan_dir_t.PROTO_LWAN_DIR_UP, 0x01002000, 0x1234, data);
        Assert.Equal(Enumerable.Range(0, 20).Select(i => (byte)i), data);
    }

    [Fact]
    public void DeviceListEndsWhenAPageComesBackEmpty()
    {
        // a server that counts more devices than it lists
        var listener = new HttpListener();
        int port = MainWindow.FreePort();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        new Thread(() =>
        {
            try
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes("{\"totalCount\":25,\"result\":[]}");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
            catch (HttpListenerException)
            {
                // Stop at the end of the test ends the waiting GetContext
            }
        }) { IsBackground = true }.Start();

        var list = System.Threading.Tasks.Task.Run(() => new LoraClient("127.0.0.1:" + port).Get_devEUIs(3));
        Assert.True(list.Wait(20000), "the device list keeps asking for the same page");
        Assert.Empty(list.Result);
        listener.Stop();
    }
}
