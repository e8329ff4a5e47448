// SQL Server stand-in: a connection to a "server" that is a folder, whose databases are SQLite files in it.
using System.Data.Common;
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection
    {
        private readonly string server;
        private readonly string database;

        /// <summary>
        /// Keys other than server and database are ignored here, while SqlClient throws
        /// ArgumentException for a keyword it does not support.
        /// </summary>
        public SqlConnection(string connectionString)
        {
            // Parsed as SqlClient does: quoted values may hold ';', and a malformed string throws ArgumentException.
            var settings = new DbConnectionStringBuilder { ConnectionString = connectionString ?? "" };
            foreach (string key in settings.Keys)
            {
                string value = Convert.ToString(settings[key]);
                if (key == "data source" || key == "server") server = value;
                else if (key == "initial catalog" || key == "database") database = value;
            }
        }

        internal SqliteConnection Sqlite { get; private set; }

        internal SqlTransaction Transaction { get; set; }

        /// <summary>The table this session has SET IDENTITY_INSERT ON for, if any.</summary>
        internal string IdentityInsert { get; set; }

        public ConnectionState State => Sqlite == null ? ConnectionState.Closed : ConnectionState.Open;

        /// <summary>
        /// Opening an already open connection here replaces its SQLite connection, while SqlClient
        /// throws InvalidOperationException.
        /// </summary>
        public void Open()
        {
            if (string.IsNullOrEmpty(server) || !Directory.Exists(server))
                throw new SqlException(53, "A network-related error occurred while establishing a connection to SQL Server. The server was not found or was not accessible.");
            string name = string.IsNullOrEmpty(database) ? "master" : database;
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = DatabaseFile(name),
                // A named database must exist (CREATE DATABASE makes it); the server's own, master, is made on first use.
                Mode = name == "master" ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite,
                ForeignKeys = true,
                DefaultTimeout = 30,
            };
            var connection = new SqliteConnection(builder.ToString());
            try
            {
                connection.Open();
            }
            catch (SqliteException e)
            {
                connection.Dispose();
                throw new SqlException(4060, "Cannot open database \"" + database + "\" requested by the login. " + e.Message, e);
            }
            Sqlite = connection;
            SqlValues.AddFunctions(connection);
        }

        /// <summary>CREATE DATABASE: a new database file in the server's folder (an empty file is an empty SQLite database).</summary>
        internal void CreateDatabase(string name)
        {
            string file = DatabaseFile(name);
            if (File.Exists(file))
                throw new SqlException(1801, "Database '" + name + "' already exists. Choose a different database name.");
            File.Create(file).Dispose();
        }

        private string DatabaseFile(string name) => Path.Combine(server, name + ".sqlite");

        public void Close()
        {
            if (Sqlite == null) return;
            Transaction?.Dispose();
            Transaction = null;
            IdentityInsert = null;
            Sqlite.Dispose();
            Sqlite = null;
        }

        /// <summary>
        /// A second BeginTransaction here replaces the pending one, while SqlClient throws
        /// InvalidOperationException because it does not support parallel transactions.
        /// </summary>
        public SqlTransaction BeginTransaction()
        {
            if (Sqlite == null)
                throw new InvalidOperationException("BeginTransaction requires an open and available Connection.");
            Transaction = new SqlTransaction(this, Sqlite.BeginTransaction());
            return Transaction;
        }
    }

    public sealed class SqlTransaction : IDisposable
    {
        private readonly SqlConnection connection;

        internal SqlTransaction(SqlConnection connection, SqliteTransaction sqlite)
        {
            this.connection = connection;
            Sqlite = sqlite;
        }

        internal SqliteTransaction Sqlite { get; private set; }

        /// <summary>
        /// Committing a finished transaction throws NullReferenceException here, while SqlClient
        /// throws InvalidOperationException.
        /// </summary>
        public void Commit()
        {
            Sqlite.Commit();
            Dispose();
        }

        public void Rollback()
        {
            Sqlite.Rollback();
            Dispose();
        }

        public void Dispose()
        {
            Sqlite?.Dispose();
            Sqlite = null;
            if (connection.Transaction == this) connection.Transaction = null;
        }
    }
}
