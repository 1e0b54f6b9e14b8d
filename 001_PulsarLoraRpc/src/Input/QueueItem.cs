/*
 * Builds the body of a queue post: QueueItem nests one deviceQueueIt under the deviceQueueItem key
 * and ToString serializes it, while ResponseQueue reuses deviceQueueIt when it reads a queue back.
 */
using Newtonsoft.Json;

namespace Pulsar.LoraRpc.Input
{

    internal class QueueItem
    {

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public deviceQueueIt deviceQueueItem = new deviceQueueIt();
    }

    public class deviceQueueIt
    {
        public bool confirmed;
        public string data;
        public string devEUI;
        public int fCnt;  // FRAME COUNTER
        public int fPort;
        public string jsonObject;
    }
}
