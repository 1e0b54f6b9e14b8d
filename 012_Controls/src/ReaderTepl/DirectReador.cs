using System;
using System.Collections.Generic;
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

        public static DirectReador FindReader(BDNode node) => throw new NotImplementedException();

        public event EventHandler PointsAvailable;
        public event EventHandler PointsMissing;

        public BDNode DbNode;
        public TaskControlInfo TaskControl;
        public IEnumerable<ConnectRead> ConnectReads => throw new NotImplementedException();
        public IEnumerable<ConnectRead> UspdReads => throw new NotImplementedException();
        public ConnectType.enTypeConnect Type;

        public void Start() => throw new NotImplementedException();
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
        public bool SetStartConfig(BDNode node) => throw new NotImplementedException();
        public bool Connect() => throw new NotImplementedException();
        public bool Start() => throw new NotImplementedException();
        public void Stop() => throw new NotImplementedException();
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
