namespace Database
{
    /// <summary>
    /// Параметры подключения к серверу базы данных.
    /// </summary>
    public class ConnectionParameters
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string Database { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// login@host:port/database, as the launcher shows it.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}@{1}:{2}/{3}", Login, Host, Port, Database);
        }
    }
}
