using Pulsar.LORA.Console;
using Pulsar.LORA.Utils;
using Pulsar.LORA.Utils.Handlers;
using Pulsar.LORA.Utils.Interfaces;

using SerialTepl.Http;
using System;
using System.Net;
using System.Security.Principal;
using System.Threading;

namespace Pulsar.LORA.Console
{
    public sealed class ConsoleChirpHandler : ChirpHandler
    {
        public ConsoleChirpHandler(System.Net.HttpListenerContext context) : base(context)
        {
        }

        protected override void ProcessLoraData(byte[] data)
        {
            TcpRepeater tcpRepeater = TcpRepeater.GetInstance(null);
            tcpRepeater.Write(data);
        }
    }

    internal class Program
    {
        private static void Main(string[] args)
        {
            ILogger logger = new Logger();
            bool isAdministratorMode;
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                var principal = new WindowsPrincipal(identity);
                isAdministratorMode = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            if (!isAdministratorMode)
            {
                logger.Commit(@"Для работы приложения требуется запуск от имени администратора.");
                System.Console.ReadKey();
                return;
            }

            IPAddress tcpAddr = IPAddress.Any;

            ushort tcpPort = 2000;
            ushort httpPort;
            string hostName;
            if (args.Length==3)
            {
                try
                {
                    hostName = args[0];
                    httpPort = ushort.Parse(args[1]);
                    tcpPort = ushort.Parse(args[2]);
                }
                catch (Exception e)
                {
                    logger.Commit($"Ошибка: {e.Message}");
                    System.Console.ReadLine();
                    return;
                }
            }
            else
            {
                httpPort = 5000;
                hostName = "test";
            }

            try
            {
                Server serverHttp = new Server();

                serverHttp.RegisterHandler(hostName, typeof(ConsoleChirpHandler));
                serverHttp.Start(httpPort, -1);

                logger.Commit($"start HTTP server: URL = {hostName}; Port = {httpPort}");

                TcpRepeater tcpRepeater = TcpRepeater.GetInstance(logger);
                tcpRepeater.Start(tcpAddr, tcpPort);

                do
                {
                    Thread.Sleep(3);
                }
                while (System.Console.ReadLine() != "exit");

                tcpRepeater.Stop();
            }
            catch (Exception e)
            {
                logger.Commit(e.Message);
            }
        }
    }
}
