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
        private IDbConnection connection;

        public PostGR1(IDbConnection connection)
        {
            this.connection = connection;
        }

        public StorageResponce Connect(InfoConnectPostGr info)
        {
            connection = PostgresHelper.Open(info.HostName, info.Port, info.BDName, info.UserName, info.Password);
            return connection != null ? StorageResponce.SUC : StorageResponce.Error;
        }

        /// <summary>
        /// The names of the server's databases, templates left out; false (the reason is logged)
        /// when they cannot be read.
        /// </summary>
        public bool GetDatabaseList(out string[] names)
        {
            names = null;
            try
            {
                var list = new System.Collections.Generic.List<string>();
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT datname FROM pg_database WHERE NOT datistemplate";
                    using (IDataReader reader = command.ExecuteReader())
                        while (reader.Read())
                            list.Add(reader.GetString(0));
                }
                names = list.ToArray();
                return true;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Creates the database, owned by the connected user; false (the reason is logged) when it
        /// cannot be created, also when it exists.
        /// </summary>
        public bool New(string name)
        {
            try
            {
                Execute("CREATE DATABASE " + Quote(name));
                return true;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error(ex, name);
                return false;
            }
        }

        public void Drop(string name)
        {
            Execute("DROP DATABASE " + Quote(name));
        }

        public void Disconnect()
        {
            connection?.Close();
            connection = null;
        }

        private void Execute(string sql)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        // A database name is an identifier, not a value, so it is quoted instead of passed as a
        // parameter; it keeps its case, as GetDatabaseList lists it.
        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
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

        /// <summary>
        /// Removes the UTF-8 byte order mark from the start of the file, if it has one; a missing
        /// file has none.
        /// </summary>
        public static void StripBOM(string file)
        {
            if (!File.Exists(file))
                return;
            byte[] content = System.IO.File.ReadAllBytes(file);
            if (content.Length >= 3 && content[0] == 0xEF && content[1] == 0xBB && content[2] == 0xBF)
                System.IO.File.WriteAllBytes(file, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Skip(content, 3)));
        }

        /// <summary>
        /// Restores into the database a backup made by pg_dump -Fc (pg_restore, replacing the
        /// objects it holds) or a SQL script (psql); binDir is the tools' folder, null or empty
        /// for PATH. False (the tool's output logged) when it failed, or the file is missing.
        /// </summary>
        public static bool RestoreDump(string binDir, string file, BDConfigTepl.BDConnectInfo info)
        {
            if (!File.Exists(file))
            {
                Logging.Logger.Error(string.Format("Файл \"{0}\" не найден", file));
                return false;
            }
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
