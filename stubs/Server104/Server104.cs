// Stand-in: the outside IEC 60870-5-104 program (Server104.exe) that the main program starts for a
// concentrator. It speaks no 104 protocol: it prints what it was started with, then as slave
// listens on the TCP port on 127.0.0.1 and reports each connection, or as master tries to
// connect to the address and port and reports the result; it runs until it is stopped.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Server104
{
    public static class Program
    {
        /// <summary>
        /// Server104.exe /Slave|/Master port address maxRepeat timeout (milliseconds).
        /// </summary>
        public static int Main(string[] args)
        {
            Console.WriteLine("Server104 stand-in started with: {0}", string.Join(" ", args));
            if (args.Length != 5 || (args[0] != "/Slave" && args[0] != "/Master"))
            {
                Console.WriteLine("usage: Server104.exe /Slave|/Master port address maxRepeat timeout");
                return 1;
            }
            int port = int.Parse(args[1]);
            string address = args[2];
            int maxRepeat = int.Parse(args[3]);
            int timeout = int.Parse(args[4]);
            if (args[0] == "/Slave")
                Listen(port);
            else
                Connect(address, port, maxRepeat, timeout);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// Accepts connections on 127.0.0.1:port, reporting and closing each one.
        /// </summary>
        private static void Listen(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("slave: listening on {0}", listener.LocalEndpoint);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                    Console.WriteLine("slave: connection from {0}", client.Client.RemoteEndPoint);
            }
        }

        /// <summary>
        /// Tries to connect up to maxRepeat times, waiting timeout milliseconds each time.
        /// </summary>
        private static void Connect(string address, int port, int maxRepeat, int timeout)
        {
            for (int attempt = 1; attempt <= maxRepeat; attempt++)
            {
                using (var client = new TcpClient())
                {
                    try
                    {
                        if (client.ConnectAsync(address, port).Wait(timeout))
                        {
                            Console.WriteLine("master: connected to {0}:{1} (attempt {2} of {3})", address, port, attempt, maxRepeat);
                            return;
                        }
                        Console.WriteLine("master: attempt {0} of {1}: no answer from {2}:{3} in {4} ms", attempt, maxRepeat, address, port, timeout);
                    }
                    catch (AggregateException ex)
                    {
                        Console.WriteLine("master: attempt {0} of {1}: {2}", attempt, maxRepeat, ex.InnerException.Message);
                        Thread.Sleep(timeout);
                    }
                }
            }
            Console.WriteLine("master: no connection to {0}:{1} after {2} attempts", address, port, maxRepeat);
        }
    }
}
