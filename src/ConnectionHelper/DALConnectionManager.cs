using System;
using System.Data.Common;
using System.Data.SqlClient;

using SRODL.Exceptions;
using SRODL.Exceptions.DAL;

using SafetyRally.Logger;

namespace TELNELIO.ConnectionHelper
{
    /// <summary>
    /// Controls the connections to the SQL Server database.
    /// This class is a singleton implementation.
    /// </summary>
    public sealed class DALConnectionManager
    {
        /// <summary>
        /// Class instance
        /// </summary>
        private static DALConnectionManager instance = null;

        private static readonly object instanceLock = new object();

        /// <summary>
        /// Each field holds a full connection-string fragment, such as "Data Source=srv", not the
        /// bare value.
        /// </summary>
        private static string dbServer;
        private static string dbName;
        private static string dbUser;
        private static string dbPass;

        private ISRLog log;

        private int nacionalityID;

        /// <summary>
        /// DALConnectionManager constructor.
        /// </summary>
        private DALConnectionManager()
        {
            log = SRLogManager.GetCommonLogger();
            log.Debug("Criada uma instância da DALConnectionManager");

            // Nationality starts at 1 until a caller sets it.
            nacionalityID = 1;
        }

        /// <summary>
        /// DataBase Server name getter and setter
        /// </summary>
        public static string ServerName
        {
            get
            {
                // The getter strips the prefix the setter added; reading it before any set throws,
                // because the field is still null.
                return dbServer.Substring("Data Source=".Length);
            }
            set
            {
                dbServer = "Data Source=" + value; ;
            }
        }

        /// <summary>
        /// DataBase name getter and setter
        /// </summary>
        public static string DatabaseName
        {
            get
            {
                return dbName.Substring("Initial Catalog=".Length);
            }
            set
            {
                dbName = "Initial Catalog=" + value;
            }
        }

        /// <summary>
        /// DataBase username getter and setter
        /// </summary>
        public static string UserName
        {
            get
            {
                return dbUser.Substring("User ID=".Length);
            }
            set
            {
                dbUser = "User ID=" + value;
            }
        }

        /// <summary>
        /// DataBase password getter and setter
        /// </summary>
        public static string Password
        {
            get
            {
                return dbPass.Substring("Password=".Length);
            }
            set
            {
                dbPass = "Password=" + value;
            }
        }

        /// <summary>
        /// Property that creates a new connection to the DataBase
        /// </summary>
        public SqlConnection Connection
        {
            get
            {
                // Settings that were never set are left out, so SqlConnection applies its own
                // defaults for them. The builder quotes each value, so a ';' in it stays part of
                // the value. Each read returns a new, unopened connection.
                DbConnectionStringBuilder connectionString = new DbConnectionStringBuilder();
                if (dbServer != null) connectionString.Add("Data Source", ServerName);
                if (dbName != null) connectionString.Add("Initial Catalog", DatabaseName);
                if (dbUser != null) connectionString.Add("User ID", UserName);
                if (dbPass != null) connectionString.Add("Password", Password);

                return new SqlConnection(connectionString.ConnectionString);
            }
        }

        public int Nacionality
        {
            set
            {
                this.nacionalityID = value;
            }
            get
            {
                return nacionalityID;
            }
        }

        /// <summary>
        /// Returns the DALConnectionManager unique instance
        /// </summary>
        public static DALConnectionManager GetInstance()
        {
            // The lock keeps two threads arriving first from each building an instance.
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new DALConnectionManager();
                }
            }

            return instance;
        }

        //<summary>
        /// Tests a connection to the database with a certain username and password
        /// </summary>
        /// <param name="server">DataBase Server name</param>
        /// <param name="database">DataBase name</param>
        /// <param name="username">DataBase username</param>
        /// <param name="password">DataBase password</param>
        public static void TestarLigacao(String server, String database, String username, String password)
        {
            // Builds the same shape of string as Connection but from the arguments, without
            // touching the stored settings.
            DbConnectionStringBuilder connectionString = new DbConnectionStringBuilder();
            if (server != null) connectionString.Add("Data Source", server);
            if (database != null) connectionString.Add("Initial Catalog", database);
            if (username != null) connectionString.Add("User ID", username);
            if (password != null) connectionString.Add("Password", password);

            try
            {
                SqlConnection myConnection = new SqlConnection(connectionString.ConnectionString);
                myConnection.Open();
                myConnection.Close();
            }
            catch (Exception)
            {
                // The cause is not passed on; every failure here shows up as a bare
                // CannotConnectException.
                throw new CannotConnectException();
            }
        }
    }
}
