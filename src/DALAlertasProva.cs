/*
 * Stores and reads AlertasProva rows, each linking a ProvaID and SafetyBoxID to a Valor, a
 * ProtocoloID and an Activo flag. Insert, Delete and Update run stored procedures against the
 * IAlertasProva given to the constructor and require a return value of 1. The three readers run
 * parameterised SELECTs with an explicit column list and build new AlertasProva objects. Each call
 * takes the connection from DALConnectionManager, opens it only when it is closed, and closes it
 * again in finally. Connection failures become CannotConnectException and SQL errors become
 * DBMessage with the server error number; every other exception is rethrown as it is.
 */
namespace TELNELIO {
    using SRODL.ClassDefinition;
    using SRODL.Interfaces;
    using SRODL.Exceptions.DAL;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using TELNELIO.Utils;
    using TELNELIO.ConnectionHelper;
    using System;
    using System.Collections;
    using SafetyRally.Logger;
    
    
    /// <summary>
    /// Summary description for DALAlertasProva.
    /// </summary>
    public class DALAlertasProva : IDALAlertasProva, IDALStructure {
        /// <summary>
        /// The alert that Insert, Delete and Update write. It is set only in the constructor.
        /// </summary>
        private IAlertasProva alerta;
        private ISRLog log;

        #region Constructors

        /// <summary>
        /// Constructor for AlertasProva
        /// </summary>
        /// <param name="alert">Reference to AlertasProva
        /// object were retrieving info
        /// or inserting/updating.</param>
        public DALAlertasProva(IAlertasProva alert) {
            this.log = SRLogManager.GetCommonLogger();
            log.Debug("Creating object DALAlertasProva");
            this.alerta = alert;
        }

        #endregion
        #region Insert

        /// <summary>
        /// Adds a new alerta to the database.
        /// Uses the IAlertasProva reference passed as a
        /// parameter in the constructor to insert the data.
        /// </summary>
        public void Insert() {
            this.log.Debug("Initializing AlertasProva insert method");
            SqlConnection connection = null;
            try {
                try {
                    try {
                        // Opens only a connection that is not already open. An exception here,
                        // even a SqlException from Open, becomes CannotConnectException rather
                        // than DBMessage.
                        connection = DALConnectionManager.GetInstance().Connection;
                        if (connection.State != ConnectionState.Open) {
                            connection.Open();
                        }
                        log.Debug("Database Connection established");
                    } catch (Exception ex) {
                        throw new CannotConnectException(ex);
                    }

                    // All five fields, Activo included, go to [dbo].[InserirAlertasProva].
                    string query = "[dbo].[InserirAlertasProva]";
                    SqlCommand command = new SqlCommand(query, connection);
                    command.Parameters.AddWithValue("@ProvaID",
                        DBNullValidator.DBNull(alerta.ProvaID));
                    command.Parameters.AddWithValue("@SafetyBoxID",
                        DBNullValidator.DBNull(alerta.SafetyBoxID));
                    command.Parameters.AddWithValue("@Valor",
                        DBNullValidator.DBNull(alerta.Valor));
                    command.Parameters.AddWithValue("@ProtocoloID",
                        DBNullValidator.DBNull(alerta.ProtocoloID));
                    command.Parameters.AddWithValue("@Activo",
                        DBNullValidator.DBNull(alerta.Activo));
                    command.Parameters.Add("@retValue", SqlDbType.Int);
                    command.Parameters["@retValue"].Direction =
                        ParameterDirection.ReturnValue;
                    command.CommandType = CommandType.StoredProcedure;

                    command.ExecuteNonQuery();
                    // The RETURN code is filled only after ExecuteNonQuery. A result of 0, or any
                    // value other than 1, throws NotInsertedException.
                    Int32 retValue = (Int32)command.Parameters["@retValue"].Value;
                    if (retValue != 1) {
                        throw new NotInsertedException("AlertasProva");
                    }
                    log.Debug("AlertasProva insertion succeded");
                } catch (SqlException ex) {
                    // Only the SQL error number reaches DBMessage.
                    throw new DBMessage(ex.Number);
                } catch {
                    // NotInsertedException and CannotConnectException pass through unchanged.
                    throw;
                }
            } finally {
                // Runs whether the insert succeeded or threw, and closes the connection only if it
                // is open.
                if (connection != null && connection.State == ConnectionState.Open) {
                    connection.Close();
                }
            }
        }

