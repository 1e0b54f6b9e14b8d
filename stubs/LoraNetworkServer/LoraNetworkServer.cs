// Stand-in: a LoRa network server. It serves the REST calls and the frames websocket that the
// program's LoraClient uses, over plain HTTP/1.1 on 127.0.0.1, keeping the users, applications,
// devices, activations and device queues of a data file in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace LoraNetworkServer
{
    public static class Program
    {
        /// <summary>
        /// LoraNetworkServer.exe [data.json] [port]: serves until killed (port 8080 by default).
        /// </summary>
        public static void Main(string[] args)
        {
            var server = new Server(args.Length > 0 ? args[0] : "data.json", args.Length > 1 ? int.Parse(args[1]) : 8080);
            Console.WriteLine("LoRa network server stand-in on 127.0.0.1:{0}", server.Port);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }

    public class Server
    {
        private readonly TcpListener listener;
        private readonly JObject data;
        private readonly HashSet<string> tokens = new HashSet<string>();
        private readonly Dictionary<string, JArray> queues = new Dictionary<string, JArray>();

        /// <param name="port">0 picks a free port.</param>
        public Server(string dataFile, int port)
        {
            data = JObject.Parse(File.ReadAllText(dataFile));
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                string[] request = ReadLine(stream).Split(' ');
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (string line = ReadLine(stream); line.Length > 0; line = ReadLine(stream))
                    headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
                var uri = new Uri("http://localhost" + request[1]);
                string[] path = uri.AbsolutePath.Trim('/').Split('/');
                var query = uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => p.Split('=')).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p.Length > 1 ? p[1] : ""));

                if (headers.TryGetValue("Upgrade", out string upgrade) && upgrade.Equals("websocket", StringComparison.OrdinalIgnoreCase))
                {
                    SendFrames(stream, path, headers);
                    return;
                }
                if (headers.TryGetValue("Expect", out string expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                    Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                var body = new byte[headers.TryGetValue("Content-Length", out string length) ? int.Parse(length) : 0];
                for (int read = 0; read < body.Length;)
                    read += stream.Read(body, read, body.Length - read);

                int status;
                JObject reply;
                lock (data)
                    reply = Handle(request[0], path, query, headers, Encoding.UTF8.GetString(body), out status);
                byte[] json = Encoding.UTF8.GetBytes(reply.ToString(Newtonsoft.Json.Formatting.None));
                Write(stream, $"HTTP/1.1 {status} {(HttpStatusCode)status}\r\nContent-Type: application/json\r\nContent-Length: {json.Length}\r\nConnection: close\r\n\r\n");
                stream.Write(json, 0, json.Length);
            }
        }

        private JObject Handle(string method, string[] path, Dictionary<string, string> query, Dictionary<string, string> headers, string body, out int status)
        {
            status = 200;
            if (method == "POST" && string.Join("/", path) == "api/internal/login")
            {
                var login = JObject.Parse(body);
                if (!data["users"].Any(u => (string)u["username"] == (string)login["username"] && (string)u["password"] == (string)login["password"]))
                    return Error(401, "invalid username or password", out status);
                string jwt = Guid.NewGuid().ToString("N");
                tokens.Add(jwt);
                return new JObject { ["jwt"] = jwt };
            }
            if (!headers.TryGetValue("Authorization", out string authorization) || !tokens.Contains(authorization.Replace("Bearer ", "")))
                return Error(401, "authentication failed", out status);

            if (method == "GET" && path.Length == 2 && path[1] == "applications")
            {
                string search = query.TryGetValue("search", out string s) ? s : "";
                var found = data["applications"].Where(a => ((string)a["name"]).IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                return new JObject { ["totalCount"] = found.Count.ToString(), ["result"] = new JArray(found.Take(Number(query, "limit", 10))) };
            }
            if (method == "GET" && path.Length == 2 && path[1] == "devices")
            {
                var found = data["devices"].Where(d => (string)d["applicationID"] == (query.TryGetValue("applicationID", out string id) ? id : null)).ToList();
                return new JObject
                {
                    ["totalCount"] = found.Count,
                    ["result"] = new JArray(found.Skip(Number(query, "offset", 0)).Take(Number(query, "limit", 10))
                        .Select(d => new JObject(((JObject)d).Properties().Where(p => p.Name != "activation" && p.Name != "frames"))))
                };
            }
            JObject device = path.Length == 4 && path[1] == "devices" ? Device(path[2]) : null;
            if (device == null)
                return Error(404, "object does not exist", out status);
            var activation = (JObject)device["activation"];
            if (!queues.TryGetValue(path[2], out JArray queue))
                queues[path[2]] = queue = new JArray();
            switch (method + " " + path[3])
            {
                case "POST queue":
                    var item = (JObject)JObject.Parse(body)["deviceQueueItem"];
                    int fCnt = (int)activation["aFCntDown"];
                    activation["aFCntDown"] = fCnt + 1;
                    item["devEUI"] = path[2];
                    item["fCnt"] = fCnt;
                    queue.Add(item);
                    return new JObject { ["fCnt"] = fCnt };
                case "GET queue":
                    return new JObject { ["deviceQueueItems"] = queue, ["totalCount"] = queue.Count };
                case "GET activation":
                    return new JObject { ["deviceActivation"] = new JObject(activation) { ["devEUI"] = path[2] } };
            }
            return Error(404, "not found", out status);
        }

        /// <summary>
        /// The websocket of /api/devices/{devEUI}/frames: with the token given as
        /// "Sec-WebSocket-Protocol: Bearer, &lt;jwt&gt;", each frame of the device's data goes out
        /// as one text message {"result": frame}.
        /// </summary>
        private void SendFrames(NetworkStream stream, string[] path, Dictionary<string, string> headers)
        {
            string token = headers.TryGetValue("Sec-WebSocket-Protocol", out string protocol) ? protocol.Split(',').Last().Trim() : null;
            JObject device;
            lock (data)
                device = path.Length == 4 && path[3] == "frames" && tokens.Contains(token) ? Device(path[2]) : null;
            if (device == null)
            {
                Write(stream, "HTTP/1.1 401 Unauthorized\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                return;
            }
            string accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(headers["Sec-WebSocket-Key"] + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            Write(stream, $"HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: {accept}\r\n\r\n");
            foreach (JToken frame in device["frames"])
            {
                byte[] message = Encoding.UTF8.GetBytes(new JObject { ["result"] = frame }.ToString(Newtonsoft.Json.Formatting.None));
                var header = new List<byte> { 0x81 };
                if (message.Length < 126)
                    header.Add((byte)message.Length);
                else
                    header.AddRange(new byte[] { 126, (byte)(message.Length >> 8), (byte)message.Length });
                stream.Write(header.ToArray(), 0, header.Count);
                stream.Write(message, 0, message.Length);
            }
            stream.ReadTimeout = 30000;
            try
            {
                while (stream.Read(new byte[256], 0, 256) > 0) { }
            }
            catch (IOException)
            {
            }
        }

        private JObject Device(string devEUI) =>
            (JObject)data["devices"].FirstOrDefault(d => (string)d["devEUI"] == devEUI);

        private static int Number(Dictionary<string, string> query, string name, int value) =>
            query.TryGetValue(name, out string text) ? int.Parse(text) : value;

        private static JObject Error(int code, string message, out int status)
        {
            status = code;
            return new JObject { ["error"] = message, ["code"] = code };
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            for (int c = stream.ReadByte(); c >= 0 && c != '\n'; c = stream.ReadByte())
                if (c != '\r')
                    line.Append((char)c);
            return line.ToString();
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
