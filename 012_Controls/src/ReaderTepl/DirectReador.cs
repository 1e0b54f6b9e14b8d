using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using BDConfigTepl;
using BDConfigTepl.Assessment;
using DeviceWork;
using Logging;
using Meters;
using SerialTepl;

namespace ReaderTepl
{
    /// <summary>
    /// Опросчик приборов одной базы данных: a polled connection (ConnectRead) for each connection
    /// of the configuration, which reads the devices of its configurations through their drivers
    /// on the connection's link, and keeps what it read in the database. A poll holds the reader's
    /// lock (Monitor), so a holder of the lock sees no poll half done.
    /// </summary>
    public class DirectReador : MarshalByRefObject
    {
        public class TaskControlInfo
        {
            public bool AsyncLoadWorking;
        }

        /// <summary>
        /// The reader of each database the program polls.
        /// </summary>
        private static readonly Dictionary<BDNode, DirectReador> readers = new Dictionary<BDNode, DirectReador>();

        private readonly List<ConnectRead> connectReads = new List<ConnectRead>();
        private readonly List<ConnectRead> uspdReads = new List<ConnectRead>();
        private IDbConnection values;
        private bool found;

        internal DirectReador(BDNode node)
        {
            DbNode = node;
            TaskControl = new TaskControlInfo();
            lock (readers)
                readers[node] = this;
        }

        /// <summary>
        /// The reader that polls the database, or null.
        /// </summary>
        public static DirectReador FindReader(BDNode node)
        {
            lock (readers)
                return node != null && readers.TryGetValue(node, out DirectReador reader) ? reader : null;
        }

        /// <summary>
        /// Raised when a poll found the devices to read after a start; PointsMissing when the
        /// polling stopped.
        /// </summary>
        public event EventHandler PointsAvailable;
        public event EventHandler PointsMissing;

        public BDNode DbNode;
        public TaskControlInfo TaskControl;
        public IEnumerable<ConnectRead> ConnectReads => connectReads.ToArray();
        public IEnumerable<ConnectRead> UspdReads => uspdReads.ToArray();
        public ConnectType.enTypeConnect Type;

        /// <summary>
        /// Makes a polled connection for each connection of the configuration (those under a
        /// concentrator apart) and joins the resource parameters to this reader.
        /// </summary>
        internal void Connect()
        {
            Stop();
            lock (this)
            {
                connectReads.Clear();
                uspdReads.Clear();
                values = values ?? Storgs.PostgresHelper.Open(DbNode.BdIndo.ConnectInfo.Host, DbNode.BdIndo.ConnectInfo.Port, DbNode.BdIndo.ConnectInfo.BDName, DbNode.BdIndo.ConnectInfo.LoginAdmin, DbNode.BdIndo.ConnectInfo.PasswordAdm);
                Utils.Navigator.ReqursiveLoop(DbNode.Places, (NodeConfig node) =>
                {
                    if (node is ConnectNode connect)
                        (connect.ParentConnects is USPDNode ? uspdReads : connectReads).Add(connect.MobileUsage ? new RadioWakeableConnectRead(this, connect) : new ConnParToConnRead(this, connect));
                    if (node is ResourceParameter parameter)
                        parameter.TaskReadInterface = this;
                });
            }
        }

        /// <summary>
        /// Polls the connections of the database.
        /// </summary>
        public void Start()
        {
            foreach (ConnectRead read in ConnectReads.Concat(UspdReads))
                read.Begin();
        }

        /// <summary>
        /// Stops polling.
        /// </summary>
        public void Stop()
        {
            ConnectRead[] reads = ConnectReads.Concat(UspdReads).ToArray();
            foreach (ConnectRead read in reads)
                read.End();
            found = false;
            if (reads.Length > 0)
                PointsMissing?.Invoke(this, EventArgs.Empty);
        }

