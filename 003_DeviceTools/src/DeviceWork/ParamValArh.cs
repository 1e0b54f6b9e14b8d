using System;

namespace DeviceWork
{
    /// <summary>
    /// Архивный параметр: NameP3 is the archive type (1 - час, 2 - сутки, 3 - месяц,
    /// 4 - полчаса); vals receives an ArrayList of ParametrValue.
    /// </summary>
    public class ParamValArh
    {
        public string NameP1;
        public string NameP2;
        public string NameP3;
        public DateTime DateStart;
        public DateTime DateEnd;
        public object vals;
    }
}
