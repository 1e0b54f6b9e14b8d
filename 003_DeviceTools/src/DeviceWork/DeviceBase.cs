using System;
using SerialTepl;

namespace DeviceWork
{
    /// <summary>
    /// Базовый класс драйвера прибора учета. A driver overrides what its meter supports; the
    /// base answers every other operation with NotSupportedException.
    /// </summary>
    public class DeviceBase
    {
        /// <summary>
        /// Сведения о приборе, которые выдает GetInfo.
        /// </summary>
        public enum DeviceInfo
        {
            Name
        }

        /// <summary>
        /// Канал связи с прибором.
        /// </summary>
        public virtual IConnectorSerial ComPort { get; set; }

        /// <summary>
        /// Тип прибора.
        /// </summary>
        public virtual int Model { get; set; }

        /// <summary>
        /// Чтение одного текущего параметра.
        /// </summary>
        public virtual ParametrValue GetCurrPar(string NameP1, string NameP2, string NameP3, string NameP4, string NameP5)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Чтение текущих параметров: fills val of each entry, one GetCurrPar at a time.
        /// </summary>
        public virtual void GetCurrPars(ParamVal[] PVs)
        {
            foreach (ParamVal p in PVs)
                p.val = GetCurrPar(p.NameP1, p.NameP2, p.NameP3, p.NameP4, p.NameP5);
        }

        /// <summary>
        /// Запись текущих параметров (val.Value of each entry). Returns, in the same order, the
        /// time and quality of each write.
        /// </summary>
        public virtual ParametrValue[] NewCurrPars(ParamVal[] PVs)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Чтение архивов: fills vals of each entry with the records from DateStart to DateEnd.
        /// </summary>
        public virtual void GetArhPars(ParamValArh[] PVs)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Чтение журнала событий: fills vals with the events from DateStart to DateEnd.
        /// </summary>
        public virtual void GetJournalData(JournalDataParamsArh journal)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Position of the expected answer sbOut in the received text sbIn, -1 when it is missing.
        /// </summary>
        public virtual int FindE(string sbIn, string sbOut)
        {
            throw new NotSupportedException();
        }

        public virtual string GetInfo(DeviceInfo di)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Разбор пакета, присланного прибором без запроса.
        /// </summary>
        public virtual ParametrsValuesRecieved ParsePacket(ref byte[] bs)
        {
            throw new NotSupportedException();
        }
    }
}