        internal void OnPointsFound()
        {
            lock (readers)
            {
                if (found)
                    return;
                found = true;
            }
            PointsAvailable?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes what was read and not yet written to the database; the error text, or null.
        /// Values are written as they are read, so nothing waits.
        /// </summary>
        public string WriteAllData() => values == null ? "Нет соединения с базой данных" : null;

        /// <summary>
        /// The polled connection of the device's connection, or null.
        /// </summary>
        private ConnectRead ReadOf(DeviceNode device)
        {
            NodeConfig connect = Utils.Navigator.FindParent(device, NodeConfig.TypeNodeConfig.ConnectNode);
            return ConnectReads.Concat(UspdReads).FirstOrDefault(r => r.OwnerConnect == connect);
        }

        internal static DeviceNode DeviceOf(ResourceParameter parameter) => parameter.PointNod?.Deviceparametr?.ParentNode as DeviceNode;

        /// <summary>
        /// Queues a read of the parameter's current value, done by its connection's next poll
        /// and given up when it has not been done within the timeout (ms).
        /// </summary>
        public void AppendParamReadSingl(ResourceParameter parameter, int timeout)
        {
            Submit(parameter, null, timeout);
        }

        /// <summary>
        /// Takes the reader's lock: no poll runs until EndActivity.
        /// </summary>
        public void BgnActivity() => Monitor.Enter(this);

        public void EndActivity() => Monitor.Exit(this);

        /// <summary>
        /// Queues a read of the current value of each parameter; the result (a ParametrValue, or
        /// null when the parameter cannot be read) goes to onResult with the parameter's task,
        /// which counts as Canceled once it is done or cancelled.
        /// </summary>
        public TaskInfo[] SubmitCollectTask(List<ResourceParameter> parameters, Action<object, object> onResult)
        {
            return parameters.Select(p => Submit(p, onResult, 0)).ToArray();
        }

        private TaskInfo Submit(ResourceParameter parameter, Action<object, object> onResult, int timeout)
        {
            var task = new TaskInfo { TaskIdnt = new TaskIdent { idPoint = parameter.id }, Parameter = parameter, OnResult = onResult, Until = timeout > 0 ? DateTime.Now.AddMilliseconds(timeout) : DateTime.MaxValue };
            task.Cancel = task;
            DeviceNode device = DeviceOf(parameter);
            ConnectRead read = device == null ? null : ReadOf(device);
            if (read == null)
                task.Complete(null);
            else
                read.Enqueue(task);
            return task;
        }

        /// <summary>
        /// Reads the device's hourly archives of its linked parameters, from the parameter's
        /// polling date (or its last kept value, or today) up to the date or now, and keeps them;
        /// the reader counts as loading meanwhile.
        /// </summary>
        internal void ReadOff(DeviceNode device, DateTime until)
        {
            ConnectRead read = ReadOf(device);
            if (read == null)
                return;
            lock (this)
            {
                var archives = new List<ParamValArh>();
                var parameters = new List<ResourceParameter>();
                foreach (DeviceParametr channel in device.ChildNod.OfType<DeviceParametr>().Where(c => c.PointNod?.ResourceParameter != null))
                {
                    ResourceParameter parameter = channel.PointNod.ResourceParameter;
                    DateTime last = LastKept(parameter);
                    DateTime start = parameter.ReadingTime > DateTime.MinValue ? parameter.ReadingTime : last > DateTime.MinValue ? last.AddSeconds(1) : DateTime.Today;
                    archives.Add(new ParamValArh { NameP1 = channel.Name, NameP3 = "1", DateStart = start, DateEnd = until < DateTime.Now ? until : DateTime.Now });
                    parameters.Add(parameter);
                }
                if (archives.Count == 0)
                    return;
                TaskControl.AsyncLoadWorking = true;
                EventReadArg result;
                try
                {
                    result = read.Run(device, reader => reader.StartReadArhiv(read.Link, archives.ToArray(), DeviceTools.DeviceInitializer.Init(device.DeviceType?.Model ?? 0, read.Link)), archives.Sum(a => a.NameP1.Length));
                }
                finally
                {
                    TaskControl.AsyncLoadWorking = false;
                }
                if (result == null || result.ErrorCode != 0)
                    return;
                for (int i = 0; i < archives.Count; i++)
                    foreach (ParametrValue value in (archives[i].vals as ArrayList ?? new ArrayList()).Cast<ParametrValue>())
                        Keep(parameters[i], value);
            }
        }

        /// <summary>
        /// Writes the parameter's polling date to its device, on the channel's "ReadingTime"
        /// setting.
        /// </summary>
        internal void WriteSettings(ResourceParameter parameter)
        {
            DeviceNode device = DeviceOf(parameter);
            ConnectRead read = device == null ? null : ReadOf(device);
            if (read == null)
                return;
            var setting = new ParamVal { NameP1 = parameter.PointNod.Deviceparametr.Name, NameP2 = "ReadingTime", val = new ParametrValue { Value = parameter.ReadingTime } };
            read.Run(device, reader => reader.StartWrite(read.Link, new[] { setting }, DeviceTools.DeviceInitializer.Init(device.DeviceType?.Model ?? 0, read.Link)), setting.NameP1.Length + 20);
        }

        /// <summary>
        /// Deletes the parameter's values kept after the date (all, without one).
        /// </summary>
        internal void DeleteValues(ResourceParameter parameter, DateTime? after)
        {
            lock (this)
                Execute("DELETE FROM parameter_values WHERE parameter_id = @id AND (@after::timestamp IS NULL OR time > @after)", parameter.id, after);
        }

        private DateTime LastKept(ResourceParameter parameter)
        {
            using (IDbCommand command = Command("SELECT max(time) FROM parameter_values WHERE parameter_id = @id", parameter.id, null))
            {
                object last = command.ExecuteScalar();
                return last is DateTime time ? time : DateTime.MinValue;
            }
        }

        /// <summary>
        /// Keeps a value read for the resource parameter (numbers only; another value keeps its
        /// time and quality).
        /// </summary>
        internal void Keep(ResourceParameter parameter, ParametrValue value)
        {
            double? number = value.Value is IConvertible convertible && !(value.Value is string) && !(value.Value is DateTime) ? Convert.ToDouble(convertible) : (double?)null;
            Execute("INSERT INTO parameter_values (parameter_id, time, value, quality) VALUES (@id, @after, @value, @quality) ON CONFLICT (parameter_id, time) DO UPDATE SET value = EXCLUDED.value, quality = EXCLUDED.quality",
                parameter.id, value.Time, number, value.Qualit);
        }

        private void Execute(string sql, int id, DateTime? after, double? value = null, int quality = 0)
        {
            using (IDbCommand command = Command(sql, id, after))
            {
                Parameter(command, "value", value);
                Parameter(command, "quality", quality);
                command.ExecuteNonQuery();
            }
        }

        private IDbCommand Command(string sql, int id, DateTime? after)
        {
            IDbCommand command = values.CreateCommand();
            command.CommandText = sql;
            Parameter(command, "id", id);
            Parameter(command, "after", after);
            return command;
        }

        private static void Parameter(IDbCommand command, string name, object value)
        {
            if (!command.CommandText.Contains("@" + name))
                return;
            IDbDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            parameter.DbType = name == "after" ? DbType.DateTime : name == "value" ? DbType.Double : DbType.Int32;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// The link of a connection by its type: a COM port line (RS232) for the serial, optical
        /// and modem types, a network line for TCP (LPT); none for a concentrator's (USPD), whose
        /// devices the concentrator polls, so their reads fail here. Each line is a stand-in line
        /// whose meters are the stand-in meters of the devices' serial numbers.
        /// </summary>
        internal static IConnectorSerial OpenLink(ConnectNode connect)
        {
            switch (connect.TypeConnect)
            {
                case ConnectType.enTypeConnect.USPD:
                    return null;
                case ConnectType.enTypeConnect.LPT:
                    return new StandInLink(connect.Name, null);
                default:
                    return new StandInLink(new RS232Info(), null);
            }
        }
    }

    /// <summary>
    /// Опрос одного подключения: a thread that polls the devices of the connection's
    /// configurations every second: the parameters whose active tasks are due and the reads
    /// queued for them.
    /// </summary>
    public class ConnectRead
    {
        public enum StateConnectRead
        {
            Stopped,
            Working
        }

        private readonly DirectReador reader;
        private readonly List<TaskInfo> queue = new List<TaskInfo>();
        private readonly Dictionary<ResourceParameter, DateTime> polled = new Dictionary<ResourceParameter, DateTime>();
        private readonly AutoResetEvent wake = new AutoResetEvent(false);
        private Thread thread;

        internal ConnectRead(DirectReador reader, ConnectNode connect)
        {
            this.reader = reader;
            OwnerConnect = connect;
        }

        public NodeConfig OwnerConnect;
        public long RxBytes;
        public long TxBytes;
        public StateConnectRead State;
        /// <summary>
        /// The connection's link while it is polled.
        /// </summary>
        internal IConnectorSerial Link;

        internal void Begin()
        {
            lock (this)
            {
                if (State == StateConnectRead.Working)
                    return;
                State = StateConnectRead.Working;
                Link = Link ?? DirectReador.OpenLink((ConnectNode)OwnerConnect);
                thread = new Thread(Poll) { IsBackground = true, Name = "ConnectRead " + OwnerConnect.Name };
                thread.Start();
            }
        }

        internal void End()
        {
            Thread stopped;
            lock (this)
            {
                State = StateConnectRead.Stopped;
                stopped = thread;
                thread = null;
            }
            wake.Set();
            // A poll handing a result to the window may wait for it, so the wait is bounded.
            if (stopped != null && stopped != Thread.CurrentThread)
                stopped.Join(5000);
        }

        /// <summary>
        /// Stops, takes the link anew and polls again.
        /// </summary>
        internal void Reconnect()
        {
            End();
            Link = null;
            Begin();
        }

        internal void Enqueue(TaskInfo task)
        {
            lock (queue)
                queue.Add(task);
            wake.Set();
        }

        /// <summary>
        /// Polls at once.
        /// </summary>
        protected void Wake() => wake.Set();

        private void Poll()
        {
            while (State == StateConnectRead.Working)
            {
                var done = new List<Action>();
                try
                {
                    lock (reader)
                    {
                        if (State != StateConnectRead.Working)
                            break;
                        foreach (DeviceNode device in OwnerConnect.ChildNod.SelectMany(c => c.ChildNod).OfType<DeviceNode>())
                            PollDevice(device, done);
                        done.Add(reader.OnPointsFound);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка опроса подключения " + OwnerConnect.DisplayName);
                }
                foreach (Action action in done)
                    action();
                wake.WaitOne(1000);
            }
        }

        /// <summary>
        /// Reads the device's channels whose parameter has a due task or a queued read.
        /// </summary>
        private void PollDevice(DeviceNode device, List<Action> done)
        {
            DateTime now = DateTime.Now;
            DeviceParametr[] channels = device.ChildNod.OfType<DeviceParametr>().Where(c => c.PointNod?.ResourceParameter != null && c.Type.CurrentDataRead).ToArray();
            TaskInfo[] tasks;
            lock (queue)
            {
                tasks = queue.Where(t => DirectReador.DeviceOf(t.Parameter) == device).ToArray();
                queue.RemoveAll(tasks.Contains);
            }
            foreach (TaskInfo late in tasks.Where(t => t.Canceled || t.Until < now))
                done.Add(() => late.Complete(null));
            tasks = tasks.Where(t => !t.Canceled && t.Until >= now).ToArray();
            DeviceParametr[] due = channels.Where(c => tasks.Any(t => t.Parameter == c.PointNod.ResourceParameter) || Due(c.PointNod.ResourceParameter, now)).ToArray();
            if (due.Length == 0)
                return;

            ParamVal[] request = due.Select(c => new ParamVal { NameP1 = c.Name }).ToArray();
            EventReadArg result = Run(device, r => r.StartRead(Link, request, device.DeviceType?.Model ?? 0), request.Sum(p => p.NameP1.Length));
            for (int i = 0; i < due.Length; i++)
            {
                ResourceParameter parameter = due[i].PointNod.ResourceParameter;
                ParametrValue value = result != null && result.ErrorCode == 0 ? request[i].val : null;
                polled[parameter] = now;
                if (value != null)
                {
                    due[i].DataHolder = value.Value;
                    RxBytes += Encoding.UTF8.GetByteCount(Convert.ToString(value.Value) ?? string.Empty);
                    reader.Keep(parameter, value);
                }
                foreach (TaskInfo task in tasks.Where(t => t.Parameter == parameter))
                    done.Add(() => task.Complete(value));
            }
        }

        /// <summary>
        /// An active task of the parameter has a run (its start, then every period) since the
        /// parameter's last poll, up to now.
        /// </summary>
        private bool Due(ResourceParameter parameter, DateTime now)
        {
            polled.TryGetValue(parameter, out DateTime last);
            foreach (TaskItem task in parameter.ParametrTasks.tsk.Values.Where(t => t.Activ && t.DateStart <= now))
            {
                DateTime run = task.Period > 0 ? task.DateStart.AddSeconds(Math.Floor((now - task.DateStart).TotalSeconds / task.Period) * task.Period) : task.DateStart;
                if (run > last)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Runs one exchange with the device on the link through 003's ThreadRead and waits for
        /// it (a minute at most); counts the query, its request bytes and a missing answer (or
        /// a value the device failed). The answer, or null when it did not come.
        /// </summary>
        internal EventReadArg Run(DeviceNode device, Action<ThreadRead> start, int requestBytes)
        {
            var reader = new ThreadRead();
            var finished = new ManualResetEvent(false);
            EventReadArg answer = null;
            reader.OnReadedCurrent = reader.OnReadArhiv = reader.OnWriteCurrent = (sender, e) =>
            {
                answer = (EventReadArg)e;
                finished.Set();
            };
            if (Link is StandInLink line)
                line.Address = device.Numbe;
            TxBytes += requestBytes;
            start(reader);
            if (!finished.WaitOne(60000))
                reader.Stop();
            Count(answer != null && answer.ErrorCode == 0 && !answer.IsAborted && (answer.resultcurrent ?? new ParamVal[0]).All(p => p.val?.Qualit == 192));
            if (answer != null && answer.ErrorCode != 0)
                Logger.Warn(string.Format("Устройство {0}: ошибка опроса {1}", device.DisplayName, answer.ErrorCode));
            return answer;
        }

        protected virtual void Count(bool answered)
        {
        }
    }

    /// <summary>
    /// A polled connection with its query counters.
    /// </summary>
    public class ConnParToConnRead : ConnectRead
    {
        internal ConnParToConnRead(DirectReador reader, ConnectNode connect) : base(reader, connect)
        {
        }

        public int AmountApuQueries;
        public int CountMissingPackets;
        public int TotalCountQueries;
        public int TotalCountMissingQueries;
        /// <summary>
        /// Queries missed one after another, up to the last answer.
        /// </summary>
        public int CurrentMissingQueries;

        protected override void Count(bool answered)
        {
            TotalCountQueries++;
            if (answered)
            {
                AmountApuQueries++;
                CurrentMissingQueries = 0;
                return;
            }
            CountMissingPackets++;
            TotalCountMissingQueries++;
            CurrentMissingQueries++;
        }
    }

    /// <summary>
    /// A connection over a radio modem that sleeps between its polls (a mobile connection);
    /// woken, it polls at once.
    /// </summary>
    public class RadioWakeableConnectRead : ConnParToConnRead
    {
        internal RadioWakeableConnectRead(DirectReador reader, ConnectNode connect) : base(reader, connect)
        {
        }

        public bool Wakeup
        {
            set
            {
                if (value)
                    Wake();
            }
        }
    }

    /// <summary>
    /// Запуск опроса по конфигурации базы данных.
    /// </summary>
    public class Starter
    {
        private DirectReador reader;

        /// <summary>
        /// Takes the database whose configuration is polled; its reader is made here, and the
        /// reader's settings (LSettings) are loaded, written with their defaults into their
        /// folder the first time.
        /// </summary>
        public bool SetStartConfig(BDNode node)
        {
            if (node == null)
                return false;
            if (LSettings.settingsLocation != null)
                System.IO.Directory.CreateDirectory(LSettings.settingsLocation);
            LSettings.LoadSettings();
            reader = DirectReador.FindReader(node) ?? new DirectReador(node);
            return true;
        }

        /// <summary>
        /// Makes the polled connections of the configuration.
        /// </summary>
        public bool Connect()
        {
            if (reader == null)
                return false;
            reader.Connect();
            return reader.WriteAllData() == null;
        }

        public bool Start()
        {
            if (reader == null)
                return false;
            reader.Start();
            return true;
        }

        public void Stop()
        {
            reader?.Stop();
        }
    }

    public interface ICancel
    {
        void Cancel();
    }

    public class TaskIdent
    {
        public int idPoint;
    }

    /// <summary>
    /// Задача сбора данных: a queued read of a resource parameter; Canceled once it is done or
    /// cancelled.
    /// </summary>
    public class TaskInfo : ICancel
    {
        public ICancel Cancel;
        public bool Canceled;
        public TaskIdent TaskIdnt;
        internal ResourceParameter Parameter;
        internal Action<object, object> OnResult;
        internal DateTime Until;

        void ICancel.Cancel()
        {
            Canceled = true;
        }

        internal void Complete(ParametrValue value)
        {
            if (!Canceled)
                OnResult?.Invoke(this, value);
            Canceled = true;
        }
    }

    /// <summary>
    /// Качество значения (ParametrValue.Qualit).
    /// </summary>
    public static class Qualities
    {
        public static string GetCommentQualities(int quality)
        {
            switch (quality & 255)
            {
                case 192: return "Достоверно";
                case 4: return "Ошибка конфигурации";
                case 12: return "Отказ прибора";
                default: return "Недостоверно (" + quality + ")";
            }
        }
    }
}
