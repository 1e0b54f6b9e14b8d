using System.Threading;
using SerialTepl;

namespace DeviceWork
{
    /// <summary>
    /// Starts of the ThreadRead operations: each runs once on a worker thread and reports
    /// through its On… handler.
    /// </summary>
    public partial class ThreadRead
    {
        /// <summary>
        /// Чтение текущих параметров.
        /// </summary>
        public void StartRead(IConnectorSerial ConnectSerial, ParamVal[] parvals, DeviceBase dev)
        {
            this.currentparvals = parvals;
            Start(this.mReadCurrent, ConnectSerial, dev);
        }

        /// <summary>
        /// Запись текущих параметров (val.Value of each entry).
        /// </summary>
        public void StartWrite(IConnectorSerial ConnectSerial, ParamVal[] parvals, DeviceBase dev)
        {
            this.currentparvals = parvals;
            Start(this.mWriteCurrent, ConnectSerial, dev);
        }

        /// <summary>
        /// Коррекция времени: parvals[0] is the clock, set from StartTimeCorrect in StepTime steps.
        /// </summary>
        public void StartCorrectTime(IConnectorSerial ConnectSerial, ParamVal[] parvals, DeviceBase dev)
        {
            this.currentparvals = parvals;
            Start(this.mCorrectTimeArhiv, ConnectSerial, dev);
        }

        /// <summary>
        /// Чтение архивов.
        /// </summary>
        public void StartReadArhiv(IConnectorSerial ConnectSerial, ParamValArh[] arhivvals, DeviceBase dev)
        {
            this.arhivparvals = arhivvals;
            Start(this.mReadArhiv, ConnectSerial, dev);
        }

        /// <summary>
        /// Чтение журналов.
        /// </summary>
        public void StartReadJournal(IConnectorSerial ConnectSerial, JournalDataParamsArh[] journals, DeviceBase dev)
        {
            this.journalvals = journals;
            Start(this.mReadJournal, ConnectSerial, dev);
        }

        private void Start(ThreadStart worker, IConnectorSerial ConnectSerial, DeviceBase dev)
        {
            this.dev = dev;
            if (dev != null)
                dev.ComPort = ConnectSerial;
            this.threadread = new Thread(worker) { IsBackground = true };
            this.threadread.Start();
        }
    }
}
