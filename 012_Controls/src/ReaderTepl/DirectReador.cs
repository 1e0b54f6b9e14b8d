using System;
using System.Collections.Generic;
using System.Linq;
using BDConfigTepl;
using BDConfigTepl.Assessment;

namespace ReaderTepl
{
    /// <summary>
    /// Опросчик приборов одной базы данных.
    /// </summary>
    public class DirectReador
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

        public event EventHandler PointsAvailable;
        public event EventHandler PointsMissing;

        public BDNode DbNode;
        public TaskControlInfo TaskControl;
        public IEnumerable<ConnectRead> ConnectReads => connectReads.ToArray();
        public IEnumerable<ConnectRead> UspdReads => uspdReads.ToArray();
        public ConnectType.enTypeConnect Type;

        /// <summary>
        /// Polls the connections of the database.
        /// </summary>
        public void Start()
        {
            foreach (ConnectRead read in ConnectReads.Concat(UspdReads))
                read.State = ConnectRead.StateConnectRead.Working;
        }

        /// <summary>
        /// Stops polling.
        /// </summary>
        public void Stop()
        {
            foreach (ConnectRead read in ConnectReads.Concat(UspdReads))
                read.State = ConnectRead.StateConnectRead.Stopped;
        }

        /// <summary>
        /// Writes what was read and not yet written to the database; the error text, or null.
        /// </summary>
        public string WriteAllData() => null;

        public void AppendParamReadSingl(ResourceParameter parameter, int timeout) => throw new NotImplementedException();
        public void BgnActivity() => throw new NotImplementedException();
        public void EndActivity() => throw new NotImplementedException();
        public TaskInfo[] SubmitCollectTask(List<ResourceParameter> parameters, Action<object, object> onResult) => throw new NotImplementedException();
    }

    /// <summary>
    /// Опрос одного подключения.
    /// </summary>
    public class ConnectRead
    {
        public enum StateConnectRead
        {
            Stopped,
            Working
        }

        public NodeConfig OwnerConnect;
        public long RxBytes;
        public long TxBytes;
        public StateConnectRead State;
    }

    public class ConnParToConnRead : ConnectRead
    {
        public int AmountApuQueries;
        public int CountMissingPackets;
        public int TotalCountQueries;
        public int TotalCountMissingQueries;
        public int CurrentMissingQueries;
    }

    public class RadioWakeableConnectRead : ConnectRead
    {
        public bool Wakeup { set => throw new NotImplementedException(); }
    }

    /// <summary>
    /// Запуск опроса по конфигурации базы данных.
    /// </summary>
    public class Starter
    {
        private DirectReador reader;

        /// <summary>
        /// Takes the database whose configuration is polled; its reader is made here.
        /// </summary>
        public bool SetStartConfig(BDNode node)
        {
            if (node == null)
                return false;
            reader = DirectReador.FindReader(node) ?? new DirectReador(node);
            return true;
        }

        public bool Connect()
        {
            return reader != null;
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
    /// Задача сбора данных.
    /// </summary>
    public class TaskInfo
    {
        public ICancel Cancel;
        public bool Canceled;
        public TaskIdent TaskIdnt;
    }

    public static class Qualities
    {
        public static string GetCommentQualities(int quality) => throw new NotImplementedException();
    }
}
