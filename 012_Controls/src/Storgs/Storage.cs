using System;
using System.Data;

namespace Storgs
{
    /// <summary>
    /// Результат операции с хранилищем.
    /// </summary>
    public enum StorageResponce
    {
        SUC,
        Connected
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

        public static void StripBOM(string file) => throw new NotImplementedException();
        public static bool RestoreDump(string binDir, string file, BDConfigTepl.BDConnectInfo info) => throw new NotImplementedException();
    }
}