        #endregion
        #region Delete
        /// <summary>
        /// Deletes a AlertasProva from the database.
        /// Uses the IAlertasProva reference passed
        /// as a parameter in the constructor to delete the data.
        /// </summary>
        public void Delete() {
            this.log.Debug("Initializing AlertasProva erasing method ");
            SqlConnection connection = null;
            try {
                try {
                    try {
                        connection = DALConnectionManager.GetInstance().Connection;
                        if (connection.State != ConnectionState.Open) {
                            connection.Open();
                        }
                    } catch (Exception ex) {
                        throw new CannotConnectException(ex);
                    }
                    // The alert is identified to [dbo].[ApagarAlertasProva] by ProvaID,
                    // SafetyBoxID, Valor and ProtocoloID. Activo is not sent.
                    string query = "[dbo].[ApagarAlertasProva]";
                    SqlCommand command = new SqlCommand(query, connection);
                    command.Parameters.AddWithValue("@ProvaID",
                        DBNullValidator.DBNull(alerta.ProvaID));
                    command.Parameters.AddWithValue("@SafetyBoxID",
                        DBNullValidator.DBNull(alerta.SafetyBoxID));
                    command.Parameters.AddWithValue("@Valor",
                        DBNullValidator.DBNull(alerta.Valor));
                    command.Parameters.AddWithValue("@ProtocoloID",
                        DBNullValidator.DBNull(alerta.ProtocoloID));
                    // Receives the procedure's RETURN code once the command has run.
                    command.Parameters.Add("@retValue", SqlDbType.Int);
                    command.Parameters["@retValue"].Direction =
                        ParameterDirection.ReturnValue;
                    command.CommandType = CommandType.StoredProcedure;
                    command.ExecuteNonQuery();
                    Int32 retValue = -1;
                    retValue = (Int32)command.Parameters["@retValue"].Value;
                    // Any return value other than 1 raises NotDeletedException, and the finally
                    // block still closes the connection afterwards.
                    if (retValue != 1) {
                        throw new NotDeletedException("AlertasProva");
                    }
                    this.log.Debug("AlertasProva deletion succeded");
                } catch (SqlException ex) {
                    throw new DBMessage(ex.Number);
                } catch {
                    throw;
                }
            } finally {
                if (connection != null && connection.State == ConnectionState.Open) {
                    connection.Close();
                }
            }
        }

        #endregion
        #region Update

        /// <summary>
        /// Sends all five fields to [dbo].[ActualizarAlertasProva]. A return value other than 1
        /// raises NotInsertedException, the same type Insert uses, so code handling a failed update
        /// must catch NotInsertedException.
        /// </summary>
        public void Update() {
            this.log.Debug("Initializing AlertasProva insert method");
            SqlConnection connection = null;
            try {
                try {
                    try {
                        connection = DALConnectionManager.GetInstance().Connection;
                        if (connection.State != ConnectionState.Open) {
                            connection.Open();
                        }
                        // Logged only after the connection is open or was already open; a failure
                        // to open skips this line and throws CannotConnectException.
                        log.Debug("Database Connection established");
                    } catch (Exception ex) {
                        throw new CannotConnectException(ex);
                    }

                    string query = "[dbo].[ActualizarAlertasProva]";
                    SqlCommand command = new SqlCommand(query, connection);
                    command.Parameters.AddWithValue("@ProvaID",
                        DBNullValidator.DBNull(alerta.ProvaID));
                    command.Parameters.AddWithValue("@SafetyBoxID",
                        DBNullValidator.DBNull(alerta.SafetyBoxID));
                    command.Parameters.AddWithValue("@Valor",
                        DBNullValidator.DBNull(alerta.Valor));
                    command.Parameters.AddWithValue("@ProtocoloID",
                        DBNullValidator.DBNull(alerta.ProtocoloID));
                    command.Parameters.AddWithValue("@Activo",
                        DBNullValidator.DBNull(alerta.Activo));
                    command.Parameters.Add("@retValue", SqlDbType.Int);
                    command.Parameters["@retValue"].Direction =
                        ParameterDirection.ReturnValue;
                    command.CommandType = CommandType.StoredProcedure;
                    command.ExecuteNonQuery();
                    Int32 retValue = (Int32)command.Parameters["@retValue"].Value;
                    if (retValue != 1) {
                        throw new NotInsertedException("AlertasProva");
                    }
                    log.Debug("AlertasProva update succeded");
                } catch (SqlException ex) {
                    throw new DBMessage(ex.Number);
                } catch {
                    throw;
                }
            } finally {
                if (connection != null && connection.State == ConnectionState.Open) {
                    connection.Close();
                }
            }
        }

