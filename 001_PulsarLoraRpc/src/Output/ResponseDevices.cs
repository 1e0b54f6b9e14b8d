/*
 * Data contracts for one page of a device listing: totalCount is the size of the whole list and
 * result holds the devices on this page. Get_devEUIs uses totalCount to decide whether to fetch
 * another page and reads each item's name and devEUI.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Pulsar.LoraRpc.Output
{
    internal class ResponseDevices
    {
        public int totalCount { get; set; }

        public List<DeviceItem> result;

        /// <summary>
        /// Returns null only on JsonSerializationException; malformed JSON text raises
        /// JsonReaderException, which reaches the caller.
        /// </summary>
        public static ResponseDevices DeserializeJSON(string data_json)
        {
            try
            {
                return JsonConvert.DeserializeObject<ResponseDevices>(data_json);
            }
            catch (JsonSerializationException)
            {
                return null;
            }
        }
    }

    internal class DeviceItem
    {
        public string applicationID { get; set; }

        public string description { get; set; }

        public string devEUI { get; set; }

        public string deviceProfileID { get; set; }

        public string deviceProfileName { get; set; }

        public int deviceStatusBattery { get; set; }

        public int deviceStatusBatteryLevel { get; set; }

        public bool deviceStatusBatteryLevelUnavailable { get; set; }

        public bool deviceStatusExternalPowerSource { get; set; }

        public int deviceStatusMargin { get; set; }

        public string lastSeenAt { get; set; }

        public string name { get; set; }
    }
}
