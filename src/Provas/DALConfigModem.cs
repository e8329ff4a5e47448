/*
 * Persists and reads modem configuration rows for a prova, each row being the triple
 * dispositivoID, provaID and modoID. An instance holds the one IConfigModem passed to its
 * constructor. Insert, Delete and the update methods send that object's three values to stored
 * procedures, and only a return value of 1 counts as success; any other value becomes a typed
 * exception. The read methods run plain SELECT text against the ConfigModem table and build new
 * ConfigModem objects from columns 0 to 2. Each method that touches the database gets the
 * connection from DALConnectionManager, opens it only if needed and closes it in its finally
 * block, so no call leaves it open.
 */
using System;
using System.Data.SqlClient;
using TELNELIO.ConnectionHelper;
using SRODL.Interfaces.Provas;
using SRODL.Exceptions.DAL;
using System.Data;
using TELNELIO.Utils;
using SRODL.ClassDefinition.Provas;
using SafetyRally.Logger;
using System.Collections;

namespace TELNELIO.Provas
{
    /// <summary>
    /// Data access class for a IConfigModem
    /// </summary>
    public class DALConfigModem : IDALConfigModem, IDALStructure
    {
        /// <summary>
        /// The configuration that the write methods act on. It is set once in the constructor and
        /// never replaced, so an instance always works on the same row. Delete and both update
        /// paths use its three IDs to pick out the existing row.
        /// </summary>
        private IConfigModem pConfigModem;
        private ISRLog log;

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="pConfig">the configuration that will trigger the data layer logic</param>
        public DALConfigModem(IConfigModem pConfig)
        {
            log = SRLogManager.GetCommonLogger();
            log.Debug("creating object DALConfigModem");

            this.pConfigModem = pConfig;
        }
        #region Insert
        /// <summary>
        /// Database Insert  method for a IConfigModem
        /// </summary>
        public void Insert()
        {
            log.DebugFormat("Initializing DALConfigModem Insert method [Modo={0}]", pConfigModem.ModoID);
            SqlConnection conn = null;
            try
            {
                try
                {
                    //instruo a camada DAL de forma a obter a ligao autenticada  base de dados
                    conn = DALConnectionManager.GetInstance().Connection;
                    // The manager may hand back a connection that is already open, so Open is
                    // called only when it is not. Opening an already open SqlConnection would
                    // throw an InvalidOperationException.
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while getting or opening the connection is wrapped here,
                    // including a SqlException. So the outer SqlException handler never sees
                    // connection errors; they pass through the generic catch unchanged.
                    throw new CannotConnectException(ex);
                }
                

                //execo do comando SQL Insert na base de dados
                string SqlInsert = "[dbo].[InserirConfigModem]";

                SqlCommand comm = new SqlCommand(SqlInsert, conn);
                
                // Each ID goes through DBNullValidator.DBNull before it is bound. The parameter
                // names must match the ones declared by InserirConfigModem.
                comm.Parameters.AddWithValue("@dispositivoID", DBNullValidator.DBNull(pConfigModem.DispositivoID));
                comm.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pConfigModem.ProvaID));
                comm.Parameters.AddWithValue("@modoID", DBNullValidator.DBNull(pConfigModem.ModoID));

                // Captures the procedure's RETURN value rather than a result set. This is the only
                // way the outcome of the insert is read back after ExecuteNonQuery.
                comm.Parameters.Add("@retValue", SqlDbType.Int);
                comm.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                // The bracketed name in the command text is run as a procedure call because
                // CommandType is StoredProcedure, which is also what lets the ReturnValue
                // parameter receive the procedure's result.
                comm.CommandType = CommandType.StoredProcedure;

                //obtenha um NonQuery
                comm.ExecuteNonQuery();

                int retureValue = -1;
                // Value can only be read after execution. The cast assumes the procedure returned
                // an int.
                retureValue = (int)comm.Parameters["@retValue"].Value;
                