        #endregion

        /// <summary>
        /// Reads every AlertasProva row into a new object. The explicit column list fixes the
        /// ordinals 0 to 4 used below, so extra table columns do not shift them. An empty table
        /// yields an empty list, not null.
        /// </summary>
        public ArrayList GetAllObjects() {
            this.log.Debug("Initializing AlertasProva GetAllObjects method");
            SqlConnection connection = null;
            ArrayList alertasProvaList = new ArrayList();
            try {
                try {
                    try {
                        connection = DALConnectionManager.GetInstance().Connection;
                        if (connection.State != ConnectionState.Open) {
                            connection.Open();
                        }
                    } catch (Exception ex) {
                        throw new CannotConnectException(ex);
                    }
                    SqlCommand com = new SqlCommand(
                    "SELECT ProvaID, SafetyBoxID, Valor, ProtocoloID, Activo" +
                    " FROM [AlertasProva]",
                    connection);

                    //Execute the query
                    SqlDataReader reader = com.ExecuteReader();
                    SmartDataReader dataReader = new SmartDataReader(reader);
                    while (dataReader.Read()) {
                        IAlertasProva alertasProva =
                            new AlertasProva();
                        alertasProva.ProvaID = dataReader.GetInt32(0);
                        alertasProva.SafetyBoxID = dataReader.GetInt32(1);
                        // Valor is read as a string, the same type GetAlertasProvaByID binds when
                        // it matches on Valor.
                        alertasProva.Valor = dataReader.GetString(2);
                        alertasProva.ProtocoloID = dataReader.GetInt32(3);
                        alertasProva.Activo = dataReader.GetBoolean(4);
                        alertasProvaList.Add(alertasProva);
                    }
                    log.DebugFormat(
                        "Returning {0} AlertasProva",
                        alertasProvaList.Count);
                } catch (SqlException ex) {
                    throw new DBMessage(ex.Number);
                } catch {
                    throw;
                }
            } finally {
                if (connection != null && connection.State == ConnectionState.Open) {
                    connection.Close();
                }
            }
            return alertasProvaList;
        }

