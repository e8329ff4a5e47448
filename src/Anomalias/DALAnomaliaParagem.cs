/*
 * Writes and reads AnomaliaParagem rows in SQL Server through ADO.NET. Insert, Update and Delete
 * act on the single IAnomaliaParagem given to the constructor and call stored procedures whose
 * RETURN status must be 1, while the two read methods build new AnomaliaParagem objects from
 * SELECT queries. Every method gets its connection from DALConnectionManager.GetInstance(), opens
 * it only when it is not already open, and closes it in a finally block. A failure to connect
 * reaches the caller as CannotConnectException, other SqlExceptions as DBMessage, and a status
 * other than 1 as a Not...Exception. Insert stores the new key in PK_ID, which Update and Delete
 * later send to identify the row.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Data;
using SRODL.ClassDefinition.Anomalias;
using SRODL.Exceptions.DAL;
using SRODL.Interfaces;
using TELNELIO.Utils;
using SafetyRally.Logger;
using log4net;
using TELNELIO.ConnectionHelper;

namespace TELNELIO.Anomalias
{
    /// <summary>
    /// Summary description for DALAnomaliaParagem.
    /// </summary>
    public class DALAnomaliaParagem : IDALAnomaliaParagem, IDALStructure
    {
        /// <summary>
        /// Record that Insert, Update and Delete act on. It is set once in the constructor and
        /// never replaced, so one instance of this class serves one record, and Insert writes its
        /// PK_ID back.
        /// </summary>
        private IAnomaliaParagem paragem;
        /// <summary>
        /// Logger from SRLogManager.GetCommonLogger(), used only for Debug tracing of each method's
        /// start and outcome.
        /// </summary>
        private ISRLog log;
        /// <summary>
        /// Constructor for the class DALAnomaliaParagem.
        /// </summary>
        /// <param name="par">Object of type IAnomaliaParagem</param>
        public DALAnomaliaParagem(IAnomaliaParagem par)
        {
            this.log = SRLogManager.GetCommonLogger();
            log.Debug("Creating object DALAnomaliaParagem");
            this.paragem = par;
        }
        /// <summary>
        /// Insert a object of type IAnomaliaParagem into database.
        /// </summary>
        public void Insert()
        {
            log.Debug("Initializing AnomaliaParagem insert method");
            SqlConnection conn = null;
            try
            {
                try
                {
                    // The connection comes from the manager and is not created here. Open is
                    // skipped when the connection is already open, because calling Open on an open
                    // SqlConnection throws InvalidOperationException.
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    log.Debug("Database Connection established");
                }
                catch (Exception e1)
                {
                    // Any failure while getting or opening the connection, including a
                    // SqlException from Open, is caught here first. It therefore reaches the
                    // caller as CannotConnectException, not DBMessage, because the outer catch
                    // (Exception) rethrows it unchanged.
                    throw new CannotConnectException(e1);
                }
                string strProc = "[dbo].[InserirAnomaliaParagem]";
                // PK_ID is not sent; the key of the new row is read back from the @DBID output
                // parameter. Each property passes through DBNullValidator.DBNull before it is
                // added.
                SqlCommand SQLComm = new SqlCommand(strProc, conn);
                //Define Parameters
                SQLComm.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(paragem.ProvaID));
                SQLComm.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(paragem.EtapaID));
                SQLComm.Parameters.AddWithValue("@VeiculoID", DBNullValidator.DBNull(paragem.VeiculoID));
                SQLComm.Parameters.AddWithValue("@dataParagem", DBNullValidator.DBNull(paragem.DataParagem));
                SQLComm.Parameters.AddWithValue("@latitude", DBNullValidator.DBNull(paragem.Latitude));
                SQLComm.Parameters.AddWithValue("@longitude", DBNullValidator.DBNull(paragem.Longitude));
                SQLComm.Parameters.AddWithValue("@observacoes", DBNullValidator.DBNull(paragem.Observacoes));
                SQLComm.Parameters.AddWithValue("@dataImpressao", DBNullValidator.DBNull(paragem.DataImpressao));
                // Receives the procedure's RETURN status, which is a different value from the row
                // count that ExecuteNonQuery returns.
                SQLComm.Parameters.Add("@retValue", SqlDbType.Int);
                SQLComm.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                // Output parameter that holds the new row's id. Its value can be read only after
                // ExecuteNonQuery has run.
                SQLComm.Parameters.Add("@DBID", SqlDbType.Int);
                SQLComm.Parameters["@DBID"].Direction = ParameterDirection.Output;
                //Define CommandType
                SQLComm.CommandType = CommandType.StoredProcedure;
                SQLComm.ExecuteNonQuery();
                // A status of 1 counts as success. Any other value, such as 0, raises
                // NotInsertedException and leaves PK_ID unchanged.
                int retValue = (int)SQLComm.Parameters["@retValue"].Value;
                if (retValue != 1)
                {
                    throw new NotInsertedException("AnomaliaParagem");
                }
                // Set only after the status check, so the held record gets a key only when the
                // insert reports success. Later Update and Delete calls send this value.
                paragem.PK_ID = (int)SQLComm.Parameters["@DBID"].Value;
                log.Debug("AnomaliaParagem insertion succeded");
            }
            catch (SqlException sqle)
            {
                // SqlException is sealed, so the custom exceptions thrown above never land here.
                // Only SqlExceptions raised after the connection is open are turned into
                // DBMessage, and only sqle.Number is passed on.
                throw new DBMessage(sqle.Number);
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace of CannotConnectException,
                // NotInsertedException and any other non-SQL error.
                throw;
            }
            finally
            {
                // Runs on success and on every failure path. It closes the connection even if it
                // was already open when the method started.
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
        /// <summary>
        /// Delete a object of type IAnomaliaParagem from database.
        /// </summary>
        public void Delete()
        {
            log.Debug("Initializing AnomaliaParagem erasing method ");
            SqlConnection conn = null;
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                }
                catch (Exception ex1)
                {
                    throw new CannotConnectException(ex1);
                }
                string strProc = "[dbo].[ApagarAnomaliaParagem]";
                // The row is identified by PK_ID together with ProvaID and EtapaID, so the held
                // record must have all three set, for example after a successful Insert or after
                // loading it with a read method.
                SqlCommand SQLComm = new SqlCommand(strProc, conn);
                //Define Parameters
                SQLComm.Parameters.AddWithValue("@AnomaliaParagemID", DBNullValidator.DBNull(paragem.PK_ID));
                SQLComm.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(paragem.ProvaID));
                SQLComm.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(paragem.EtapaID));
                SQLComm.Parameters.Add("@retValue", SqlDbType.Int);
                SQLComm.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                //Define CommandType
                SQLComm.CommandType = CommandType.StoredProcedure;
                SQLComm.ExecuteNonQuery();
                int retValue = -1;
                retValue = (int)SQLComm.Parameters["@retValue"].Value;
                // Any status other than 1 raises NotDeletedException, which passes through the
                // general catch unchanged.
                if (retValue != 1)
                {
                    throw new NotDeletedException("AnomaliaParagem");
                }
                log.Debug("AnomaliaParagem deletion succeded");
            }
            catch (SqlException sqle)
            {
                // Works as in Insert: the caller gets only the server error number.
                DBMessage dbm = new DBMessage(sqle.Number);
                throw dbm;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
        /// <summary>
        /// Update a object of type IAnomaliaParagem on database.
        /// </summary>
        public void Update()
        {
            log.Debug("initializing AnomaliaParagem update method");
            SqlConnection conn = null;
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                }
                catch (Exception e1)
                {
                    throw new CannotConnectException(e1);
                }
                string strProc = "[dbo].[ActualizarAnomaliaParagem]";
                // Sends PK_ID to select the row, plus every data column from the held record. No
                // @DBID output is added because the key already exists.
                SqlCommand SQLComm = new SqlCommand(strProc, conn);
                //Define Parameters
                SQLComm.Parameters.AddWithValue("@AnomaliaParagemID", DBNullValidator.DBNull(paragem.PK_ID));
                SQLComm.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(paragem.ProvaID));
                SQLComm.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(paragem.EtapaID));
                SQLComm.Parameters.AddWithValue("@VeiculoID", DBNullValidator.DBNull(paragem.VeiculoID));
                SQLComm.Parameters.AddWithValue("@dataParagem", DBNullValidator.DBNull(paragem.DataParagem));
                SQLComm.Parameters.AddWithValue("@latitude", DBNullValidator.DBNull(paragem.Latitude));
                SQLComm.Parameters.AddWithValue("@longitude", DBNullValidator.DBNull(paragem.Longitude));
                SQLComm.Parameters.AddWithValue("@observacoes", DBNullValidator.DBNull(paragem.Observacoes));
                SQLComm.Parameters.AddWithValue("@dataImpressao", DBNullValidator.DBNull(paragem.DataImpressao));
                SQLComm.Parameters.Add("@retValue", SqlDbType.Int);
                SQLComm.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                //Define CommandType
                SQLComm.CommandType = CommandType.StoredProcedure;
                SQLComm.ExecuteNonQuery();
                int retValue = -1;
                retValue = (int)SQLComm.Parameters["@retValue"].Value;
                // Any status other than 1 raises NotUpdatedException. The in-memory record is not
                // changed on either path.
                if (retValue != 1)
                {
                    throw new NotUpdatedException("AnomaliaParagem");
                }
                log.Debug("AnomaliaParagem update succeded");
            }
            catch (SqlException sqle)
            {
                DBMessage dbm = new DBMessage(sqle.Number);
                throw dbm;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
        /// <summary>
        /// Gets all records from table AnomaliaParagem of database.
        /// </summary>
        /// <returns>ArrayList of type IAnomaliaParagem</returns>
        public ArrayList GetAllObjects()
        {
            log.Debug("Initializing AnomaliaParagem GetAllObjects method");
            SqlConnection conn = null;
            ArrayList retList = new ArrayList();
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                }
                catch (Exception e1)
                {
                    throw new CannotConnectException(e1);
                }
                // Unfiltered query over the whole table. The loop below reads columns by position,
                // so the order of names in this SELECT must match ordinals 0 to 8.
                string strSQL = "SELECT anomaliaparagemid, provaid, etapaid, veiculoid, dataparagem, latitude, longitude, observacoes, dataimpressao FROM [AnomaliaParagem]";
                SqlCommand SQLComm = new SqlCommand(strSQL, conn);
                // The reader uses the same connection that the finally block closes, so the whole
                // list is built before the method returns.
                SqlDataReader dr = SQLComm.ExecuteReader();

                SmartDataReader sdr = new SmartDataReader(dr);
                while (sdr.Read())
                {
                    // Creates a new object for each row. This local hides the field, so reading
                    // never changes the record held for the write methods.
                    IAnomaliaParagem paragem = new AnomaliaParagem();
                    paragem.PK_ID = sdr.GetInt32(0);
                    paragem.ProvaID = sdr.GetInt32(1);
                    paragem.EtapaID = sdr.GetInt32(2);
                    paragem.VeiculoID = sdr.GetInt32(3);
                    paragem.DataParagem = sdr.GetDateTime(4);
                    // Latitude and longitude are read as double and narrowed to float, which keeps
                    // about seven significant digits; for example, 38.7223456 becomes about
                    // 38.72235.
                    paragem.Latitude = (float)sdr.GetDouble(5);
                    paragem.Longitude = (float)sdr.GetDouble(6);
                    paragem.Observacoes = sdr.GetString(7);
                    paragem.DataImpressao = sdr.GetDateTime(8);
                    retList.Add(paragem);
                }
                log.DebugFormat("Returning {0} AnomaliaParagem", retList.Count);
            }
            catch (SqlException sqle)
            {
                DBMessage dbm = new DBMessage(sqle.Number);
                throw dbm;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
            // Reached only when no exception was thrown, so a partial list is never returned. An
            // empty table gives an empty list, not null.
            return retList;
        }
        /// <summary>
        /// Gets all record matching parameters from table AnomaliaParagem of database.
        /// </summary>
        /// <param name="provaID">Prova identifier</param>
        /// <param name="etapaID">Etapa identifier</param>
        /// <returns>ArrayList of type IAnomaliaParagem</returns>
        public ArrayList GetAnomaliaParagemByProvaID(int provaID, int etapaID)
        {
            log.Debug("Initializing AnomaliaParagem GetAnomaliaParagemByProvaID method");
            SqlConnection conn = null;
            ArrayList retList = new ArrayList();
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                }
                catch (Exception e1)
                {
                    throw new CannotConnectException(e1);
                }
                // A row must match provaID and etapaID together, so a pair with no matching rows
                // gives an empty list. The values are passed as parameters, not concatenated into
                // the SQL.
                string strSQL = "SELECT anomaliaparagemid, provaid, etapaid, veiculoid, dataparagem, latitude, longitude, observacoes, dataimpressao FROM [AnomaliaParagem] WHERE provaID = @provaID AND etapaID = @etapaID";
                SqlCommand SQLComm = new SqlCommand(strSQL, conn);
                // AddWithValue infers SqlDbType.Int from the int arguments.
                SQLComm.Parameters.AddWithValue("@provaID", provaID);
                SQLComm.Parameters.AddWithValue("@etapaID", etapaID);

                SqlDataReader dr = SQLComm.ExecuteReader();

                SmartDataReader sdr = new SmartDataReader(dr);
                while (sdr.Read())
                {

                    // The column mapping is the same as in GetAllObjects, so a change to the
                    // column list must be made in both queries and both loops.
                    IAnomaliaParagem paragem = new AnomaliaParagem();
                    paragem.PK_ID = sdr.GetInt32(0);
                    paragem.ProvaID = sdr.GetInt32(1);
                    paragem.EtapaID = sdr.GetInt32(2);
                    paragem.VeiculoID = sdr.GetInt32(3);
                    paragem.DataParagem = sdr.GetDateTime(4);
                    paragem.Latitude = (float)sdr.GetDouble(5);
                    paragem.Longitude = (float)sdr.GetDouble(6);
                    paragem.Observacoes = sdr.GetString(7);
                    paragem.DataImpressao = sdr.GetDateTime(8);
                    retList.Add(paragem);
                }
                log.DebugFormat("Returning {0} AnomaliaParagem", retList.Count);
            }
            catch (SqlException sqle)
            {
                DBMessage dbm = new DBMessage(sqle.Number);
                throw dbm;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
            // As in GetAllObjects, the list is returned only when no exception was thrown.
            return retList;
        }
    }
}
