/*
 * Reads fCnt from the reply to a queue post; SetQueue returns it, or -1 when DeserializeJSON
 * yields null on a mapping failure.
 */
using Newtonsoft.Json;

namespace Pulsar.LoraRpc.Output
{

    internal class ResponsePostQueue
    {
        public int fCnt;

        public static ResponsePostQueue DeserializeJSON(string json_string)
        {
            try
            {
                return JsonConvert.DeserializeObject<ResponsePostQueue>(json_string);
            }
            catch (JsonSerializationException)
            {
                return null;
            }
        }
    }
}
