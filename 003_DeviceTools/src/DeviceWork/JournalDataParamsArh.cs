using System;

namespace DeviceWork
{
    /// <summary>
    /// Журнал событий прибора: NameP1 names the journal; vals receives an ArrayList of
    /// ParametrValue whose Value is the event text.
    /// </summary>
    public class JournalDataParamsArh
    {
        public string NameP1;
        public DateTime DateStart;
        public DateTime DateEnd;
        public object vals;
    }
}
