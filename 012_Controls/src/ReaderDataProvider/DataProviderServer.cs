using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using ReaderTepl;

namespace ReaderDataProvider
{
    /// <summary>
    /// Сервер данных опроса для клиентских копий программы.
    /// </summary>
    public static class DataProviderServer
    {
        private static TcpServerChannel channel;
        private static DirectReador published;

        /// <summary>
        /// Publishes the reader over .NET remoting at tcp://host:port/DirectReador, in place of
        /// the one published before; a port that is taken gives a SocketException.
        /// </summary>
        public static void StartServer(DirectReador reader, string host, int port)
        {
            if (channel == null)
            {
                channel = new TcpServerChannel(new Hashtable { ["name"] = "DirectReador", ["port"] = port, ["bindTo"] = host }, null);
                ChannelServices.RegisterChannel(channel, false);
            }
            if (published != null)
                RemotingServices.Disconnect(published);
            RemotingServices.Marshal(reader, "DirectReador");
            published = reader;
        }
    }
}
