using System;
using ReaderTepl;

namespace ReaderDataProvider
{
    /// <summary>
    /// Сервер данных опроса для клиентских копий программы.
    /// </summary>
    public static class DataProviderServer
    {
        public static void StartServer(DirectReador reader, string host, int port) => throw new NotImplementedException();
    }
}
