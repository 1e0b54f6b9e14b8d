using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Pulsar.LORA.Console;
using Pulsar.LORA.Utils;
using Xunit;

public class LoraRelayTests
{
    /// <summary>
    /// Console input whose lines the test hands in one at a time.
    /// </summary>
    class QueueReader : TextReader
    {
        public readonly BlockingCollection<string> Lines = new BlockingCollection<string>();
        public override string ReadLine() => Lines.Take();
    }

    class Log : Pulsar.LORA.Utils.Interfaces.ILogger
    {
        public readonly BlockingCollection<string> Lines = new BlockingCollection<string>();
        public void Commit(string message) => Lines.Add(message);
    }

    static int Post(int port, string body)
    {
        var request = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{port}/relay");
        request.Method = "POST";
        request.ContentType = "application/json";
        byte[] bytes = Encoding.UTF8.GetBytes(body);
        using (var stream = request.GetRequestStream())
            stream.Write(bytes, 0, bytes.Length);
        using (var response = (HttpWebResponse)request.GetResponse())
            return (int)response.StatusCode;
    }

    [Fact]
    public void RelaysUplinksToTcpClient()
    {
        int httpPort = MainWindow.FreePort(), tcpPort = MainWindow.FreePort();
        var input = new QueueReader();
        Console.SetIn(input);
        var main = typeof(ConsoleChirpHandler).Assembly.GetType("Pulsar.LORA.Console.Program")
            .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
        var program = new Thread(() => main.Invoke(null, new object[] { new[] { "relay", httpPort.ToString(), tcpPort.ToString() } }));
        program.Start();

        using (var client = new TcpClient())
        {
            for (int i = 0; !client.Connected; i++)
                try { client.Connect(IPAddress.Loopback, tcpPort); }
                catch (SocketException) when (i < 50) { Thread.Sleep(100); }
            Thread.Sleep(500);   // the repeater takes the client

            Assert.Equal(200, Post(httpPort, "{\"fPort\":11,\"data\":\"AQIDBA==\",\"rxInfo\":[{\"rssi\":-87},{\"rssi\":-95}]}"));
            Assert.Equal(200, Post(httpPort, "{\"fPort\":33,\"data\":\"AQIDBA==\"}"));      // other ports are dropped
            Assert.Equal(200, Post(httpPort, "{\"fPort\":22,\"rxInfo\":[{\"rssi\":-60}]}")); // no data: nothing sent
            Assert.Equal(200, Post(httpPort, "{\"fPort\":\"22\",\"data\":\"BQY=\",\"rxInfo\":[{\"rssi\":-60}]}"));

            var expected = new byte[] { 0xAA, 0xBB, 1, 2, 3, 4, 0xA1, 0x2B, 0xA9, 0, 0xCC, 0xDD }
                .Concat(new byte[] { 0xAA, 0xEE, 5, 6 }).Concat(PulsarWork.PulsarM2.Checksum(new byte[] { 5, 6 }, 2, 0))
                .Concat(new byte[] { 0xC4, 0, 0xCC, 0xDD }).ToArray();
            var received = new byte[expected.Length];
            client.ReceiveTimeout = 5000;
            for (int read = 0; read < received.Length;)
                read += client.GetStream().Read(received, read, received.Length - read);
            Assert.Equal(expected, received);
        }

        input.Lines.Add("exit");
        Assert.True(program.Join(5000));
    }

    [Fact]
    public void StopEndsWaitingForClient()
    {
        var log = new Log();
        var repeater = new TcpRepeater(log);
        repeater.Start(IPAddress.Loopback, (ushort)MainWindow.FreePort());
        while (log.Lines.Take() != "Ожидание подключения клиента RadioLink...") { }
        Thread.Sleep(200);   // the loop waits in the accept

        repeater.Stop();
        Assert.True(log.Lines.TryTake(out var line, 5000));
        Assert.Equal("Операция прослушивания TCP отменена.", line);
    }

    [Fact]
    public void RssiByteIsTheStrongestOrZero()
    {
        byte Rssi(string rxInfo)
        {
            var frame = Converter.FromJsonObject(JObject.Parse("{\"data\":\"AQ==\"" + rxInfo + "}"));
            return frame[frame.Length - 4];
        }
        Assert.Equal(0xA9, Rssi(",\"rxInfo\":[{\"rssi\":-95},{\"rssi\":-87}]"));
        Assert.Equal(0, Rssi(",\"rxInfo\":[{\"rssi\":-130}]"));

        Assert.Null(Converter.FromJsonObject22(JObject.Parse("{\"data\":\"not base64\"}")));
    }
}
