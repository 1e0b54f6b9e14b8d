/*
 * Maps a device queue listing onto deviceQueueIt items; unlike the other parsers, DeserializeJSON
 * lets every exception through, and GetQueue catches it.
 */
using Newtonsoft.Json;
using Pulsar.LoraRpc.Input;

namespace Pulsar.LoraRpc.Output
{
    #region Data contracts
    
    internal class ResponseQueue
    {
        public deviceQueueIt[] deviceQueueItems { get; set; }

        public static ResponseQueue DeserializeJSON(string json_string)
        {
            return JsonConvert.DeserializeObject<ResponseQueue>(json_string);
        }
    }

    #endregion
}
