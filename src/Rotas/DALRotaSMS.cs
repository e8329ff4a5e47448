/*
 * Reads and writes SMS route position records, which hold vehicle, safety box, prova and etapa
 * IDs, a timestamp, a GPS fix and input/output values, in SQL Server. Insert, Update and Delete
 * act on the single record given to the constructor and call stored procedures that must return 1.
 * The read methods ignore that record and build RotaSMS objects from query rows. Every method gets
 * its connection from the DALConnectionManager singleton, opens it if it is not open, runs one
 * command and closes it in a finally block. Connection failures become CannotConnectException and
 * SQL errors become DBMessage carrying only the server error number.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Data;
using SRODL;
using SRODL.Exceptions.DAL;
using TELNELIO.Utils;
using System.Collections.Generic;
using SRODL.Enums;

namespace TELNELIO.Rotas
{
    /// <summary>
    /// Implements both data-access interfaces with one instance per record. The same instance also
    /// serves the lookup and query methods, which work only from their own arguments.
    /// </summary>
    public class DALRotaSMS: SRODL.Interfaces.Rotas.IDALRotaSMS, IDALStructure
    {
        /// <summary>
        /// The record that Insert, Update and Delete send to the database. It is set only by the
        /// constructor, and none of the methods write values back into it.
        /// </summary>
        SRODL.ClassDefinition.Rotas.IRotaSMS pRota;
        /// <summary>
        /// Shared logger used for debug traces and for the duplicate-vehicle error in
        /// ObterUltimasPosicoes.
        /// </summary>
        private SafetyRally.Logger.ISRLog log = SafetyRally.Logger.SRLogManager.GetCommonLogger();

        /// <summary>
        /// Constructor to create a new RotaSMS data access object
        /// </summary>
        /// <param name="pRota">The RotaSMS object to handle</param>
        public DALRotaSMS(SRODL.ClassDefinition.Rotas.IRotaSMS pRota)
        {
            log.Debug("creating object DALRotaSMS");
            // No null check is made here. A null record makes Insert, Update and Delete throw
            // NullReferenceException at their first log call, before any connection is requested
            // and without being wrapped.
            this.pRota = pRota;
        }
        /// <summary>
        /// Sends every field except PK_ID to InserirRotaSMS. The key is therefore chosen on the
        /// database side, and it is not read back into pRota after the insert.
        /// </summary>
        public void Insert()
        {
            // The log line identifies the record by ProvaID, not by PK_ID, so several records can
            // log the same value.
            log.DebugFormat("Initializing RotaSMS Insert method [Valor={0}]", pRota.ProvaID);
            SqlConnection cnn = null;
            try
            {
                #region Approach BD
                // Any exception while getting or opening the connection is wrapped in
                // CannotConnectException, including the NullReferenceException from cnn.State if
                // the manager hands back null. In that case cnn is null and the finally block
                // skips the close.
                try { cnn = ConnectionHelper.DALConnectionManager.GetInstance().Connection; if (cnn.State != ConnectionState.Open) { cnn.Open(); } }
                catch (Exception err) { throw new CannotConnectException(err); }
                String sql = "[dbo].[InserirRotaSMS]";
                SqlCommand cmd = new SqlCommand(sql, cnn);

                // Every field passes through DBNullValidator.DBNull before binding. The parameter
                // names and order must match what the stored procedure declares.
                cmd.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(pRota.VeiculoID));
                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pRota.ProvaID));
                cmd.Parameters.AddWithValue("@safetyboxID", DBNullValidator.DBNull(pRota.SafetyBoxID));
                cmd.Parameters.AddWithValue("@etapaID", DBNullValidator.DBNull(pRota.EtapaID));
                cmd.Parameters.AddWithValue("@data", DBNullValidator.DBNull(pRota.Data));
                cmd.Parameters.AddWithValue("@latitude", DBNullValidator.DBNull(pRota.Latitude));
                cmd.Parameters.AddWithValue("@longitude", DBNullValidator.DBNull(pRota.Longitude));
                cmd.Parameters.AddWithValue("@velocidade", DBNullValidator.DBNull(pRota.Velocidade));
                cmd.Parameters.AddWithValue("@rumo", DBNullValidator.DBNull(pRota.Rumo));
                cmd.Parameters.AddWithValue("@altitude", DBNullValidator.DBNull(pRota.Altitude));
                cmd.Parameters.AddWithValue("@satelites", DBNullValidator.DBNull(pRota.Satelites));
                cmd.Parameters.AddWithValue("@inputs", DBNullValidator.DBNull(pRota.Inputs));
                cmd.Parameters.AddWithValue("@outputs", DBNullValidator.DBNull(pRota.Outputs));
                cmd.Parameters.AddWithValue("@customInput_1", DBNullValidator.DBNull(pRota.CustomInput_1));
                cmd.Parameters.AddWithValue("@customInput_2", DBNullValidator.DBNull(pRota.CustomInput_2));
                cmd.Parameters.AddWithValue("@razaoSMSID", DBNullValidator.DBNull(pRota.RazaoSMSID));
                
                // The return-value parameter receives the procedure's RETURN status, and the check
                // below depends on it. A procedure that ends without an explicit RETURN yields 0.
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                cmd.CommandType = CommandType.StoredProcedure;
                // Only ExecuteNonQuery and the result check sit in this try. Errors while building
                // parameters above are not turned into DBMessage.
                try
                {
                    cmd.ExecuteNonQuery();
                    int result = -1;
                    // The cast is safe for a return-value parameter because SQL Server RETURN
                    // values are always int.
                    result = (int)cmd.Parameters["@retValue"].Value;

                    // Success means exactly 1. A status of 0 (for example, no explicit RETURN) or
                    // any other value throws NotInsertedException, which the catch (Exception)
                    // clause below rethrows unchanged.
                    if (result != 1) { throw new NotInsertedException("RotaSMS"); }

                    log.DebugFormat("RotaSMS[{0}] insert succeded", pRota.ProvaID);
                }
                #endregion
                #region Get Exceptions
                catch (SqlException err) { throw new DBMessage(err.Number); }
                catch (Exception) { throw; }
                #endregion
            }
            finally
            {
                // Closes only a connection that exists and is still open. This covers a failure
                // before the connection was assigned and a connection already closed elsewhere.
                if (cnn != null && cnn.State == ConnectionState.Open)
                {
                    cnn.Close();
                }
            }
        }
        /// <summary>
        /// Calls ApagarRotaSMS with PK_ID, VeiculoID and ProvaID, leaving the matching rule to the
        /// procedure. A status other than 1 raises the same NotInsertedException type that Insert
        /// uses.
        /// </summary>
        public void Delete()
        {
            log.DebugFormat("Initializing RotaSMS delete method [Valor={0}]", pRota.ProvaID);
            SqlConnection cnn = null;
            try
            {
                #region Approach BD
                try { cnn = ConnectionHelper.DALConnectionManager.GetInstance().Connection; if (cnn.State != ConnectionState.Open) { cnn.Open(); } }
                catch (Exception err) { throw new CannotConnectException(err); }
                // Same open, bind, execute and close sequence as Insert, with only three key
                // parameters bound.
                String sql = "[dbo].[ApagarRotaSMS]";
                SqlCommand cmd = new SqlCommand(sql, cnn);

                cmd.Parameters.AddWithValue("@id", DBNullValidator.DBNull(pRota.PK_ID));
                cmd.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(pRota.VeiculoID));
                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pRota.ProvaID));

                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                cmd.CommandType = CommandType.StoredProcedure;
                try
                {
                    cmd.ExecuteNonQuery();
                    int result = -1;
                    result = (int)cmd.Parameters["@retValue"].Value;

                    // A delete that affects no row must be reported by the procedure through a
                    // status other than 1, because no row count is read here.
                    if (result != 1) { throw new NotInsertedException("RotaSMS"); }

                    log.DebugFormat("RotaSMS[{0}] delete succeded", pRota.ProvaID);
                }
                #endregion
                #region Get Exceptions
                catch (SqlException err) { throw new DBMessage(err.Number); }
                catch (Exception) { throw; }
                #endregion
            }
            finally
            {
                if (cnn != null && cnn.State == ConnectionState.Open)
                {
                    cnn.Close();
                }
            }
        }
        /// <summary>
        /// Calls ActualizarRotaSMS with PK_ID plus every field that Insert sends. All columns are
        /// rewritten from pRota, so fields left unset on the object are sent as they are.
        /// </summary>
        public void Update()
        {
            log.DebugFormat("Initializing RotaSMS update method [Valor={0}]", pRota.ProvaID);
            SqlConnection cnn = null;
            try
            {
                #region Approach BD
                try { cnn = ConnectionHelper.DALConnectionManager.GetInstance().Connection; if (cnn.State != ConnectionState.Open) { cnn.Open(); } }
                catch (Exception err) { throw new CannotConnectException(err); }
                String sql = "[dbo].[ActualizarRotaSMS]";
                SqlCommand cmd = new SqlCommand(sql, cnn);

                cmd.Parameters.AddWithValue("@id", DBNullValidator.DBNull(pRota.PK_ID));
                cmd.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(pRota.VeiculoID));
                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pRota.ProvaID));
                cmd.Parameters.AddWithValue("@safetyboxID", DBNullValidator.DBNull(pRota.SafetyBoxID));
                cmd.Parameters.AddWithValue("@etapaID", DBNullValidator.DBNull(pRota.EtapaID));
                cmd.Parameters.AddWithValue("@data", DBNullValidator.DBNull(pRota.Data));
                cmd.Parameters.AddWithValue("@latitude", DBNullValidator.DBNull(pRota.Latitude));
                cmd.Parameters.AddWithValue("@longitude", DBNullValidator.DBNull(pRota.Longitude));
                cmd.Parameters.AddWithValue("@velocidade", DBNullValidator.DBNull(pRota.Velocidade));
                cmd.Parameters.AddWithValue("@rumo", DBNullValidator.DBNull(pRota.Rumo));
                cmd.Parameters.AddWithValue("@altitude", DBNullValidator.DBNull(pRota.Altitude));
                cmd.Parameters.AddWithValue("@satelites", DBNullValidator.DBNull(pRota.Satelites));
                cmd.Parameters.AddWithValue("@inputs", DBNullValidator.DBNull(pRota.Inputs));
                cmd.Parameters.AddWithValue("@outputs", DBNullValidator.DBNull(pRota.Outputs));
                cmd.Parameters.AddWithValue("@customInput_1", DBNullValidator.DBNull(pRota.CustomInput_1));
                cmd.Parameters.AddWithValue("@customInput_2", DBNullValidator.DBNull(pRota.CustomInput_2));
                cmd.Parameters.AddWithValue("@razaoSMSID", DBNullValidator.DBNull(pRota.RazaoSMSID));

                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                cmd.CommandType = CommandType.StoredProcedure;
                try
                {
                    cmd.ExecuteNonQuery();
                    int result = -1;
                    result = (int)cmd.Parameters["@retValue"].Value;

                    // Same exactly-1 rule as Insert and Delete. The failure exception is again
                    // NotInsertedException.
                    if (result != 1) { throw new NotInsertedException("RotaSMS"); }

                    log.DebugFormat("RotaSMS[{0}] update succeded", pRota.ProvaID);
                }
                #endregion
                #region Get Exceptions
                catch (SqlException err) { throw new DBMessage(err.Number); }
                catch (Exception) { throw; }
                #endregion
            }
            finally
            {
                if (cnn != null && cnn.State == ConnectionState.Open)
                {
                    cnn.Close();
                }
            }
        }
        /// <summary>
        /// Loads every row of the RotaSMS table, with no filter or ordering, into an ArrayList of
        /// IRotaSMS. An empty table gives an empty list rather than null.
        /// </summary>
        public ArrayList GetAllObjects()
        {
            SqlConnection conn = null;
            ArrayList list = new ArrayList();
            try
            {
                #region Approach BD
                try { conn = ConnectionHelper.DALConnectionManager.GetInstance().Connection; if (conn.State != ConnectionState.Open) { conn.Open(); } }
                catch (Exception err) { throw new CannotConnectException(err); }
                // Columns are read by position below, so this SELECT list must stay in the order
                // of the RotaSMS constructor arguments. Swapping safetyboxID and provaID here
                // would silently swap those values in every object.
                SqlCommand cmd = new SqlCommand("SELECT id, veiculoID, safetyboxID, provaID, etapaID, data, latitude, longitude, velocidade, rumo, altitude, satelites, inputs, outputs, customInput_1, customInput_2, razaoSMSID FROM RotaSMS", conn);
                try
                {
                    // The reader is wrapped in SmartDataReader, and all value reads below go
                    // through that wrapper.
                    SqlDataReader reader = cmd.ExecuteReader();
                    SmartDataReader objectReader = new SmartDataReader(reader);
                    while (objectReader.Read())
                    {
                        // Reads by ordinal with typed getters: ints for IDs and counters, a
                        // DateTime for data, and doubles for latitude, longitude and altitude. A
                        // column whose SQL type does not match its getter fails for that row and
                        // aborts the whole load.
                        SRODL.ClassDefinition.Rotas.IRotaSMS _Rota = 
                            new SRODL.ClassDefinition.Rotas.RotaSMS(objectReader.GetInt32(0),   //id
                                                                objectReader.GetInt32(1),    //veiculoID
                                                                objectReader.GetInt32(2),    //safetyboxID
                                                                objectReader.GetInt32(3),    //provaID
                                                                objectReader.GetInt32(4),    //etapaID
                                                                objectReader.GetDateTime(5), //data
                                                                objectReader.GetDouble(6),   //latitude
                                                                objectReader.GetDouble(7),   //longitude
                                                                objectReader.GetInt32(8),    //velocidade
                                                                objectReader.GetInt32(9),   //rumo
                                                                objectReader.GetDouble(10),   //altitude
                                                                objectReader.GetInt32(11),    //satelites
                                                                objectReader.GetInt32(12),    //inputs
                                                                objectReader.GetInt32(13),    //outputs
                                                                objectReader.GetInt32(14),    //customInput_1
                                                                objectReader.GetInt32(15),    //customInput_2
                                                                objectReader.GetInt32(16));   //RazaoSMSID
                        list.Add(_Rota);
                    }
                    // Logs the count after the loop, so an exception part way through leaves no
                    // count and returns no partial list.
                    log.Debug(String.Format("Returning {0} RotasSMS", list.Count));
                }
                #endregion
                #region Get Exceptions
                catch (SqlException err) { throw new DBMessage(err.Number); }
                catch (Exception) { throw; }
                #endregion
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
            // Reached only when no exception escaped. Otherwise the caller gets the exception and
            // the list is discarded.
            return list;
        }
        /// <summary>
        /// Returns the latest position of each vehicle for one prova, etapa and participation
        /// state, read from UltimasPosicoes and keyed by veiculoID. For example, rows for vehicles
        /// 5, 8 and 5 give two entries: 5 keeps the first row read and 8 keeps its only row.
        /// Dictionary order carries no meaning.
        /// </summary>
        public Dictionary<int, SRODL.ClassDefinition.Rotas.IRotaSMS> ObterUltimasPosicoes(int provaID, int etapaID, EstadoParticipacaoEnum estado)
        {
            SqlConnection conn = null;
            Dictionary<int, SRODL.ClassDefinition.Rotas.IRotaSMS> dicUltimos = new Dictionary<int, SRODL.ClassDefinition.Rotas.IRotaSMS>();
            try
            {
                #region Approach BD
                try { conn = ConnectionHelper.DALConnectionManager.GetInstance().Connection; if (conn.State != ConnectionState.Open) { conn.Open(); } }
                catch (Exception err) { throw new CannotConnectException(err); }
                // READ UNCOMMITTED lets the query read rows that other transactions have not yet
                // committed. This avoids waiting on their locks, but a returned position may later
                // be rolled back.
                SqlCommand cmd = new SqlCommand("SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED; SELECT id, veiculoid, safetyboxID, provaID, etapaID, data, latitude, longitude, velocidade, " +
                    "rumo, altitude, satelites, inputs, outputs, customInput_1, customInput_2, razaoSMSID FROM UltimasPosicoes where provaid = @provaID and etapaID = @etapaID and estadoparticipacaoID = @estado", conn);
                cmd.Parameters.AddWithValue("@provaID", provaID);
                cmd.Parameters.AddWithValue("@etapaID", etapaID);
                // The enum is bound with AddWithValue and goes to the server as its underlying
                // integer value, which is compared with estadoparticipacaoID.
                cmd.Parameters.AddWithValue("@estado", estado);
                
                try
                {
                    SqlDataReader reader = cmd.ExecuteReader();
                    SmartDataReader objectReader = new SmartDataReader(reader);
                    while (objectReader.Read())
                    {
                        // The vehicle ID is read first so a duplicate can be detected before an
                        // object is built for it.
                        int idVeic = objectReader.GetInt32(1);
                        // Only the first row per vehicle is kept. Which row that is depends on the
                        // order the view returns rows in, since the query has no ORDER BY.
                        if (!dicUltimos.ContainsKey(idVeic))
                        {
                            SRODL.ClassDefinition.Rotas.IRotaSMS _Rota =
                                new SRODL.ClassDefinition.Rotas.RotaSMS(objectReader.GetInt32(0),   //id
                                                                    objectReader.GetInt32(1),    //veiculoID
                                                                    objectReader.GetInt32(2),    //safetyboxID
                                                                    objectReader.GetInt32(3),    //provaID
                                                                    objectReader.GetInt32(4),    //etapaID
                                                                    objectReader.GetDateTime(5), //data
                                                                    objectReader.GetDouble(6),   //latitude
                                                                    objectReader.GetDouble(7),   //longitude
                                                                    objectReader.GetInt32(8),    //velocidade
                                                                    objectReader.GetInt32(9),    //rumo
                                                                    objectReader.GetDouble(10),   //altitude
                                                                    objectReader.GetInt32(11),    //satelites
                                                                    objectReader.GetInt32(12),    //inputs
                                                                    objectReader.GetInt32(13),    //outputs
                                                                    objectReader.GetInt32(14),    //customInput_1
                                                                    objectReader.GetInt32(15),    //customInput_2
                                                                    objectReader.GetInt32(16));   //RazaoSMSID
                            // Uses column 1 again as the key, which is the same value as idVeic.
                            dicUltimos.Add(objectReader.GetInt32(1), _Rota);
                        }
                        else { log.ErrorFormat("View UltimasPosicoes has returned two or more positions to the same participant"); }
                    }
                    // The count is the number of distinct vehicles, not the number of rows read,
                    // because duplicates were dropped and logged.
                    log.Debug(String.Format("Returning {0} RotasSMS", dicUltimos.Count));
                }
                #endregion
                #region Get Exceptions
                catch (SqlException err) { throw new DBMessage(err.Number); }
                catch (Exception) { throw; }
                #endregion
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
            return dicUltimos;
        }
        public int GetSafetyBoxIDFromSender(int provaID, string sender)
        {
            SqlConnection cnn = null;
            int safetyBoxID;
            try
            {
                #region Approach BD
                try { cnn = ConnectionHelper.DALConnectionManager.GetInstance().Connection; if (cnn.State != ConnectionState.Open) { cnn.Open(); } }
                catch (Exception err) { throw new CannotConnectException(err); }
                String sql = "[dbo].[ObterSafetyBoxIDFromSender]";
                SqlCommand cmd = new SqlCommand(sql, cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@provaID", provaID);
                cmd.Parameters.AddWithValue("@sender", sender);
                cmd.Parameters.Add("@aux", SqlDbType.Int);
                // The procedure writes its answer into @aux. Nothing is read from a result set or
                // the return status.
                cmd.Parameters["@aux"].Direction = ParameterDirection.Output;
                #endregion
                #region Get Exceptions
                try
                {
                    cmd.ExecuteNonQuery();
                    // If the procedure leaves @aux NULL, Value is DBNull and the int cast throws
                    // InvalidCastException. That is rethrown as is, not as DBMessage.
                    safetyBoxID = (int)cmd.Parameters["@aux"].Value;
                    log.Debug(String.Format("Returning {0}", safetyBoxID));
                }
                catch (SqlException err) { throw new DBMessage(err.Number); }
                catch (Exception) { throw; }
                #endregion
            }
            finally
            {
                if (cnn != null && cnn.State == ConnectionState.Open)
                {
                    cnn.Close();
                }
            }
            // Reached only after a successful read of @aux, so the value is always assigned by
            // this point.
            return safetyBoxID; ;

        }
        public int GetVeiculoIDFromSafetyBox(int provaID, int safetyBox)
        {
            SqlConnection cnn = null;
            int veiculoID;
            try
            {
                #region Approach BD
                try { cnn = ConnectionHelper.DALConnectionManager.GetInstance().Connection; if (cnn.State != ConnectionState.Open) { cnn.Open(); } }
                catch (Exception err) { throw new CannotConnectException(err); }
                String sql = "[dbo].[ObterVeiculoIDFromSafetybox]";
                SqlCommand cmd = new SqlCommand(sql, cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@provaID", provaID);
                // The parameter name is lower-case @safetyboxid, unlike @safetyboxID in Insert. It
                // must match this procedure's own declaration.
                cmd.Parameters.AddWithValue("@safetyboxid", safetyBox);
                cmd.Parameters.Add("@aux", SqlDbType.Int);
                cmd.Parameters["@aux"].Direction = ParameterDirection.Output;
                #endregion
                #region Get Exceptions
                try
                {
                    cmd.ExecuteNonQuery();
                    // Reads the output only after ExecuteNonQuery completes, because output
                    // parameters are filled once the command finishes.
                    veiculoID = (int)cmd.Parameters["@aux"].Value;
                    log.Debug(String.Format("Returning {0}", veiculoID));
                }
                catch (SqlException err) { throw new DBMessage(err.Number); }
                catch (Exception) { throw; }
                #endregion
            }
            finally
            {
                if (cnn != null && cnn.State == ConnectionState.Open)
                {
                    cnn.Close();
                }
            }
            return veiculoID; ;

        }
        public int GetSafetyBoxIDFromUnit(int provaID, string unit)
        {
            SqlConnection cnn = null;
            int safetyBoxID;
            try
            {
                #region Approach BD
                try { cnn = ConnectionHelper.DALConnectionManager.GetInstance().Connection; if (cnn.State != ConnectionState.Open) { cnn.Open(); } }
                catch (Exception err) { throw new CannotConnectException(err); }
                String sql = "[dbo].[ObterSafetyBoxIDFromUnit]";
                SqlCommand cmd = new SqlCommand(sql, cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@provaID", provaID);
                cmd.Parameters.AddWithValue("@unit", unit);
                cmd.Parameters.Add("@aux", SqlDbType.Int);
                cmd.Parameters["@aux"].Direction = ParameterDirection.Output;
                #endregion
                #region Get Exceptions
                try
                {
                    cmd.ExecuteNonQuery();
                    // A NULL @aux fails this cast with InvalidCastException, which propagates
                    // unchanged.
                    safetyBoxID = (int)cmd.Parameters["@aux"].Value;
                    log.Debug(String.Format("Returning {0}", safetyBoxID));
                }
                catch (SqlException err) { throw new DBMessage(err.Number); }
                catch (Exception) { throw; }
                #endregion
            }
            finally
            {
                if (cnn != null && cnn.State == ConnectionState.Open)
                {
                    cnn.Close();
                }
            }
            return safetyBoxID; ;

        }
        /// <summary>
        /// Same load as GetAllObjects, limited to rows whose ProvaID and EtapaID match the
        /// arguments. No match gives an empty list.
        /// </summary>
        public ArrayList GetByProvaEtapaID(int provaID, int etapaID)
        {
            SqlConnection conn = null;
            ArrayList list = new ArrayList();
            try
            {
                #region Approach BD
                try { conn = ConnectionHelper.DALConnectionManager.GetInstance().Connection; if (conn.State != ConnectionState.Open) { conn.Open(); } }
                catch (Exception err) { throw new CannotConnectException(err); }
                // The SELECT list follows the column order of GetAllObjects, so the ordinal reads
                // below line up with the RotaSMS constructor in the same way.
                SqlCommand cmd = new SqlCommand("SELECT id, veiculoID, safetyboxID, provaID, etapaID, data, latitude, longitude, velocidade, rumo, altitude, satelites, inputs, outputs, customInput_1, customInput_2, razaoSMSID FROM RotaSMS WHERE ProvaID = @ProvaID AND EtapaID = @EtapaID", conn);
                // Both ints pass through DBNullValidator.DBNull before binding, as the record
                // fields do in Insert.
                cmd.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(provaID));
                cmd.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(etapaID));
                try
                {
                    SqlDataReader reader = cmd.ExecuteReader();
                    SmartDataReader objectReader = new SmartDataReader(reader);
                    while (objectReader.Read())
                    {
                        // Built exactly as in GetAllObjects. Any change to the column list or the
                        // constructor must be made in all three query methods.
                        SRODL.ClassDefinition.Rotas.IRotaSMS _Rota =
                            new SRODL.ClassDefinition.Rotas.RotaSMS(objectReader.GetInt32(0),   //id
                                                                objectReader.GetInt32(1),    //veiculoID
                                                                objectReader.GetInt32(2),    //safetyboxID
                                                                objectReader.GetInt32(3),    //provaID
                                                                objectReader.GetInt32(4),    //etapaID
                                                                objectReader.GetDateTime(5), //data
                                                                objectReader.GetDouble(6),   //latitude
                                                                objectReader.GetDouble(7),   //longitude
                                                                objectReader.GetInt32(8),    //velocidade
                                                                objectReader.GetInt32(9),   //rumo
                                                                objectReader.GetDouble(10),   //altitude
                                                                objectReader.GetInt32(11),    //satelites
                                                                objectReader.GetInt32(12),    //inputs
                                                                objectReader.GetInt32(13),    //outputs
                                                                objectReader.GetInt32(14),    //customInput_1
                                                                objectReader.GetInt32(15),    //customInput_2
                                                                objectReader.GetInt32(16));   //RazaoSMSID
                        list.Add(_Rota);
                    }
                    log.Debug(String.Format("Returning {0} RotasSMS", list.Count));
                }
                #endregion
                #region Get Exceptions
                catch (SqlException err) { throw new DBMessage(err.Number); }
                catch (Exception) { throw; }
                #endregion
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
            // Returned only when the read finished without an exception. The connection has
            // already been closed by the finally block.
            return list;
        }

    }
}
