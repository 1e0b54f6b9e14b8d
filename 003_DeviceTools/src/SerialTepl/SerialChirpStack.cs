using Pulsar.LoraRpc;

namespace SerialTepl
{
    /// <summary>
    /// Канал LoRaWAN через сетевой сервер: requests go to the device Current_EUI as confirmed
    /// downlinks through the server's device queue.
    /// </summary>
    public class SerialChirpStack : IConnectorSerial
    {
        private readonly LoraClient client;

        /// <param name="client">A client with an open session on the network server.</param>
        public SerialChirpStack(LoraClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// DevEUI of the device the link talks to now.
        /// </summary>
        public string Current_EUI { get; set; }

        /// <summary>
        /// The link's settings are its network server client.
        /// </summary>
        public object GetConfig()
        {
            return client;
        }

        /// <summary>
        /// A radio link has no modem lines.
        /// </summary>
        public bool RTS { set { } }

        public bool DTR { set { } }

        /// <summary>
        /// Queues the bytes for the current device; returns the queue item's fCnt, -1 on failure.
        /// </summary>
        public int Send(byte[] data)
        {
            return client.SetQueue(Current_EUI, data);
        }
    }
}