        /// <summary>
        /// Returns every alert stored for one ProvaID and SafetyBoxID pair. There may be several
        /// rows, or none, in which case the list is empty.
        /// </summary>
        public ArrayList GetAlertasProvaByProvaAndSafetyBox(int ProvaID, int SafetyBoxID) {
            this.log.Debug("Initializing AlertasProva GetAlertasProvaByProvaAndSafetyBox method");
            SqlConnection connection = null;
            ArrayList alertasProvaList = new ArrayList();
            try {
                try {
                    try {
                        connection = DALConnectionManager.GetInstance().Connection;
                        if (connection.State != ConnectionState.Open) {
                            connection.Open();
                        }
                    } catch (Exception ex) {
                        throw new CannotConnectException(ex);
                    }
                    SqlCommand com = new SqlCommand(
                    "SELECT ProvaID, SafetyBoxID, Valor, ProtocoloID, Activo" +
                    " FROM [AlertasProva] WHERE ProvaID = @PID AND SafetyBoxID = @SID",
                    connection);

                    // AddWithValue infers int for both ids, the same type the reader returns for
                    // these columns at ordinals 0 and 1.
                    com.Parameters.AddWithValue("@PID", ProvaID);
                    com.Parameters.AddWithValue("@SID", SafetyBoxID);

                    //Execute the query
                    SqlDataReader reader = com.ExecuteReader();
                    SmartDataReader dataReader = new SmartDataReader(reader);
                    while (dataReader.Read()) {
                        IAlertasProva alertasProva =
                            new AlertasProva();
                        alertasProva.ProvaID = dataReader.GetInt32(0);
                        alertasProva.SafetyBoxID = dataReader.GetInt32(1);
                        alertasProva.Valor = dataReader.GetString(2);
                        alertasProva.ProtocoloID = dataReader.GetInt32(3);
                        alertasProva.Activo = dataReader.GetBoolean(4);
                        alertasProvaList.Add(alertasProva);
                    }
                    log.DebugFormat(
                        "Returning {0} AlertasProva",
                        alertasProvaList.Count);
                } catch (SqlException ex) {
                    throw new DBMessage(ex.Number);
                } catch {
                    throw;
                }
            } finally {
                if (connection != null && connection.State == ConnectionState.Open) {
                    connection.Close();
                }
            }
            return alertasProvaList;
        }

        /// <summary>
        /// Finds a single alert by ProvaID, SafetyBoxID and Valor together. Unlike GetCartaoByID in
        /// DALCartao, it returns null when nothing matches.
        /// </summary>
        public IAlertasProva GetAlertasProvaByID(int ProvaID, int SafetyBoxID, string Valor) {
            this.log.Debug("Initializing AlertasProva GetAlertasProvaByID method");
            SqlConnection connection = null;
            // Stays null unless a row is read, which is what makes the null return possible.
            IAlertasProva alertasProva = null;
            try {
                try {
                    try {
                        connection = DALConnectionManager.GetInstance().Connection;
                        if (connection.State != ConnectionState.Open) {
                            connection.Open();
                        }
                    } catch (Exception ex) {
                        throw new CannotConnectException(ex);
                    }
                    SqlCommand com = new SqlCommand(
                    "SELECT ProvaID, SafetyBoxID, Valor, ProtocoloID, Activo" +
                    " FROM [AlertasProva] WHERE ProvaID = @PID " +
                    "AND SafetyBoxID = @SID AND Valor = @V",
                    connection);

                    com.Parameters.AddWithValue("@PID", ProvaID);
                    com.Parameters.AddWithValue("@SID", SafetyBoxID);
                    // A string Valor is sent as nvarchar, so the comparison follows the column's
                    // collation on the server.
                    com.Parameters.AddWithValue("@V", Valor);

                    //Execute the query
                    SqlDataReader reader = com.ExecuteReader();
                    SmartDataReader dataReader = new SmartDataReader(reader);
                    // if rather than while: only the first matching row is read, and any further
                    // matches are ignored.
                    if (dataReader.Read()) {
                        alertasProva =
                            new AlertasProva();
                        alertasProva.ProvaID = dataReader.GetInt32(0);
                        alertasProva.SafetyBoxID = dataReader.GetInt32(1);
                        alertasProva.Valor = dataReader.GetString(2);
                        alertasProva.ProtocoloID = dataReader.GetInt32(3);
                        alertasProva.Activo = dataReader.GetBoolean(4);
                    }
                    // Logs whether a row was found, so a null result leaves a "not found" entry in
                    // the log.
                    if (alertasProva != null) {
                        log.Debug("Returning AlertasProva");
                    } else {
                        log.Debug("AlertasProva Not Found");
                    }
                } catch (SqlException ex) {
                    throw new DBMessage(ex.Number);
                } catch {
                    throw;
                }
            } finally {
                if (connection != null && connection.State == ConnectionState.Open) {
                    connection.Close();
                }
            }
            return alertasProva;
        }
    }
}
