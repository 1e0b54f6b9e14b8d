// Stand-in: an OPC UA server with historized variables, for the OPC UA SDK stand-in
// (stubs/Opc.Ua), on 127.0.0.1. It speaks that stand-in's line protocol over TCP; its address
// space is filled by the program that starts it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace OpcUaServer
{
    public class HistoryServer : IDisposable
    {
        private const string Path = "/history";
        private const int MaxValuesPerReply = 100;
        private const string BadUserAccessDenied = "801F0000", BadNodeIdUnknown = "80340000", BadTcpEndpointUrlInvalid = "80830000", BadSessionNotActivated = "80270000";
        private readonly TcpListener listener;
        private readonly string user, password;
        private readonly Dictionary<string, SortedList<DateTime, double>> variables = new Dictionary<string, SortedList<DateTime, double>>();

        /// <param name="port">0 picks a free port.</param>
        /// <param name="user">When given, sessions must log in with this user and password.</param>
        public HistoryServer(int port, string user = null, string password = null)
        {
            this.user = user;
            this.password = password;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = await listener.AcceptTcpClientAsync();
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        public string Url => "opc.tcp://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + Path;

        /// <summary>Keeps a value of a variable (created on first use) at a time.</summary>
        public void AddValue(string nodeId, DateTime time, double value)
        {
            lock (variables)
            {
                if (!variables.TryGetValue(nodeId, out var history)) variables[nodeId] = history = new SortedList<DateTime, double>();
                history[time] = value;
            }
        }

        public void Dispose() => listener.Stop();

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var reader = new StreamReader(client.GetStream());
                var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                bool open = false;
                for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    string[] request = line.Split(new[] { ' ' }, 2);
                    string[] fields = request.Length > 1 ? request[1].Split('\t') : new string[0];
                    switch (request[0])
                    {
                        case "HELLO":
                            writer.WriteLine(fields[0] == Path ? "OK" : "ERR " + BadTcpEndpointUrlInvalid);
                            break;
                        case "OPEN":
                            open = user == null || (fields[1] == user && fields[2] == password);
                            writer.WriteLine(open ? "OK" : "ERR " + BadUserAccessDenied);
                            break;
                        case "HISTORY":
                            writer.Write(open ? History(fields[0], new DateTime(long.Parse(fields[1])), new DateTime(long.Parse(fields[2]))) : "ERR " + BadSessionNotActivated + "\n");
                            break;
                        case "CLOSE":
                            writer.WriteLine("OK");
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// The raw values from start to end, at most MaxValuesPerReply of them: "OK n", then "ticks value status"
        /// lines; when values are left, "OK n next" with the ticks of the next one, to ask again from.
        /// </summary>
        private string History(string nodeId, DateTime start, DateTime end)
        {
            lock (variables)
            {
                if (!variables.TryGetValue(nodeId, out var history))
                    return "ERR " + BadNodeIdUnknown + "\n";
                var values = history.Where(v => v.Key >= start && v.Key <= end).Take(MaxValuesPerReply + 1).ToList();
                string next = values.Count > MaxValuesPerReply ? " " + values[MaxValuesPerReply].Key.Ticks : "";
                values = values.Take(MaxValuesPerReply).ToList();
                return string.Concat(new[] { "OK " + values.Count + next + "\n" }.Concat(values.Select(v =>
                    string.Format(CultureInfo.InvariantCulture, "{0}\t{1:R}\t00000000\n", v.Key.Ticks, v.Value))));
            }
        }
    }
}
