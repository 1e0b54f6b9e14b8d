/*
 * Runs one UDP link to the device, in client mode (a fixed remote end point) or server mode (a
 * local port, with the peer learned from the first packet). Outgoing requests get a unique packet
 * ID, are kept in requestMessages until a matching acknowledgement arrives, and are resent on
 * timeout. A background receive callback only queues raw datagrams under a lock and signals an
 * event. Parsing, acknowledging, duplicate filtering, timeouts and teardown all happen in DoEvents
 * on the caller's thread, so blocking calls such as WaitCondition, Connect, RequestFile and
 * SendFile make progress only by calling DoEvents repeatedly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Net;

namespace UspdController
{
    public partial class USPD
    {
        /// <summary>
        /// Канал связи с УСПД
        /// </summary>
        public class Connection
        {
            /// <summary>
            /// Address the socket binds to: any interface with port 0 in client mode, or the given
            /// port in server mode.
            /// </summary>
            private IPEndPoint localAddressPoint;
            
            /// <summary>
            /// Peer address; in server mode it stays null until DoEvents takes it from the first
            /// queued datagram, and FinalizeConnection clears it again.
            /// </summary>
            private IPEndPoint remoteAddressPoint;
            
            /// <summary>
            /// Chooses the connection-ID policy in DoEvents and whether FinalizeConnection forgets
            /// the peer.
            /// </summary>
            private bool clientMode;
            
            /// <summary>
            /// UDP socket; null means no connection, and FinalizeConnection sets it back to null.
            /// </summary>
            private UdpClient client = null;
            
            /// <summary>
            /// Milliseconds to wait for an acknowledgement before a resend; also scales the
            /// WaitCondition and RemoveOldMessages time windows.
            /// </summary>
            private int ackTimeout = 3000;
            
            /// <summary>
            /// Total number of sends allowed per request, the first one included: DoEvents gives up
            /// once TryCount reaches this value after a timeout.
            /// </summary>
            private int maxTrySend = 3;
            
            /// <summary>
            /// Shared source for both connection IDs and packet IDs.
            /// </summary>
            private Random randId = new Random();
            
            /// <summary>
            /// Created signaled, so the first wait in DoEvents returns at once; every
            /// WakeUpEventLoop call lets a waiting DoEvents return before its interval ends.
            /// </summary>
            private AutoResetEvent primaryEvent = new AutoResetEvent(true);
            
            /// <summary>
            /// Datagrams handed from AsyncRead to DoEvents, with a null entry marking a closed
            /// socket; the list is also the lock object shared by AsyncRead, DoEvents and
            /// ExternalDisconnect.
            /// </summary>
            private List<ResponseAsyncData> asyncQueue = new List<ResponseAsyncData>();
            
            /// <summary>
            /// Requests still waiting for an acknowledgement; acknowledgements themselves are never
            /// added, and an entry is removed when its acknowledgement arrives.
            /// </summary>
            protected List<RequestMessageData> requestMessages = new List<RequestMessageData>();
            
            /// <summary>
            /// Received non-ack messages; an entry stays after it is read (CanDelete) so that
            /// repeated packet IDs can still be caught as duplicates until RemoveOldMessages drops
            /// it.
            /// </summary>
            protected List<ResponseMessageData> responseMessages = new List<ResponseMessageData>();

            /// <summary>
            /// Создает объект нового подключения
            /// </summary>
            /// <param name="remoteEndPoint">Удаленная конечная точка для подключения</param>
            public Connection(IPEndPoint remoteEndPoint)
            {
                // Client mode: the remote end point is known up front and the device must answer
                // with the connection ID chosen here.
                clientMode = true;
                remoteAddressPoint = remoteEndPoint;
                // Использовать первый доступный интерфейс
                localAddressPoint = new IPEndPoint(IPAddress.Any, 0);
                // Picks a non-zero ID, because the previous value is 0 at this point and
                // NextConnectionID never returns its previous value.
                NextConnectionID();
            }

            /// <summary>
            /// Создает объект нового подключения
            /// </summary>
            /// <param name="remoteAddress">Удаленный IP адрес</param>
            /// <param name="remotePort">Удаленный порт</param>
            public Connection(IPAddress remoteAddress, int remotePort) : this(new IPEndPoint(remoteAddress, remotePort))
            {
            }

            /// <summary>
            /// Создает объект нового подключения
            /// </summary>
            /// <param name="localPort">Локальный адрес</param>
            public Connection(int localPort)
            {
                // Server mode: the peer is unknown until a packet arrives.
                clientMode = false;
                remoteAddressPoint = null;
                localAddressPoint = new IPEndPoint(IPAddress.Any, localPort);
                // ID 0 tells DoEvents to adopt the connection ID carried by the first incoming
                // non-ack message.
                ConnectionID = 0;
            }

            #region Состояния

            /// <summary>
            /// Проверяет был ли создан сокет
            /// </summary>
            protected bool SocketOpened { get => client != null && client.Client != null; }

            /// <summary>
            /// Локальный порт канала связи
            /// </summary>
            public int LocalPort { get => (SocketOpened ? client.Client.LocalEndPoint as IPEndPoint : localAddressPoint).Port; }

            /// <summary>
            /// Удаленный порт канала связи
            /// </summary>
            public int RemotePort { get => remoteAddressPoint == null ? 0 : remoteAddressPoint.Port; }

            /// <summary>
            /// Локальный адрес канала связи
            /// </summary>
            public IPAddress LocalAddress { get => (SocketOpened ? client.Client.LocalEndPoint as IPEndPoint : localAddressPoint).Address; }

            /// <summary>
            /// Удаленный адрес канала связи
            /// </summary>
            public IPAddress RemoteAddress { get => remoteAddressPoint == null ? IPAddress.None : remoteAddressPoint.Address; }

            #endregion

            #region Параметры

            /// <summary>
            /// Максимальное кол-во повторных отправок
            /// </summary>
            public int ResendMaximum
            {
                // Zero is accepted; with 0 the first timeout of any sent message already counts as
                // a failure.
                get => maxTrySend;
                set
                {
                    if (value < 0) throw new ArgumentOutOfRangeException(nameof(value));
                    maxTrySend = value;
                    // Wakes a waiting DoEvents so its next pass uses the new limit.
                    WakeUpEventLoop();
                }
            }

            /// <summary>
            /// Таймаут получения подтверждения
            /// </summary>
            public int AckTimeout
            {
                // Milliseconds; zero makes every Sending request time out on the next DoEvents
                // pass.
                get => ackTimeout;
                set
                {
                    if (value < 0) throw new ArgumentOutOfRangeException(nameof(value));
                    ackTimeout = value;
                    // Wakes the loop so its sleep interval is worked out again from the new
                    // timeout.
                    WakeUpEventLoop();
                }
            }

            #endregion

            /// <summary>
            /// ID подключения
            /// </summary>
            public ushort ConnectionID { get; set; }

            /// <summary>
            /// Время получения последнего сообщения
            /// </summary>
            public DateTime? LastMessageTime { get; private set; } = null;

            /// <summary>
            /// Кол-во неподтвержденных сообщений
            /// </summary>
            public int NonAckMessageCount
            {
                // Counts only requests actually on the wire; Initial ones that are queued but not
                // yet sent are left out.
                get
                {
                    int tmp = 0;
                    foreach (var x in requestMessages)
                    {
                        if (x.Message.State == MessageState.Sending) tmp++;
                    }

                    return tmp;
                }
            }

            /// <summary>
            /// Состояние подключения
            /// </summary>
            public ConnectionState State
            {
                // Connected is reached only after DoEvents sets LastMessageTime for a packet
                // carrying this connection's ID; an open socket with no such packet yet is
                // Connecting.
                get
                {
                    if (!SocketOpened) return ConnectionState.Disconnected;
                    if (!LastMessageTime.HasValue) return ConnectionState.Connecting;
                    return ConnectionState.Connected;
                }
            }

            /// <summary>
            /// Вычисляет CRC16 участка байт
            /// </summary>
            /// <param name="buffer">Массив с данными</param>
            /// <param name="index">Смещение</param>
            /// <param name="count">Длинна</param>
            /// <returns></returns>
            protected ushort crc16(byte[] buffer, int index, int count)
            {
                // Bit-by-bit CRC: start at 0xFFFF, XOR each byte into the low half, then shift
                // right eight times, XOR-ing 0xA001 whenever the bit shifted out was 1. Example
                // for byte 0x01: 0xFFFF becomes 0xFFFE; the first shift drops a 0 and gives
                // 0x7FFF; the second drops a 1 and gives 0x3FFF ^ 0xA001 = 0x9FFE.
                ushort tmp = 0xFFFF;
                for (int i = index; i < index + count; i++)
                {
                    tmp ^= buffer[i];
                    for (int j = 0; j < 8; j++)
                    {
                        var carry = (tmp & 1) == 1;
                        // Integer division by 2 on the ushort, i.e. a logical right shift by one
                        // bit.
                        tmp /= 2;
                        if (carry) tmp ^= 0xA001;
                    }
                }

                return tmp;
            }

            /// <summary>
            /// Вычисляет CRC16 всего массива байт
            /// </summary>
            /// <param name="buffer">Массив данных</param>
            /// <returns>Контрольная сумма</returns>
            protected ushort crc16(byte[] buffer)
            {
                // Whole-array form, used by SendFile when the caller passes a negative CRC.
                return crc16(buffer, 0, buffer.Length);
            }

            /// <summary>
            /// Удаление устаревших входящих сообщений
            /// </summary>
            /// <param name="ignoreTime">Удалять без учета таймаута</param>
            private void RemoveOldMessages(bool ignoreTime = false)
            {
                // Walks backwards so RemoveAt does not shift the entries still to be checked.
                for (int i = responseMessages.Count - 1; i >= 0; i--)
                {
                    // Only messages already read are dropped; unread ones stay however old they
                    // are.
                    if (responseMessages[i].CanDelete)
                    {
                        // With the defaults (3000 ms, 3 sends) a read message is kept 9000 ms
                        // after receipt, long enough to catch a peer's resends of that packet as
                        // duplicates.
                        if (!ignoreTime && DateTime.Now.Subtract(responseMessages[i].ReceiveTime).TotalMilliseconds <=
                            AckTimeout * ResendMaximum)
                            continue;
                        responseMessages.RemoveAt(i);
                    }
                }
            }

            /// <summary>
            /// Завершить подключение в однопоточном режиме
            /// </summary>
            private void FinalizeConnection()
            {
                // Only logs when the link had actually been established.
                if (LastMessageTime.HasValue) Log("Соединение закрыто!");
                // Drops the socket reference, so State becomes Disconnected.
                client = null;
                LastMessageTime = null;
                // In server mode the next session may come from any address, so the learned peer
                // is forgotten.
                if (!clientMode) remoteAddressPoint = null;
                foreach (var x in requestMessages)
                {
                    // Requests caught mid-flight go back to Initial, so SendCommand treats them as
                    // new and gives them new IDs if they are sent again later.
                    if (x.Message.State == MessageState.Sending) x.Message.State = MessageState.Initial;
                }

                requestMessages.Clear();
                // ignoreTime drops every read message now, not only the expired ones.
                RemoveOldMessages(true);
                asyncQueue.Clear();

                // Lets any DoEvents or WaitCondition loop notice the closed state and return.
                WakeUpEventLoop();
            }

            /// <summary>
            /// Отправка элемента запросов
            /// </summary>
            /// <param name="request">элемент запросов</param>
            /// <param name="blocking">Блокировать вызывающий поток до получения ответа</param>
            /// <returns></returns>
            protected bool SendCommand(RequestMessageData request, bool blocking = false)
            {
                if (request == null) throw new ArgumentNullException(nameof(request));
                // Returns false without touching the request when there is no socket, or in server
                // mode before any peer has been heard.
                if (!SocketOpened || remoteAddressPoint == null) return false;
                // Sending a confirmed message again counts as a new send, so it is reset and gets
                // a new packet ID below.
                if (request.Message.State == MessageState.Confirm) request.Message.State = MessageState.Initial;
                if (request.Message.State == MessageState.Initial)
                {
                    // TryCount and IDs are only reset for a fresh send; a resend from DoEvents
                    // arrives in Sending state and keeps its packet ID, so the peer can match it
                    // to the original.
                    request.TryCount = 0;
                    request.Message.ConnectionID = ConnectionID;
                    // An acknowledgement keeps the packet ID it was given, which is the ID of the
                    // message it confirms.
                    if (!request.Message.IsAck)
                    {
                        request.Message.PacketID = 0;
                        // Next(65534) yields 0..65533; 0 is treated as "unset" and redrawn, as is
                        // any ID already used by another pending request or by a kept response, so
                        // the result lies in 1..65533 and is unique within both lists.
                        while (request.Message.PacketID == 0)
                        {
                            request.Message.PacketID = (ushort) randId.Next(65534);
                            if (requestMessages.FirstOrDefault(x =>
                                    request != x && x.Message.PacketID == request.Message.PacketID) !=
                                null ||
                                responseMessages.FirstOrDefault(x => x.Message.PacketID == request.Message.PacketID) !=
                                null)
                            {
                                request.Message.PacketID = 0;
                            }
                        }
                    }
                }

                try
                {
                    var data = request.Message.RawData;
                    // A short send returns false and leaves State, SendTime and TryCount
                    // unchanged.
                    if (client.Send(data, data.Length, remoteAddressPoint) != data.Length)
                    {
                        return false;
                    }

                    // Exceptions from the send observer are swallowed so they cannot break the
                    // protocol flow.
                    if (OnSendData != null)
                        try
                        {
                            OnSendData(data);
                        }
                        catch
                        {
                        }

                    request.Message.State = MessageState.Sending;
                    request.SendTime = DateTime.Now;
                    // TryCount counts actual transmissions; DoEvents compares it with
                    // ResendMaximum.
                    request.TryCount++;
                }
                catch (SocketException ex)
                {
                    Log(string.Format("Не удалось отправить сообщение {0}. {1}", request.Message, ex.Message),
                        LogLevel.Error);
                    // A socket error tears the link down: InternalDisconnect closes the socket and
                    // runs one DoEvents pass to finalize.
                    InternalDisconnect();
                    return false;
                }

                // Wakes the loop so the new SendTime takes part in its timeout interval.
                WakeUpEventLoop();
                if (!blocking) return true;
                // Pumps DoEvents until an acknowledgement changes the state or the WaitCondition
                // window ends; a disconnect resets the state to Initial, which also ends the wait
                // and makes this return false.
                WaitCondition(() => request.Message.State == MessageState.Sending);
                return request.Message.State == MessageState.Confirm;
            }

            /// <summary>
            /// Асинхронный обработчик приема данных
            /// </summary>
            /// <param name="ar">отклик</param>
            private void AsyncRead(IAsyncResult ar)
            {
                // The socket passed to BeginReceive as its state object.
                UdpClient udp = (UdpClient) ar.AsyncState;
                try
                {
                    // Holding the queue lock keeps this callback from interleaving with DoEvents
                    // draining the queue or with ExternalDisconnect closing the socket.
                    lock (asyncQueue)
                    {
                        // The code treats a null inner socket as a closed UdpClient; the callback
                        // that completes when the socket is closed lands here.
                        if (udp.Client == null)
                        {
                            // Пометка о снятии соединения
                            asyncQueue.Add(null);
                            return;
                        }

                        IPEndPoint newRemote = null;
                        try
                        {
                            // newRemote receives the sender address, which server mode uses as its
                            // peer.
                            var data = udp.EndReceive(ar, ref newRemote);
                            if (data != null && OnReceiveData != null)
                                try
                                {
                                    OnReceiveData(data);
                                }
                                catch
                                {
                                }

                            // Only raw bytes are queued here; parsing and acknowledging are left
                            // to DoEvents.
                            asyncQueue.Add(new ResponseAsyncData() {RawData = data, RemoteAddress = newRemote});
                        }
                        catch (SocketException ex)
                        {
                            Log(
                                string.Format("Сететвая ошибка при завершении асинхронной операции. {0}",
                                    ex.Message), LogLevel.Warning);
                            // A receive error closes the socket and queues the same null marker,
                            // so DoEvents finalizes the connection.
                            udp.Close();
                            asyncQueue.Add(null);
                            return;
                        }

                        // Re-arms the receive for the next datagram only after a successful read.
                        client.BeginReceive(AsyncRead, client);
                    }
                }
                finally
                {
                    // Runs on every path, including the early returns, so a blocked DoEvents wakes
                    // up to handle the new entry or the marker.
                    WakeUpEventLoop();
                }
            }

            /// <summary>
            /// Принятые фильтрованный команды.
            /// <para>Примечание: Команды, где в пакете было больше одной, не возвращаются, что бы сохранить последовательность пакетов</para>
            /// </summary>
            /// <param name="typeFilter">тип фильтра</param>
            /// <returns></returns>
            protected BaseResponseCommand[] GetReceivedCommands(Type typeFilter)
            {
                // Private worker for the public overloads; a null filter accepts any command type.
                var tmp = new List<BaseResponseCommand>();
                foreach (var x in responseMessages)
                {
                    // Already read messages are skipped, so each command is returned at most once.
                    if (x.CanDelete) continue;
                    var r = x.Message as ResponseCommands;
                    if (r == null) continue;
                    // Packets with several commands are skipped and left unread, so
                    // GetReceivedMessages can still return them whole and in order.
                    if (r.Items.Length != 1) continue;
                    if (typeFilter != null && r.Items[0].GetType() != typeFilter) continue;
                    tmp.Add(r.Items[0]);
                    // Marks the whole message as read; it stays in the list for duplicate
                    // detection until RemoveOldMessages.
                    x.CanDelete = true;
                }

                return tmp.ToArray();
            }

            /// <summary>
            /// Подключиться
            /// </summary>
            public bool Connect(bool pending = false)
            {
                // Only an unconnected object may connect; a second call while Connecting or
                // Connected returns false.
                if (State != ConnectionState.Disconnected) return false;
                try
                {
                    client = new UdpClient(localAddressPoint);
                    // Starts the receive chain, which AsyncRead keeps re-arming.
                    client.BeginReceive(AsyncRead, client);
                }
                catch (SocketException ex)
                {
                    Log(string.Format(
                            "Не удалось связать сокет с указанным адресом и портом!\r\nАдрес: {0}\r\nПорт: {1}\r\nСообщение: {2}",
                            localAddressPoint.Address, localAddressPoint.Port, ex.Message), LogLevel.Notice);
                    // A bind failure (for example a port already in use) leaves client null, so
                    // State stays Disconnected.
                    return false;
                }

                if (clientMode)
                {
                    // В режиме клиента пытаемся соединиться с контроллером
                    var request = new RequestCommands();
                    request.Items.Add(new RequestCommandTestConnect());
                    while (State == ConnectionState.Connecting)
                    {
                        Log("Новая попытка соединения в режиме клиента...", LogLevel.Debug);
                        // The blocking send pumps DoEvents; any packet the device returns with
                        // this connection's ID sets LastMessageTime and ends the Connecting state.
                        SendCommand(request, true);
                        // Without pending only one attempt is made; with pending the loop runs
                        // until the link comes up or the socket is closed.
                        if(!pending) break;
                    }
                }
                else
                {
                    while (State == ConnectionState.Connecting)
                    {
                        // В режиме сервера ожидаем ответа от контроллера
                        Log("Новая попытка соединения в режиме сервера...", LogLevel.Debug);
                        // Server mode just pumps events; the first incoming message provides both
                        // the peer address and the connection ID, which also sets LastMessageTime.
                        WaitCondition(() => !LastMessageTime.HasValue);
                    }
                }

                if (State == ConnectionState.Connected)
                {
                    Log("Подключено!");
                    return true;
                }

                // Any outcome other than Connected closes the socket so a later Connect can start
                // clean.
                InternalDisconnect();
                return false;
            }

            /// <summary>
            /// Отключиться (с сторона библиотеки)
            /// <para>Подключение прервется в главном потоке</para>
            /// </summary>
            public bool InternalDisconnect()
            {
                // Closing the socket completes the pending receive; AsyncRead then queues the null
                // marker.
                if (ExternalDisconnect())
                {
                    // The 100 ms pause gives that callback time to queue the marker before the
                    // single DoEvents pass.
                    Thread.Sleep(100);
                    // A zero idle wait keeps this pass from blocking; processing the marker calls
                    // FinalizeConnection.
                    DoEvents(0);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Отключиться (с сторона не библиотечного кода)
            /// <para>
            /// После закрытия сокета нужно прогнать основной поток для коректного закрытия соединения
            /// для прерывания подключения в однопоточном режиме используйте InternalDisconnect
            /// </para>
            /// </summary>
            public bool ExternalDisconnect()
            {
                // False when already disconnected, so repeated calls are harmless.
                if (State == ConnectionState.Disconnected) return false;
                try
                {
                    // Taken under the queue lock so AsyncRead cannot be between its checks and its
                    // re-arm while the socket is closed.
                    lock (asyncQueue)
                        if (SocketOpened)
                        {
                            client.Close();
                            // True means only that the socket was closed; requests and state are
                            // cleaned up later when DoEvents sees the marker.
                            return true;
                        }
                }
                catch (ObjectDisposedException)
                {
                    Log("Сокет уже был закрыт.", LogLevel.Warning);
                    // If the socket is already disposed, no marker may ever arrive, so the state
                    // is cleared here directly.
                    FinalizeConnection();
                }
                catch (SocketException ex)
                {
                    FinalizeConnection();
                    Log("Исключение при закрытии сокета. " + ex.Message, LogLevel.Warning);
                }

                return false;
            }

            /// <summary>
            /// Ждет выполнение условия.
            /// <para>Таймаут вычисляется как таймаут отправки * (количество попыток отправки + 1)</para>
            /// </summary>
            /// <param name="condition">функция условия</param>
            public void WaitCondition(Func<bool> condition)
            {
                // The condition means "keep waiting": the loop ends when it returns false, when
                // the socket closes, or after AckTimeout * (ResendMaximum + 1) ms, 3000 * 4 =
                // 12000 ms with the defaults.
                var t = DateTime.Now;
                while (DateTime.Now.Subtract(t).TotalMilliseconds < AckTimeout * (ResendMaximum + 1) &&
                       condition() && SocketOpened)
                {
                    // Each pass sleeps at most AckTimeout when idle, so the time limit is checked
                    // at least once per AckTimeout.
                    DoEvents(AckTimeout);
                }
            }

            /// <summary>
            /// Ждет ответные сообщения от УСПД
            /// </summary>
            public void WaitMessage()
            {
                // Keeps waiting while every kept response has already been read, and returns once
                // an unread message exists or the wait window ends.
                WaitCondition(() =>
                {
                    foreach (var x in responseMessages)
                    {
                        if (!x.CanDelete) return false;
                    }

                    return true;
                });
            }

            /// <summary>
            /// Вывод log-сообщения
            /// </summary>
            /// <param name="message">сообщение</param>
            /// <param name="level">уровень сообщения</param>
            public void Log(string message, LogLevel level = LogLevel.Notice)
            {
                // The event is static, so one handler receives the log lines of every connection.
                if (OnLogMessage == null) return;
                try
                {
                    // The sender string combines this object's hash code and the current
                    // connection ID so lines from different connections can be told apart.
                    OnLogMessage(string.Format("{0} | {1}", GetHashCode(), ConnectionID), message, level);
                }
                catch
                {
                }
            }

            /// <summary>
            /// Отправка запроса
            /// </summary>
            /// <param name="request">Создание запроса</param>
            /// <param name="blocking">Блокировать вызывающий поток до получения ответа</param>
            /// <returns></returns>
            public bool SendCommand(BaseRequestMessage request, bool blocking = false)
            {
                // Matches by object reference, so sending the same message object again reuses its
                // bookkeeping instead of tracking it twice.
                var r = requestMessages.FirstOrDefault(x => x.Message == request);
                if (r == null)
                {
                    r = new RequestMessageData() {Message = request};
                    // Acknowledgements are fire-and-forget: they are never tracked, resent or
                    // confirmed.
                    if (!request.IsAck)
                    {
                        requestMessages.Add(r);
                    }
                }

                // Blocking is forced off for acknowledgements, because no confirmation will ever
                // arrive for them.
                return SendCommand(r, blocking && !request.IsAck);
            }

            /// <summary>
            /// Отправка сброса УСПД
            /// </summary>
            /// <param name="reason">причина сброса [0..4]</param>
            /// <param name="blocking">Блокировать вызывающий поток до получения ответа</param>
            /// <returns></returns>
            public bool SendResetCommand(int reason, bool blocking = false)
            {
                // Only reasons 0..4 are accepted, the same range that RequestCommandReset.Data
                // checks.
                if (reason < 0 || reason > 4) throw new ArgumentOutOfRangeException(nameof(reason));
                var request = new RequestCommands();
                request.Items.Add(new RequestCommandReset() {Reason = (byte) reason});
                // For a non-zero reason a second reset with reason 0 goes in the same packet, e.g.
                // reason 2 sends items [2, 0].
                if (reason != 0) request.Items.Add(new RequestCommandReset() {Reason = 0});
                return SendCommand(request, blocking);
            }

            /// <summary>
            /// Отправка запроса на проверку соединения
            /// </summary>
            /// <param name="blocking">Блокировать вызывающий поток до получения ответа</param>
            /// <returns></returns>
            public bool SendTestConnection(bool blocking = false)
            {
                // A new request object each time, so each call gets a fresh packet ID.
                var request = new RequestCommands();
                request.Items.Add(new RequestCommandTestConnect());
                return SendCommand(request, blocking);
            }

            /// <summary>
            /// Чтение полученных сообщений
            /// </summary>
            /// <param name="onlyCommands">только сообщения с командами</param>
            /// <returns></returns>
            public BaseResponseMessage[] GetReceivedMessages(bool onlyCommands = false)
            {
                var tmp = new List<BaseResponseMessage>();
                foreach (var x in responseMessages)
                {
                    if (x.CanDelete) continue;
                    // With onlyCommands, acknowledgement messages are skipped and left unread.
                    if (onlyCommands && (x.Message is ResponseCommands) == false) continue;
                    tmp.Add(x.Message);
                    // Returned messages are marked read and will not come back from any reader.
                    x.CanDelete = true;
                }

                return tmp.ToArray();
            }

            /// <summary>
            /// Чтение принятых команд.
            /// </summary>
            public BaseResponseCommand[] GetReceivedCommands()
            {
                // Returns only commands from single-command packets, of any type.
                return GetReceivedCommands(null);
            }

            /// <summary>
            /// Чтение принятых команд определенного типа.
            /// <para>Примечание: Команды, где в пакете было больше одной, не возвращаются, что бы сохранить последовательность пакетов</para>
            /// </summary>
            /// <typeparam name="T">тип команды</typeparam>
            /// <returns>Массив из команд заданного типа</returns>
            public T[] GetReceivedCommands<T>() where T : BaseResponseCommand
            {
                // Filters on the exact runtime type, so subclasses of T are not returned.
                var cmd = GetReceivedCommands(typeof(T));
                var tmp = new T[cmd.Length];
                for (int i = 0; i < cmd.Length; i++)
                {
                    // Safe cast, because the filter passed only objects whose type is exactly T.
                    tmp[i] = (T) cmd[i];
                }

                return tmp;
            }

            /// <summary>
            /// Выход из цикла ожидания
            /// </summary>
            public void WakeUpEventLoop()
            {
                // Safe to call from any thread, including the receive callback and property
                // setters.
                primaryEvent.Set();
            }

            /// <summary>
            /// Новый ID соединения
            /// </summary>
            public void NextConnectionID()
            {
                // Ensures the new ID differs from the current one; the result lies in 0..65533.
                var old = ConnectionID;
                do
                {
                    ConnectionID = (ushort) randId.Next(65534);
                } while (ConnectionID == old);
            }

            /// <summary>
            /// Считывает файл с УСПД
            /// </summary>
            /// <param name="fileType">тип файла</param>
            /// <param name="maxFileSize">ограничение на размер файла</param>
            /// <returns>Считанные данные</returns>
            public byte[] RequestFile(USPD.FileType fileType, int maxFileSize = 0)
            {
                // Firmware cannot be read back; only log and structure files are fetched here.
                if (fileType == FileType.Firmware) throw new NotSupportedException();
                if (maxFileSize < 0) throw new ArgumentOutOfRangeException(nameof(maxFileSize));
                var data = new List<byte>();
                // Byte position in the file of the next frame to request.
                int offset = 0;
                while (true)
                {
                    // Each frame is at most DEFAULT_ALIGN_SIZE bytes (4 blocks of 1000); a new
                    // buffer is used each time so nothing from the previous frame is left in it.
                    var recv_buf = new byte[RequestCommandBaseGetFile.DEFAULT_ALIGN_SIZE];
                    var request = new RequestCommands();
                    // Log files use the log request, and every other allowed type uses the
                    // structure request.
                    var cmd = fileType != FileType.Log
                        ? (RequestCommandBaseGetFile) new RequestCommandGetStruct()
                        : new RequestCommandGetLog();
                    cmd.StartAddress = offset;
                    cmd.DataLength = recv_buf.Length;
                    request.Items.Add(cmd);
                    // First waits for the transport acknowledgement of the frame request; the
                    // answer itself comes as a separate message.
                    if (!SendCommand(request, true))
                        throw new TransactException("Нет подтверждения на запрос блоков данных");
                    ResponseCommandStartLace ok_cmd = null;
                    // Keeps pumping until a start-response arrives; a failure response turns into
                    // an exception thrown from inside the condition, which ends the wait.
                    WaitCondition(() =>
                    {
                        var err_cmds = GetReceivedCommands<ResponseCommandStartLaceFail>();
                        if (err_cmds.Length > 0)
                            throw new TransactException(string.Format(
                                "Получена ошибка запроса блоков данных \"{0}\"",
                                err_cmds[0].ErrorMessage));
                        var tmp_cmds = GetReceivedCommands<ResponseCommandStartLace>();
                        if (tmp_cmds.Length > 0)
                        {
                            ok_cmd = tmp_cmds[0];
                            return false;
                        }

                        return true;
                    });
                    // ok_cmd stays null when the wait window ended without an answer.
                    if (ok_cmd == null) throw new TransactException("Нет ответной команды на запрос блоков данных");
                    if (ok_cmd.DataSize > recv_buf.Length)
                        throw new TransactException("Размер блоков данных превышает запрошенный");
                    {
                        // DataSize bytes are expected for this frame, split into blocks of
                        // BlockSize bytes.
                        int total_recv_size = ok_cmd.DataSize;
                        while (total_recv_size > 0)
                        {
                            var was_reponse = false;
                            WaitCondition(() =>
                            {
                                // Each block is written at BlockID * BlockSize, so blocks may
                                // arrive in any order; e.g. with BlockSize 1000, block 2 goes to
                                // bytes 2000..2999.
                                var datas_cmds = GetReceivedCommands<ResponseCommandBlockLace>();
                                for (int i = 0; i < datas_cmds.Length; i++)
                                {
                                    var blockOffset = (long) datas_cmds[i].BlockID * ok_cmd.BlockSize;
                                    // Blocks with a negative ID or offset, or reaching past the
                                    // 4000-byte buffer, are skipped and do not count toward the
                                    // total.
                                    if (datas_cmds[i].BlockID < 0 || blockOffset < 0 ||
                                        blockOffset + datas_cmds[i].BlockData.Length > recv_buf.Length)
                                        continue;
                                    Array.Copy(datas_cmds[i].BlockData, 0, recv_buf,
                                        (int) blockOffset,
                                        datas_cmds[i].BlockData.Length);
                                    total_recv_size -= datas_cmds[i].BlockData.Length;
                                    was_reponse = true;
                                }

                                // Keeps waiting until all DataSize bytes have been counted.
                                return total_recv_size > 0;
                            });
                            // A wait window that brings no block at all aborts the transfer;
                            // windows that bring some blocks restart the wait.
                            if (total_recv_size > 0 && !was_reponse)
                                throw new TransactException("Нет ответных данных блока");
                        }
                    }
                    // A zero or negative size ends the file; the block loop above is skipped in
                    // that case.
                    if (ok_cmd.DataSize <= 0) break;
                    // The next request starts right after this frame, e.g. offsets 0, 4000, 8000
                    // for full frames.
                    offset += ok_cmd.DataSize;
                    // The CRC covers only the DataSize bytes of this frame, not the whole file.
                    if (ok_cmd.CRC != crc16(recv_buf, 0, ok_cmd.DataSize))
                        throw new TransactException("Ошибка CRC");
                    for (int i = 0; i < ok_cmd.DataSize; i++)
                    {
                        data.Add(recv_buf[i]);
                        // A positive maxFileSize stops reading once that many bytes are collected,
                        // even mid-frame; 0 means no limit.
                        if (maxFileSize > 0 && maxFileSize <= data.Count) return data.ToArray();
                    }
                }

                return data.ToArray();
            }

            /// <summary>
            /// Отправляет файл к УСПД
            /// </summary>
            /// <param name="fileType">тип файла</param>
            /// <param name="fileData">данные для отправки</param>
            /// <param name="progressCallback">вывод значения прогресса</param>
            /// <param name="crc">контрольная сумма или -1 для автоматического вычисления</param>
            public void SendFile(FileType fileType, byte[] fileData, Action<int, int>
                progressCallback = null, int crc = -1)
            {
                // Log files cannot be written; firmware and structure files can.
                if (fileType == FileType.Log) throw new NotSupportedException();
                // Values above 0xFFFF are rejected; any negative value means "compute the CRC from
                // fileData".
                if (crc > 0xffff) throw new ArgumentOutOfRangeException(nameof(crc));
                if (fileData == null) throw new ArgumentNullException(nameof(fileData));
                var request = new RequestCommands();
                request.Items.Add(new RequestCommandStartLace()
                {
                    StartAddress = 0,
                    DataType = fileType == FileType.Firmware ? (byte) 0 : (byte) 1,
                    BlockSize = RequestCommandBaseGetFile.DEFAULT_BLOCK_SIZE,
                    DataSize = fileData.Length,
                    CRC = crc >= 0 ? (ushort) crc : crc16(fileData)
                });
                // Waits for the transport acknowledgement of the start request before looking for
                // the device's answer.
                if (!SendCommand(request, true))
                    throw new TransactException("Нет подтверждения на старт отправки блоков");
                // The device answers the start request with this failure-type command, and
                // ErrorCode 0 counts as success.
                ResponseCommandStartLaceFail ok_cmd = null;
                WaitCondition(() =>
                {
                    var tmp_cmds = GetReceivedCommands<ResponseCommandStartLaceFail>();
                    if (tmp_cmds.Length == 0) return true;
                    if (tmp_cmds[0].ErrorCode != 0)
                        throw new TransactException(string.Format(
                            "Получена ошибка старта отправки блоков \"{0}\"",
                            tmp_cmds[0].ErrorMessage));
                    ok_cmd = tmp_cmds[0];
                    return false;
                });
                // Null here means no answer came within the wait window.
                if (ok_cmd == null)
                    throw new TransactException("Нет ответной команды на запрос отправки блоков данных");
                // Block IDs are numbered from 0 in file order; i is the byte position of the next
                // block.
                int block_id = 0;
                int i = 0;
                while (State == ConnectionState.Connected)
                {
                    // At most 5 unconfirmed block requests are in flight; confirmed ones are
                    // removed by DoEvents, which opens room for more.
                    while (requestMessages.Count < 5)
                    {
                        if (i >= fileData.Length)
                        {
                            // Once all data is queued, returns only after every block is confirmed
                            // and the link is still up.
                            if (requestMessages.Count != 0 || State != ConnectionState.Connected) break;
                            return; // Отправлено
                        }

                        // The last, shorter block is held back until all earlier blocks are
                        // confirmed, e.g. for 2500 bytes, blocks 0 and 1 (1000 each) go first and
                        // block 2 (500) waits.
                        if (fileData.Length - i < RequestCommandBaseGetFile.DEFAULT_BLOCK_SIZE && requestMessages.Count > 0) break;
                        // Progress reports the bytes queued so far and the total, before each
                        // block.
                        if (progressCallback != null) progressCallback(i, fileData.Length);
                        var block = new byte[Math.Min(RequestCommandBaseGetFile.DEFAULT_BLOCK_SIZE, fileData.Length - i)];

                        Array.Copy(fileData, i, block, 0, block.Length);
                        i += block.Length;
                        request = new RequestCommands();
                        request.Items.Add(new RequestCommandBlockLace() {BlockID = block_id++, BlockData = block});
                        // Non-blocking; DoEvents handles resends and confirmations.
                        SendCommand(request, false);
                    }

                    // The condition returns true once, then false, so WaitCondition runs exactly
                    // one DoEvents pass (if the socket is still open), sleeping until an
                    // acknowledgement, a timeout or AckTimeout.
                    bool notifyDummy = true; // Пинок на начало ожидания
                    WaitCondition(() =>
                    {
                        if (notifyDummy)
                        {
                            notifyDummy = false;
                            return true;
                        }

                        return false;
                    });
                    // A stop command from the device aborts the upload; clearing the pending
                    // requests stops their resends.
                    var sc = GetReceivedCommands<ResponseCommandStopLace>();
                    if (sc.Length != 0)
                    {
                        requestMessages.Clear();
                        throw new TransactException(
                            string.Format("Получена команда остановки записи от УСПД \"{0}\"",
                                sc[0].ErrorMessage));
                    }
                } // while

                // Reached when a resend failure or socket error disconnected the link during the
                // upload.
                throw new TransactException("Связь с УСПД потеряна при отправке блоков");
            }

            /// <summary>
            /// Обработчик
            /// </summary>
            /// <param name="idleWaitTime">таймаут вызова при бездействии</param>
            public void DoEvents(int idleWaitTime = int.MaxValue)
            {
                // Queue processing runs under the lock so AsyncRead cannot add entries while the
                // snapshot is handled and the list is cleared.
                lock (asyncQueue)
                {
                    // Iterates over a copy, because FinalizeConnection clears the queue during the
                    // loop.
                    foreach (var e in asyncQueue.ToArray())
                    {
                        if (e == null)
                        {
                            // The disconnect marker finalizes the connection; any entries after it
                            // are dropped by the break and by the Clear below.
                            FinalizeConnection();
                            break;
                        }

                        // After finalization or a close, the remaining entries are no longer
                        // handled.
                        if (!SocketOpened) break;
                        BaseResponseMessage response = null;
                        try
                        {
                            response = BaseResponseMessage.Load(e.RawData);
                            // Load returns null for packets shorter than 6 bytes.
                            if (response == null) // Заголовка не хватает
                            {
                                Log("Получен слишком короткий пакет!", LogLevel.Warning);
                                continue;
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            // These two are rethrown rather than counted as a corrupt packet.
                            throw;
                        }
                        catch (StackOverflowException)
                        {
                            throw;
                        }
                        catch (Exception)
                        {
                            // Any parse failure drops only that packet; processing goes on with
                            // the next one.
                            Log("Получен битый пакет!", LogLevel.Error);
                            continue;
                        }

                        if (remoteAddressPoint == null)
                        {
                            // In server mode the first sender becomes the peer for all later
                            // sends.
                            remoteAddressPoint = e.RemoteAddress;
                        }

                        // Compares the packet's connection ID with ours; a mismatch is handled
                        // differently for messages and acknowledgements.
                        var needChangeID = response.ConnectionID != ConnectionID;
                        try
                        {
                            if (!response.IsAck)
                            {
                                // Не подтверждение
                                Log(string.Format("Получено сообщение {0}.", response), LogLevel.Debug);
                                // Удаляем все устаревшие сообщения
                                RemoveOldMessages();
                                // Проверка на коректность ID сообщения
                                if (needChangeID)
                                {
                                    // A client keeps the ID it chose and ignores messages carrying
                                    // any other.
                                    if (clientMode)
                                    {
                                        Log(
                                            string.Format(
                                                "Получено неверное ID соединения в режиме клиента {0}. Сообщение {1} пропускаем",
                                                response.ConnectionID, response), LogLevel.Warning);
                                        continue;
                                    }
                                    else if (ConnectionID != 0)
                                    {
                                        Log(
                                            string.Format(
                                                "Получено неверное ID соединения в режиме сервера {0}. Сообщение {1} пропускаем",
                                                response.ConnectionID, response), LogLevel.Warning);
                                        SendTestConnection();
                                        continue;
                                    }

                                    Log(
                                        string.Format("Изменяется ID соединения на {0}.",
                                            response.ConnectionID),
                                        LogLevel.Notice);
                                    // A server with ID 0 adopts the peer's ID; the finally block
                                    // then sees matching IDs and marks the link as alive.
                                    ConnectionID = response.ConnectionID;
                                }

                                // Отправка подтверждения
                                SendCommand(new RequestMessageAck() {PacketID = response.PacketID});
                                // Проверка дублирующих сообщений
                                if (responseMessages.FirstOrDefault(x => x.Message.PacketID == response.PacketID) !=
                                    null)
                                {
                                    Log(
                                        string.Format("Найден дубликат для полученного сообщения {0}.",
                                            response), LogLevel.Warning);
                                    continue;
                                }

                                responseMessages.Add(new ResponseMessageData()
                                    {Message = response, ReceiveTime = DateTime.Now});
                            }
                            else
                            {
                                // Пришло подтверждение
                                if (needChangeID)
                                {
                                    Log(
                                        string.Format("Получено подтверждение {0} с неверным ID соеднинения {1}.",
                                            response.PacketID, response.ConnectionID), LogLevel.Warning);
                                    continue;
                                }

                                bool isAckMes = false;
                                foreach (var x in requestMessages)
                                {
                                    if (x.Message.PacketID == response.PacketID)
                                    {
                                        isAckMes = true;
                                        // Removing inside foreach is followed at once by break, so
                                        // the enumeration does not continue over the changed list.
                                        requestMessages.Remove(x);
                                        // Confirm ends any blocking SendCommand waiting on this
                                        // request.
                                        x.Message.State = MessageState.Confirm;
                                        Log(
                                            string.Format("Получено подтверждение для сообщения {0}.",
                                                x.Message), LogLevel.Debug);
                                        break;
                                    }
                                }

                                if (!isAckMes)
                                {
                                    Log(
                                        string.Format(
                                            "Получено подтверждение {0} отсутствующего сообщения.",
                                            response.PacketID), LogLevel.Warning);
                                }
                            } // if is response message
                        }
                        finally
                        {
                            // Runs even for skipped packets: any packet carrying our ID counts as
                            // a sign of life and sets the link to Connected.
                            if (response.ConnectionID == ConnectionID) LastMessageTime = DateTime.Now;
                            WakeUpEventLoop();
                        }
                    } // foreach IN asyncQueue

                    // Everything in the snapshot has been handled, or dropped after a disconnect
                    // marker.
                    asyncQueue.Clear();
                } // lock (asyncQueue)

                // After a disconnect there are no timers to check and no waiting is done.
                if (!SocketOpened) return;
                // Проверяем таймауты
                DateTime? minSendTime = null;
                // Iterates over a copy because the failure handling below removes entries.
                foreach (var r in requestMessages.ToArray())
                {
                    // Initial requests (new, or reset after a failure) are sent here first.
                    if (r.Message.State == MessageState.Initial) SendCommand(r);
                    // Проверка подтверждений
                    if (r.Message.State != MessageState.Sending) continue;
                    // Resends are driven by time since the last send, not since the first.
                    if (DateTime.Now.Subtract(r.SendTime).TotalMilliseconds >= AckTimeout)
                    {
                        // With ResendMaximum 3 a request is sent at TryCount 1, 2 and 3; the
                        // timeout after the third send gives up.
                        if (r.TryCount >= ResendMaximum)
                        {
                            Log(string.Format("Не удалось отправить сообщение {0}!", r.Message),
                                LogLevel.Warning);
                            // While a client is still connecting, a failed attempt drops only that
                            // request and returns, so Connect can try again without closing the
                            // socket.
                            if (clientMode && !LastMessageTime.HasValue)
                            {
                                r.Message.State = MessageState.Initial;
                                requestMessages.Remove(r);
                                return;
                            }

                            // Once connected (or in server mode), an unconfirmed request ends the
                            // connection.
                            InternalDisconnect();
                            return;
                        }

                        Log(
                            string.Format("Поптыка {0} отправить сообщение {1}...", r.TryCount, r.Message),
                            LogLevel.Notice);
                        SendCommand(r);
                    }

                    // Tracks the oldest SendTime among pending requests to decide how long to
                    // sleep.
                    if (!minSendTime.HasValue || minSendTime.Value > r.SendTime) minSendTime = r.SendTime;
                } // foreach Request

                // Ожидание
                var interval = minSendTime.HasValue
                    ? AckTimeout - (int) DateTime.Now.Subtract(minSendTime.Value).TotalMilliseconds
                    : idleWaitTime;
                // A negative interval means a timeout is already due, so the pass returns without
                // waiting.
                if (interval >= 0) primaryEvent.WaitOne(interval);
            } // DoEvents

            /// <summary>
            /// Callback, at data sending
            /// </summary>
            public event LogNetworkProc OnSendData;

            /// <summary>
            /// Callback, at data receiving
            /// </summary>
            public event LogNetworkProc OnReceiveData;

            /// <summary>
            /// Callback, at log
            /// </summary>
            public static event LogEventProc OnLogMessage;

            /// <summary>
            /// Сообщение запроса
            /// </summary>
            protected class RequestMessageData
            {
                /// <summary>
                /// Попыток отправить
                /// </summary>
                public int TryCount;

                /// <summary>
                /// Время отправки
                /// </summary>
                public DateTime SendTime;

                /// <summary>
                /// Сообщение
                /// </summary>
                public BaseRequestMessage Message;
            }

            /// <summary>
            /// Сообщения ответа
            /// </summary>
            protected class ResponseMessageData
            {
                /// <summary>
                /// Флаг удаления
                /// </summary>
                public bool CanDelete;

                /// <summary>
                /// Время получения
                /// </summary>
                public DateTime ReceiveTime;

                /// <summary>
                /// Сообщение
                /// </summary>
                public BaseResponseMessage Message;
            }

            /// <summary>
            /// Асинхронные данные
            /// </summary>
            private class ResponseAsyncData
            {
                /// <summary>
                /// Байтовая составляющая
                /// </summary>
                public byte[] RawData;

                /// <summary>
                /// Адрес источника
                /// </summary>
                public IPEndPoint RemoteAddress;
            }
        }
    }
}
