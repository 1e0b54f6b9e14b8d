// Stand-in: the licence server. It answers every request of the program's licence client with a
// refusal, so no product is ever licensed by it.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace LicenseServer
{
    public static class Program
    {
        /// <summary>
        /// LicenseServer.exe [port]: listens on this machine (127.0.0.1, port 10001 by default)
        /// until killed.
        /// </summary>
        public static void Main(string[] args)
        {
            var listener = Start(args.Length > 0 ? int.Parse(args[0]) : 10001);
            Console.WriteLine("licence server stand-in on {0}, refusing every request", listener.LocalEndpoint);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Starts answering on 127.0.0.1:port (0 picks a free port) and returns the listener.
        /// </summary>
        public static TcpListener Start(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Answer(client));
                }
            });
            return listener;
        }

        private static void Answer(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                string request = new StreamReader(stream).ReadLine();
                Console.WriteLine("{0:u} {1}: {2} -> refused", DateTime.Now, client.Client.RemoteEndPoint, request);
                var writer = new StreamWriter(stream) { AutoFlush = true };
                writer.WriteLine("REFUSED no licence on this server");
            }
        }
    }
}
