using System;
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
        private static DALConnectionManager sqlCon = null;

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
                // defaults for them. Each read returns a new, unopened connection.
                String connectionString = (dbServer != null ? (dbServer + ";") : "")
                + (dbName != null ? (dbName + ";") : "")
                + (dbUser != null ? (dbUser + ";") : "")
                + (dbPass != null ? dbPass : "");

                return new SqlConnection(connectionString);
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
            // This lazy creation has no lock, so two threads arriving first can each build an
            // instance.
            if (sqlCon == null)
            {
                sqlCon = new DALConnectionManager();
            }

            return sqlCon;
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
            String connectionString = (server != null ? ("Data Source=" + server + ";") : "")
                                    + (database != null ? ("Initial Catalog=" + database + ";") : "")
                                    + (username != null ? ("User ID=" + username + ";") : "")
                                    + (password != null ? "Password=" + password : "");

            try
            {
                SqlConnection myConnection = new SqlConnection(connectionString);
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
