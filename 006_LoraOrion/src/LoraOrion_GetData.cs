/*
 * Builds a data request for a time window, writing both bounds as text with a time-zone offset and
 * defaulting to five records in ascending order.
 */
using System;

namespace LoraOrion
{
    public class LoraOrion_GetData : LoraOrion_Base
    {
        /// <summary>
        /// The trailing z adds the hour offset, so a bound reads like 12:00:00 +3.
        /// </summary>
        const string FormatDate = "yyyy-MM-dd HH:mm:ss z";

        public LoraOrion_GetData(DateTime _date_from, DateTime _date_to)
        {
            cmd = "get_data_req";
            descending = false;

            operation_id = "Pulsar_Lora";

            date_from = _date_from.ToString(FormatDate);
            date_to = _date_to.ToString(FormatDate);
            limit = 5;
        }

        public string operation_id;
        public string date_from          {get; private set; }
        public string date_to            {get; private set; }
        public string devEui;
        public string devAddr;
        public string appId;
        public uint limit;
        public bool descending;
    }
}
