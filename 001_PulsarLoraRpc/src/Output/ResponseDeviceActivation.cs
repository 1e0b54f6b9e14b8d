/*
 * Maps the server's reply to a device activation query: the wrapper's single member holds frame
 * counters, the device address and session keys as strings, which Newtonsoft.Json fills by field
 * name. DeserializeJSON returns null when the JSON can't be mapped to these types.
 */
using Newtonsoft.Json;

namespace Pulsar.LoraRpc.Output
{
    public class ResponseDeviceActivation
    {
        public DeviceActivation deviceActivation;

        public static ResponseDeviceActivation DeserializeJSON(string data_json)
        {
            try
            {
                return JsonConvert.DeserializeObject<ResponseDeviceActivation>(data_json);
            }
            catch (JsonSerializationException)
            {
                return null;
            }
        }

        public class DeviceActivation
        {
            public int aFCntDown;
            public string appSKey;
            public string devAddr;
            public string devEUI;
            public int fCntUp;
            public string fNwkSIntKey;
            public int nFCntDown;
            public string nwkSEncKey;
            public string sNwkSIntKey;
        }
    }
}
