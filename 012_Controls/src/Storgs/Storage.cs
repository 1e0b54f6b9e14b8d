using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Npgsql;
using PlatformTools.ext;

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

        /// <summary>
        /// Restores into the database a backup made by pg_dump -Fc (pg_restore, replacing the
        /// objects it holds) or a SQL script (psql); binDir is the tools' folder, null or empty
        /// for PATH. False (the tool's output logged) when it failed.
        /// </summary>
        public static bool RestoreDump(string binDir, string file, BDConfigTepl.BDConnectInfo info)
        {
            byte[] head = new byte[5];
            using (FileStream stream = File.OpenRead(file))
                stream.Read(head, 0, head.Length);
            bool archive = Encoding.ASCII.GetString(head) == "PGDMP";
            string tool = archive ? "pg_restore" : "psql";
            string output = null;
            int code = ProcessHelper.ExecuteProgram(string.IsNullOrEmpty(binDir) ? tool : Path.Combine(binDir, tool),
                string.Format("-h {0} -p {1} -U {2} -d {3} {4} \"{5}\"", info.Host, info.Port, info.LoginAdmin, info.BDName, archive ? "--clean --if-exists" : "-q -v ON_ERROR_STOP=1 -f", file),
                new Dictionary<string, string> { { "PGPASSWORD", info.PasswordAdm } }, ref output);
            if (code != 0)
                Logging.Logger.Error(output);
            return code == 0;
        }
    }
}