                // Only 1 means success. For example, a return of 0 raises NotInsertedException
                // even though SQL Server reported no error.
                if (retureValue != 1)
                {
                    throw new NotInsertedException("ConfigModem");
                }
                log.DebugFormat("ConfigModem[{0}] insert succeded", pConfigModem.ModoID);
            }
            catch (SqlException sqlex)
            {
                // A SQL Server error is reduced to its error number inside a DBMessage, so callers
                // get the number and not the original SqlException.
                throw new DBMessage(sqlex.Number);
            }
            catch (Exception)
            {
                // Other exceptions, such as CannotConnectException and NotInsertedException, are
                // rethrown with their original stack trace.
                throw;
            }
            finally
            {
                // Runs on success and on failure alike. The null check covers the case where
                // fetching the connection failed before conn was assigned.
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
        #endregion
        #region Delete
        /// <summary>
        /// Database Delete  method for a IConfigModem
        /// </summary>
        public void Delete()
        {
            log.DebugFormat("initializing ConfigModem delete method [{0}]", pConfigModem.ModoID);
            SqlConnection conn = null;
            try
            {
                try
                {
                    //instruo a camada DAL de forma a obter a ligao autenticada  base de dados
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }
                
                //execo do comando SQL Delete na base de dados
                string SqlDelete = "[dbo].[ApagarConfigModem]";

                SqlCommand comm = new SqlCommand(SqlDelete, conn);

                // Deletes by all three IDs of pConfigModem, so the object must carry exactly the
                // values stored for the row.
                comm.Parameters.AddWithValue("@dispositivoID", DBNullValidator.DBNull(pConfigModem.DispositivoID));
                comm.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pConfigModem.ProvaID));
                comm.Parameters.AddWithValue("@modoID", DBNullValidator.DBNull(pConfigModem.ModoID));
               

                comm.Parameters.Add("@retValue", SqlDbType.Int);
                comm.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                comm.CommandType = CommandType.StoredProcedure;

                //obtenha um NonQuery
                comm.ExecuteNonQuery();

                int retureValue = -1;
                retureValue = (int)comm.Parameters["@retValue"].Value;

                if (retureValue != 1)
                {
                    // Any return value other than 1 becomes NotDeletedException, and the finally
                    // block still closes the connection.
                    throw new NotDeletedException("ConfigModem");
                }
                log.DebugFormat("ConfigModem [{0}] delete succedded", pConfigModem.ModoID);
            }
            catch (SqlException sqlex)
            {
                throw new DBMessage(sqlex.Number);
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
        #endregion
        #region Update
        /// <summary>
        /// Updates a IConfigModem
        /// </summary>
        public void Update()
        {
            // Passing null selects the in-place branch of Update(IConfigModem), which calls
            // ActualizarConfigModem with this instance's own values.
            Update(null);
        }
        #endregion

        #region GetAllObjects
        /// <summary>
        /// get all configModem's
        /// </summary>
        /// <returns>a array with all configModem's</returns>
        public ArrayList GetAllObjects()
        {
            SqlConnection conn = null;
            // Created before the try, so a table with no rows yields an empty list, not null.
            ArrayList configModem = new ArrayList();
            try
            {
                try
                {
                    //instruo a camada DAL de forma a obter a ligao autenticada  base de dados
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                //execo do comando SQL na base de dados
                string sqlQuery = "SELECT dispositivoID, provaID, modoId  " +
                    "FROM COnfigModem";

                // Plain query text with no parameters; CommandType keeps its default of Text.
                SqlCommand comm = new SqlCommand(sqlQuery, conn);


                SqlDataReader dr = comm.ExecuteReader();

                SmartDataReader sdr = new SmartDataReader(dr);

                while (sdr.Read())
                {
                    // Columns are read by position. The SELECT order dispositivoID, provaID,
                    // modoId must therefore match the argument order of the ConfigModem
                    // constructor.
                    IConfigModem cm = new ConfigModem(
                        sdr.GetInt32(0),
                        sdr.GetInt32(1),
                        sdr.GetInt32(2)
                        );
                    configModem.Add(cm);
                }
                log.Debug(String.Format("Returning {0} ConfigModem", configModem.Count));
            }
            catch (SqlException sqlex)
            {
                throw new DBMessage(sqlex.Number);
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
            // Returned after finally has closed the connection. The list holds fully built
            // objects, so it does not depend on the reader.
            return configModem;
        }
        #endregion
        #region GetConfigModemByProvaID
        /// <summary>
        /// get the configModem's of a prova
        /// </summary>
        /// <param name="provaID">prova ID</param>
        /// <returns>returns the configmodem's</returns>
        public ArrayList GetConfigModemByProvaID(int provaID)
        {
            SqlConnection conn = null;
            // Stays empty when the prova has no rows, so callers get an empty list, not null.
            ArrayList configmodem = new ArrayList();

            try
            {
                try
                {
                    //instruo a camada DAL de forma a obter a ligao autenticada  base de dados
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                //execo do comando SQL na base de dados
                string sqlQuery = "SELECT dispositivoID, provaID, modoId  " +
                    "FROM COnfigModem where provaID = @ID";

                SqlCommand comm = new SqlCommand(sqlQuery, conn);
                // provaID is bound as a parameter rather than joined into the query text.
                comm.Parameters.AddWithValue("@ID", provaID);

                SqlDataReader dr = comm.ExecuteReader();

                SmartDataReader sdr = new SmartDataReader(dr);

                // Every matching row is collected; for example, a prova with three modems yields a
                // list of three ConfigModem objects.
                while (sdr.Read())
                {
                    IConfigModem cm = new ConfigModem(
                        sdr.GetInt32(0),
                        sdr.GetInt32(1),
                        sdr.GetInt32(2)
                        );
                    configmodem.Add(cm);
                }
                log.Debug(String.Format("Returning {0} ConfigModem", configmodem.Count));
            }
            catch (SqlException sqlex)
            {
                throw new DBMessage(sqlex.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                //fecho a ligao com a base de dados
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
            return configmodem;
        }
        #endregion
        #region Update
        /// <summary>
        /// Updates a IConfigModem
        /// </summary>
        /// <param name="novo">the new objectmodel</param>
        public void Update(IConfigModem novo)
        {
            log.Debug("Initializing DALParticipacoesProva update method");
            SqlConnection conn = null;
            // Declared outside the try so that both catch blocks can see it and roll it back.
            SqlTransaction trans = null;
            try
            {
                try
                {
                    //instruo a camada DAL de forma a obter a ligao autenticada  base de dados
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    // The transaction begins inside the connection block, so a failure here is
                    // also reported as CannotConnectException. In that case trans stays null and
                    // no rollback is tried.
                    trans = conn.BeginTransaction();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }
                
                //caso no seja pedida actualizao, tem de apagar o velho antes de inserir o novo, para nao dar conflitos
                if (novo == null)
                {
                    //execo do comando SQL Update na base de dados
                    string SqlUpdate = "[dbo].[ActualizarConfigModem]";

                    // Each command must be given the transaction explicitly. A command on a
                    // connection with a pending local transaction fails if its Transaction is not
                    // set.
                    SqlCommand comm = new SqlCommand(SqlUpdate, conn);
                    comm.Transaction = trans;

                    // In this branch pConfigModem supplies both the row identity and the values
                    // passed to ActualizarConfigModem.
                    comm.Parameters.AddWithValue("@dispositivoID", DBNullValidator.DBNull(pConfigModem.DispositivoID));
                    comm.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pConfigModem.ProvaID));
                    comm.Parameters.AddWithValue("@modoID", DBNullValidator.DBNull(pConfigModem.ModoID));

                    comm.Parameters.Add("@retValue", SqlDbType.Int);
                    comm.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                    comm.CommandType = CommandType.StoredProcedure;

                    //obtenha um NonQuery
                    comm.ExecuteNonQuery();

                    int retureValue = -1;
                    retureValue = (int)comm.Parameters["@retValue"].Value;

                    if (retureValue != 1)
                    {
                        // Thrown before Commit, so the generic catch below rolls the transaction
                        // back.
                        throw new NotUpdatedException("ConfigModem");
                    }

                    trans.Commit();
                    log.DebugFormat("ConfigModem[{0}] update succeded", pConfigModem.ModoID);
                }
                else
                {
                    // Replace branch: the row identified by pConfigModem is deleted and novo is
                    // inserted, both in the same transaction. For example, changing modoID from 1
                    // to 2 deletes (d, p, 1) and then inserts (d, p, 2). If the insert fails, the
                    // rollback leaves the old row in place.
                    string sqlDelete = "[dbo].[ApagarConfigModem]";
                    SqlCommand dcomm = new SqlCommand(sqlDelete, conn);
                    dcomm.Transaction = trans;
                    dcomm.Parameters.AddWithValue("@dispositivoID", DBNullValidator.DBNull(pConfigModem.DispositivoID));
                    dcomm.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pConfigModem.ProvaID));
                    dcomm.Parameters.AddWithValue("@modoID", DBNullValidator.DBNull(pConfigModem.ModoID));

                    dcomm.Parameters.Add("@retValue", SqlDbType.Int);
                    dcomm.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                    dcomm.CommandType = CommandType.StoredProcedure;

                    //obtenha um NonQuery
                    dcomm.ExecuteNonQuery();

                    int retureValue = -1;
                    retureValue = (int)dcomm.Parameters["@retValue"].Value;

                    if (retureValue != 1)
                    {
                        // Aborts before the insert is tried; the catch rolls back the transaction.
                        throw new NotDeletedException("ConfigModem");
                    }

                    string SqlInsert = "[dbo].[InserirConfigModem]";

                    SqlCommand comm = new SqlCommand(SqlInsert, conn);
                    comm.Transaction = trans;
                    // The insert takes its values from novo, not pConfigModem; novo may differ
                    // from it in any of the three IDs.
                    comm.Parameters.AddWithValue("@dispositivoID", DBNullValidator.DBNull(novo.DispositivoID));
                    comm.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(novo.ProvaID));
                    comm.Parameters.AddWithValue("@modoID", DBNullValidator.DBNull(novo.ModoID));

                    comm.Parameters.Add("@retValue", SqlDbType.Int);
                    comm.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                    comm.CommandType = CommandType.StoredProcedure;

                    //obtenha um NonQuery
                    comm.ExecuteNonQuery();

                    retureValue = -1;
                    retureValue = (int)comm.Parameters["@retValue"].Value;

                    if (retureValue != 1)
                    {
                        throw new NotInsertedException("ConfigModem");
                    }

                    // Commit happens only after both procedures returned 1.
                    trans.Commit();
                }
                
            }
            catch (SqlException sqlex)
            {
                // Rollback runs before the error is converted, so a delete already applied does
                // not stay when the insert raises a SQL error.
                if (trans != null) { trans.Rollback(); }
                
                throw new DBMessage(sqlex.Number);
            }
            catch (Exception)
            {
                // Covers NotUpdatedException, NotDeletedException and NotInsertedException thrown
                // above, undoing any work already done in the transaction before rethrowing.
                if (trans != null) { trans.Rollback(); }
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
        #endregion


        /// <summary>
        /// Returns the configuration of one device in one prova, or null when no row matches.
        /// modemID is compared with the dispositivoID column.
        /// </summary>
        public IConfigModem GetConfigModemByModemID(int provaID, int modemID)
        {
            SqlConnection conn = null;
            // Stays null unless a row is read, which is how "not found" reaches the caller.
            IConfigModem conf = null;

            try
            {
                try
                {
                    //instruo a camada DAL de forma a obter a ligao autenticada  base de dados
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                //execo do comando SQL na base de dados
                string sqlQuery = "SELECT dispositivoID, provaID, modoId  " +
                    "FROM COnfigModem WHERE provaID =@provaID and dispositivoID = @dispID";

                SqlCommand comm = new SqlCommand(sqlQuery, conn);
                // Both values are bound as parameters; the names must match @provaID and @dispID
                // in the query text.
                comm.Parameters.AddWithValue("@provaID", provaID);
                comm.Parameters.AddWithValue("@dispID", modemID);

                SqlDataReader dr = comm.ExecuteReader();

                SmartDataReader sdr = new SmartDataReader(dr);

                // Only the first row is read. If several rows share the same provaID and
                // dispositivoID, the rest are ignored.
                if (sdr.Read())
                {
                    conf = new ConfigModem(
                        sdr.GetInt32(0),
                        sdr.GetInt32(1),
                        sdr.GetInt32(2)
                        );
                }
            }
            catch (SqlException sqlex)
            {
                throw new DBMessage(sqlex.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                //fecho a ligao com a base de dados
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
            return conf;
        }
    }
}
