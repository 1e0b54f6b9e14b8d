/*
 * Relays byte packets to a single TCP client through a listening socket. Start opens the listener
 * and runs an accept loop on the thread pool, and that loop accepts a new client only once the
 * current one is no longer connected. A background read on each accepted stream detects when the
 * client hangs up. Write forwards data to the connected client and logs each step through the
 * optional logger, and Stop cancels the loop and closes the listener.
 */
using Pulsar.LORA.Utils.Interfaces;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Pulsar.LORA.Utils
{
    public class TcpRepeater
    {
        private static TcpRepeater instance;
        private TcpListener tcpListener;
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// The only client served; the accept loop sets it and Write closes it when sending fails.
        /// </summary>
        private TcpClient tcpClient;
        private readonly ILogger logger;
        /// <summary>
        /// конструктор
        /// </summary>
        public TcpRepeater(ILogger logger)
        {
            this.logger = logger;
        }
        /// <summary>
        /// получить экземпляр синглтона
        /// </summary>
        /// <returns></returns>
        public static TcpRepeater GetInstance(ILogger logger = null)
        {
            // The instance is created on the first call only, so the logger passed then is kept
            // and loggers passed later are ignored.
            if (instance == null)
            {
                instance = new TcpRepeater(logger);
            }
            return instance;
        }
        /// <summary>
        /// протоколирование
        /// </summary>
        /// <param name="message"></param>
        private void CommitEvent(string message)
        {
            if (logger == null)
                return;
            logger.Commit(message);
        }
        /// <summary>
        /// Обработка отключения TCP-клиента
        /// </summary>
        /// <param name="result"></param>
        private void TestConnect(IAsyncResult result)
        {
            NetworkStream stream = result.AsyncState as NetworkStream;
            if (stream == null)
                return;
            Int32 bytes = 0;
            try
            {
                // EndRead returning 0 means the client closed its side; any bytes it did send are
                // discarded.
                bytes = stream.EndRead(result);
            }
            catch
            {
                return;
            }
            finally
            {
                // This block also runs after the catch returns, with bytes still 0, so a failed
                // read is handled as a disconnect as well; otherwise another 10-byte read is
                // queued to keep watching.
                if (bytes == 0)
                {
                    stream.Close();
                    CommitEvent("Клиент RadioLink отключился.");
                }
                else
                    stream.BeginRead(new Byte[10], 0, 10, new AsyncCallback(TestConnect), stream);
            }
        }
        /// <summary>
        /// прослушивание входящих соединений
        /// </summary>
        private async void ListeningTcp()
        {
            CancellationToken cancellationToken = cancellationTokenSource.Token;

            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    if (tcpClient != null && tcpClient.Connected)
                    {
                        try
                        {
                            // A zero-length write touches the socket so that Connected reflects a
                            // dropped connection before the check below; any failure here is
                            // ignored.
                            tcpClient.GetStream().Write(new byte[0], 0, 0);
                        }
                        catch { }
                    }
                    if (tcpClient == null || !tcpClient.Connected)
                    {
                        CommitEvent("Ожидание подключения клиента RadioLink...");
                        // The loop waits here until a client arrives; while a client stays
                        // connected, no other is accepted.
                        tcpClient = await this.tcpListener.AcceptTcpClientAsync();
                        CommitEvent("Подключен клиент RadioLink.");
                        var stream = tcpClient.GetStream();
                        // Starts the disconnect watch in TestConnect; continue skips the sleep so
                        // the new client is checked at once.
                        stream.BeginRead(new Byte[10], 0, 10, new AsyncCallback(TestConnect), stream);
                        continue;
                    }
                    // Polls the connection every 100 ms while a client is connected.
                    Thread.Sleep(100);
                }
                catch (Exception ex) when (ex is OperationCanceledException || cancellationToken.IsCancellationRequested)
                {
                    // Stop also stops the listener, which ends a pending accept with an exception
                    // of its own.
                    CommitEvent("Операция прослушивания TCP отменена.");
                    break;
                }
            }
        }
        /// <summary>
        /// прослушивание входящих соединений
        /// </summary>
        /// <returns></returns>
        private Task ListeningTcpAsync()
        {
            // Runs the loop on a thread-pool thread; because ListeningTcp is async void, the
            // returned task finishes once the loop reaches its first await, not when the loop
            // ends.
            return Task.Run(
                () =>
                {
                    ListeningTcp();
                });
        }
        /// <summary>
        /// Запустить сервер
        /// </summary>
        /// <param name="ipAddress">ip-адрес</param>
        /// <param name="port">порт</param>
        public async void Start(IPAddress ipAddress, UInt16 port)
        {
            CommitEvent($"start TCP server:  port = {port}");

            this.cancellationTokenSource = new CancellationTokenSource();

            // запуск TCP-прослушивателя
            tcpListener = new TcpListener(ipAddress, port);
            tcpListener.Start();
            // прослушивание входящих TCP-подключений
            await ListeningTcpAsync();
        }
        /// <summary>
        /// остановка сервера
        /// </summary>
        public void Stop()
        {
            if (cancellationTokenSource != null)
            {
                this.cancellationTokenSource.Cancel(true);
            }
            // Start must have run first, since the listener is created there.
            this.tcpListener.Stop();
        }
        /// <summary>
        /// отправка данных клиенту
        /// </summary>
        /// <param name="data"></param>
        public void Write(byte[] data)
        {
            StringBuilder builder = new StringBuilder();
            foreach (byte b in data)
            {
                // Hex dump for the log, e.g. bytes 1 and 171 give "0x01 0xAB ".
                builder.Append(string.Format("0x{0:X2} ", b));
            }

            CommitEvent($"{DateTime.Now.ToString()}. Принято {data.Length} байт.");
            CommitEvent(builder.ToString());

            // With no connected client the packet is only logged and then dropped, not queued.
            if (tcpClient == null || !tcpClient.Connected)
            {
                CommitEvent("Пересылать некуда");
                return;
            }
            var stream = this.tcpClient.GetStream();
            try
            {
                stream.Write(data, 0, data.Length);
                CommitEvent("Переслано.");
            }
            catch (Exception ex)
            {
                // On a failed send the stream and the client are both closed and the packet is
                // lost.
                stream.Close();
                this.tcpClient.Close();
                CommitEvent($"Связь с клиентом RadioLink оборвалась. Ошибка: {ex.Message}");
            }
        }
    }
}
