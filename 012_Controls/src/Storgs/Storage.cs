using System;
using System.Data;
using Npgsql;

namespace Storgs
{
    /// <summary>
    /// Результат операции с хранилищем.
    /// </summary>
    public enum StorageResponce
    {
        SUC,
        Connected,
        /// <summary>
        /// The server or database could not be reached.
        /// </summary>
        Error
    }

    public class InfoConnectPostGr
    {
        public string HostName;
        public int Port;
        public string BDName;
        public string UserName;
        public string Password;
    }

    /// <summary>
    /// Соединение администратора с сервером PostgreSQL.
    /// </summary>
    public class PostGR1
    {
        public PostGR1(IDbConnection connection) => throw new NotImplementedException();

        public StorageResponce Connect(InfoConnectPostGr info) => throw new NotImplementedException();
        public bool GetDatabaseList(out string[] names) => throw new NotImplementedException();
        public bool New(string name) => throw new NotImplementedException();
        public void Drop(string name) => throw new NotImplementedException();
        public void Disconnect() => throw new NotImplementedException();
    }

    public static class PostgresHelper
    {
        public const string DB_INITIAL_NAME = "postgres";

        /// <summary>
        /// An open connection to the database, or null (the reason is logged) when it cannot be
        /// opened.
        /// </summary>
        public static IDbConnection Open(string host, int port, string database, string user, string password)
        {
            var builder = new NpgsqlConnectionStringBuilder { Host = host, Port = port, Database = database, Username = user, Password = password, Pooling = false };
            var connection = new NpgsqlConnection(builder.ConnectionString);
            try
            {
                connection.Open();
                return connection;
            }
            catch (Exception ex)
            {
                connection.Dispose();
                Logging.Logger.Error(ex, string.Format("{0}:{1}/{2}", host, port, database));
                return null;
            }
        }

        public static void StripBOM(string file) => throw new NotImplementedException();
        public static bool RestoreDump(string binDir, string file, BDConfigTepl.BDConnectInfo info) => throw new NotImplementedException();
    }
}
