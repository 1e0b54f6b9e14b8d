using System;

namespace DeviceWork
{
    /// <summary>
    /// Значение параметра: время, значение и качество (192 - достоверно, 4 - ошибка
    /// конфигурации, 12 - отказ прибора).
    /// </summary>
    public class ParametrValue
    {
        public DateTime Time;
        public object Value;
        public int Qualit;
    }
}
