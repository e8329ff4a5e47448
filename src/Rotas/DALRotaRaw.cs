/*
 * Maps raw route points (IRotaRaw) to and from the RotaRaw table of a SQL Server database. The
 * route given to the constructor drives Insert, Update and the two Delete overloads. Each of those
 * calls a stored procedure and requires its return value to be exactly 1. The read methods and
 * BulkInsert ignore that route and work from their arguments. Every method takes its connection
 * from DALConnectionManager, opens it if needed and closes it in a finally block; connection
 * failures surface as CannotConnectException, SqlException as DBMessage carrying the server error
 * number, and other exceptions are rethrown unchanged.
 */
namespace TELNELIO.Rotas
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Collections;
    using SafetyRally.Logger;
    using TELNELIO.Utils;

    using SRODL.ClassDefinition.Rotas;
    using SRODL.Exceptions.DAL;
    using SRODL.Interfaces.Rotas;
    using TELNELIO.Rotas;
    using SRODL.Exceptions;

    using TELNELIO.ConnectionHelper;
    
    
    /// <summary>
    /// Objecto que estabelece ligacao 
    /// com a base de dados
    /// </summary>
    public class DALRotaRaw : IDALRotaRaw, IDALStructure
    {

        /// <summary>
        /// Route whose values Insert, Update and both Delete overloads send; GetAllObjects,
        /// GetRotaRawByProvaID and BulkInsert never read it.
        /// </summary>
        private IRotaRaw pRota;

        /// <summary>
        /// Logger taken from SRLogManager's common logger when the object is created and used here
        /// only for debug tracing.
        /// </summary>
        private ISRLog log = SRLogManager.GetCommonLogger();




        /// <summary>
        /// REQUIRES: _Rota != null
        /// </summary>
        /// <param name="pRota"></param>
        public DALRotaRaw(IRotaRaw pRota)
        {
            log.Debug("creating object DALRotaRaw");
            // The route is stored by reference, so property changes the caller makes after
            // construction are what the next Insert, Update or Delete sends. A null route is
            // accepted here but makes those four methods fail at their first log line, before any
            // connection is touched.
            this.pRota = pRota;
        }
        
        /// <summary>
        /// Método que insere uma Rota na base de dados
        /// </summary>
        /// <exception cref="CannotConnectException">Problem while creating the connection</exception>
        /// <exception cref="NotInsertedException">Columns affected isn't equal to 1</exception>
        /// <exception cref="DBMessage">DBMessage</exception>
        public void Insert()
        {
            log.DebugFormat("Initializing RotaRaw Insert method [Valor={0}]", pRota.ProvaID);

            SqlConnection conn = null;
            
            try
            {
                try
                {
                    // The inner catch wraps every failure of getting or opening the connection,
                    // SqlException included, in CannotConnectException; since that exception is
                    // not a SqlException, it reaches the caller through the generic rethrow and
                    // not as DBMessage.
                    conn = DALConnectionManager.GetInstance().Connection;
                    // Opening only when the state is not Open avoids an InvalidOperationException
                    // if the manager returns a connection that is already open.
                    if (conn.State != ConnectionState.Open)
                    {

                        conn.Open();

                    }

                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                string sqlString = "[dbo].[InserirRotaRaw]";
                SqlCommand cmd = new SqlCommand(sqlString, conn);


                // Insert sends no @posicaoID, while Update and both Delete overloads do. Every
                // value passes through DBNullValidator.DBNull before binding, and AddWithValue
                // infers each SQL type from the resulting .NET value.
                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pRota.ProvaID));

                cmd.Parameters.AddWithValue("@data", DBNullValidator.DBNull(pRota.Data));
                cmd.Parameters.AddWithValue("@longitude", DBNullValidator.DBNull(pRota.Longitude));
                cmd.Parameters.AddWithValue("@latitude", DBNullValidator.DBNull(pRota.Latitude));
                cmd.Parameters.AddWithValue("@velocidadeLevantamento", DBNullValidator.DBNull(pRota.VelocidadeLevantamento));
                cmd.Parameters.AddWithValue("@sensores", DBNullValidator.DBNull(pRota.Sensores));
                cmd.Parameters.AddWithValue("@rumo", DBNullValidator.DBNull(pRota.Rumo));
                cmd.Parameters.AddWithValue("@cobertura", DBNullValidator.DBNull(pRota.Cobertura));

                cmd.Parameters.AddWithValue("@safetyid", DBNullValidator.DBNull(pRota.SafetyID));

                // A ReturnValue parameter receives the integer the procedure returns with RETURN,
                // not the row count ExecuteNonQuery reports; the code below treats that integer as
                // the number of affected rows.
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                // StoredProcedure makes the command text run as a procedure name, which is also
                // what lets the return value be captured.
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();



                int LinhasAfectadas = -1;
                LinhasAfectadas = (int)cmd.Parameters["@retValue"].Value;

                // Anything other than exactly one, for example 0 or 2, throws
                // NotInsertedException; that is not a SqlException, so it passes through the
                // generic catch unchanged.
                if (LinhasAfectadas != 1)
                {
                    throw new NotInsertedException("RotaRaw");

                }


                log.DebugFormat("RotaRaw[{0}] insert succeded", pRota.ProvaID);

            }
            catch (SqlException ex)
            {

                // Only the server error number travels on; the message text and the original
                // exception are not passed to DBMessage.
                throw new DBMessage(ex.Number);

            }
            catch (Exception ex)
            {
                // A bare throw rethrows CannotConnectException, NotInsertedException and any other
                // error with its stack trace intact.
                throw;
            }
            finally
            {
                // Runs on success and on failure, so the connection is closed even when the insert
                // is rejected.
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }


        /// <summary>
        /// Removes the route through ApagarRotaRaw, passing pRota's ProvaID and PosicaoID, and uses
        /// the same connection handling and exactly-one check as Insert; a mismatch is reported as
        /// NotInsertedException with the name Rota.
        /// </summary>
        public void Delete()
        {
            log.DebugFormat("Initializing RotaRaw delete method [Valor={0}]", pRota.ProvaID);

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
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                string sqlString = "[dbo].[ApagarRotaRaw]";
                SqlCommand cmd = new SqlCommand(sqlString, conn);


                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pRota.ProvaID));

                cmd.Parameters.AddWithValue("@posicaoID", DBNullValidator.DBNull(pRota.PosicaoID));

                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();



                int LinhasAfectadas = -1;
                LinhasAfectadas = (int)cmd.Parameters["@retValue"].Value;

                if (LinhasAfectadas != 1)
                {
                    throw new NotInsertedException("Rota");

                }


                log.DebugFormat("RotaRaw[{0}] delete succeded", pRota.ProvaID);

            }
            catch (SqlException ex)
            {

                throw new DBMessage(ex.Number);

            }
            catch (Exception ex)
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
        /// Sends every field of pRota, PosicaoID included, to ActualizarRotaRaw; connection
        /// handling, error translation and the exactly-one check match Insert.
        /// </summary>
        public void Update()
        {
            log.DebugFormat("Initializing RotaRaw update method [Valor={0}]", pRota.ProvaID);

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
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                string sqlString = "[dbo].[ActualizarRotaRaw]";
                SqlCommand cmd = new SqlCommand(sqlString, conn);



                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pRota.ProvaID));

                cmd.Parameters.AddWithValue("@posicaoID", DBNullValidator.DBNull(pRota.PosicaoID));

                cmd.Parameters.AddWithValue("@data", DBNullValidator.DBNull(pRota.Data));
                cmd.Parameters.AddWithValue("@longitude", DBNullValidator.DBNull(pRota.Longitude));
                cmd.Parameters.AddWithValue("@latitude", DBNullValidator.DBNull(pRota.Latitude));
                cmd.Parameters.AddWithValue("@velocidadeLevantamento", DBNullValidator.DBNull(pRota.VelocidadeLevantamento));
                cmd.Parameters.AddWithValue("@sensores", DBNullValidator.DBNull(pRota.Sensores));
                cmd.Parameters.AddWithValue("@rumo", DBNullValidator.DBNull(pRota.Rumo));
                cmd.Parameters.AddWithValue("@cobertura", DBNullValidator.DBNull(pRota.Cobertura));

                cmd.Parameters.AddWithValue("@safetyid", DBNullValidator.DBNull(pRota.SafetyID));

                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();



                int LinhasAfectadas = -1;
                LinhasAfectadas = (int)cmd.Parameters["@retValue"].Value;

                if (LinhasAfectadas != 1)
                {
                    throw new NotInsertedException("RotaRaw");

                }


                log.DebugFormat("RotaRaw [{0}] update succeded", pRota.ProvaID);

            }
            catch (SqlException ex)
            {

                throw new DBMessage(ex.Number);

            }
            catch (Exception ex)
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
        /// REQUIRES: true
        /// </summary>
        /// <returns>
        /// MODIFIES: 
        /// EFFECTS: if 'rotasRaw' is the table of Rotasinside the database 
        ///             and 'newProva' is a ProvaRaw of 'rotasRaw' then
        ///              returns the table which contains all Rotas of 'rotasRaw'.
        /// Recolhe Objectos da Prova Raw da base de dados
        /// </returns>
        /// <exception cref="CannotConnectException">Problem while creating the connection</exception>
        /// <exception cref="DBMessage">DBMessage</exception>
        public ArrayList GetAllObjects()
        {
            
            SqlConnection conn = null;
            // The list exists before the query runs, so an empty table returns an empty list
            // rather than null.
            ArrayList listaRotaRaw = new ArrayList();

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
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                // The column order in this SELECT fixes the ordinals read below; adding or
                // reordering columns means changing both places together.
                SqlCommand m_command = new SqlCommand("SELECT provaID, posicaoID, data, longitude, latitude, velocidadeLevantamento, sensores, rumo, cobertura, safetyid FROM RotaRaw", conn);


                // execute query
                SqlDataReader dr = m_command.ExecuteReader();

                // Values are read through SmartDataReader wrapping the SqlDataReader rather than
                // from the raw reader.
                SmartDataReader sdr = new SmartDataReader(dr);

                while (sdr.Read())
                {
                    // Ordinals 0 to 8 go to the RotaRaw constructor in SELECT order: provaID,
                    // posicaoID, data, longitude, latitude, velocidadeLevantamento, sensores,
                    // rumo, cobertura. Each getter must match its column's type, e.g. ordinal 3 is
                    // read as a double and ordinal 8 as a boolean.
                    IRotaRaw rotaRaw = new RotaRaw(sdr.GetInt32(0), sdr.GetInt32(1), sdr.GetDateTime(2), sdr.GetDouble(3), sdr.GetDouble(4), sdr.GetInt32(5), sdr.GetInt32(6), sdr.GetInt32(7), sdr.GetBoolean(8));
                    // safetyid, at ordinal 9, is not a constructor argument and is assigned
                    // through the property afterwards.
                    rotaRaw.SafetyID = sdr.GetInt32(9);


                    listaRotaRaw.Add(rotaRaw);

                }

                log.Debug(string.Format("Returning {0} RotasRaw", listaRotaRaw.Count));

            }
            catch (SqlException ex)
            {

                throw new DBMessage(ex.Number);

            }
            catch (Exception ex)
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


            return listaRotaRaw;
        }

        /// <summary>
        /// Same mapping as GetAllObjects, limited to rows whose provaid equals the argument. The id
        /// is bound as a parameter, not concatenated into the SQL, and an id with no rows yields an
        /// empty list.
        /// </summary>
        public ArrayList GetRotaRawByProvaID(int ProvaID)
        {

            SqlConnection conn = null;
            ArrayList listaRotaRaw = new ArrayList();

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
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                SqlCommand m_command = new SqlCommand("SELECT provaID, posicaoID, data, longitude, latitude, velocidadeLevantamento, sensores, rumo, cobertura, safetyid FROM RotaRaw where provaid = @provaID", conn);
                m_command.Parameters.AddWithValue("@provaID", ProvaID);

                // execute query
                SqlDataReader dr = m_command.ExecuteReader();

                SmartDataReader sdr = new SmartDataReader(dr);

                while (sdr.Read())
                {
                    IRotaRaw rotaRaw = new RotaRaw(sdr.GetInt32(0), sdr.GetInt32(1), sdr.GetDateTime(2), sdr.GetDouble(3), sdr.GetDouble(4), sdr.GetInt32(5), sdr.GetInt32(6), sdr.GetInt32(7), sdr.GetBoolean(8));
                    rotaRaw.SafetyID = sdr.GetInt32(9);


                    listaRotaRaw.Add(rotaRaw);

                }

                log.Debug(string.Format("Returning {0} RotasRaw", listaRotaRaw.Count));

            }
            catch (SqlException ex)
            {

                throw new DBMessage(ex.Number);

            }
            catch (Exception ex)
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


            return listaRotaRaw;
        }

        /// <summary>
        /// This method apply bulk insert, is used when the database is getting Rotas
        /// </summary>
        /// <param name="ProvaID"></param>
        /// <param name="objs"></param>
        public void BulkInsert(int ProvaID, ArrayList objs)
        {
            SqlConnection conn = null;
            // Stays null until BeginTransaction succeeds, so the catch blocks roll back only when
            // a transaction was actually started.
            SqlTransaction tran = null;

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
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                // Every command in this method is enlisted in this transaction, so the delete and
                // all inserts commit or roll back together.
                tran = conn.BeginTransaction();



                // All existing rows for the prova are removed first, making the call a full
                // replacement: 120 stored points and 80 items in objs leave exactly 80. With an
                // empty objs the rows are deleted, the commit still runs and none remain.
                string sqlStringDelete = "DELETE FROM RotaRaw WHERE [ProvaID]=@ProvaID";


                SqlCommand cmdDelete = new SqlCommand(sqlStringDelete, conn);

                cmdDelete.Parameters.AddWithValue("@ProvaID", ProvaID);
                // SqlClient requires a command on a connection with a pending local transaction to
                // have its Transaction set; without it ExecuteNonQuery throws.
                cmdDelete.Transaction = tran;
                cmdDelete.ExecuteNonQuery();





                // rotas
                foreach (IRotaRaw rotaRaw in objs)
                {
                    // The foreach casts each element to IRotaRaw; an element of another type
                    // throws InvalidCastException, which the generic catch turns into a rollback.
                    string sqlString = "[dbo].[InserirRotaRaw]";
                    SqlCommand cmd = new SqlCommand(sqlString, conn);

                    cmd.Transaction = tran;

                    // The method's ProvaID argument replaces each object's own ProvaID, so all
                    // items are stored under that prova; as in Insert, PosicaoID is not sent.
                    cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(ProvaID));

                    cmd.Parameters.AddWithValue("@data", DBNullValidator.DBNull(rotaRaw.Data));
                    cmd.Parameters.AddWithValue("@longitude", DBNullValidator.DBNull(rotaRaw.Longitude));
                    cmd.Parameters.AddWithValue("@latitude", DBNullValidator.DBNull(rotaRaw.Latitude));
                    cmd.Parameters.AddWithValue("@velocidadeLevantamento", DBNullValidator.DBNull(rotaRaw.VelocidadeLevantamento));
                    cmd.Parameters.AddWithValue("@sensores", DBNullValidator.DBNull(rotaRaw.Sensores));
                    cmd.Parameters.AddWithValue("@rumo", DBNullValidator.DBNull(rotaRaw.Rumo));
                    cmd.Parameters.AddWithValue("@cobertura", DBNullValidator.DBNull(rotaRaw.Cobertura));
                    cmd.Parameters.AddWithValue("@safetyid", DBNullValidator.DBNull(rotaRaw.SafetyID));
                   
                    cmd.Parameters.Add("@retValue", SqlDbType.Int);
                    cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.ExecuteNonQuery();



                    int LinhasAfectadas = -1;
                    LinhasAfectadas = (int)cmd.Parameters["@retValue"].Value;

                    // we stop de commit because something went wrong

                    if (LinhasAfectadas != 1)
                    {
                        // Throwing here leaves the loop before Commit; the generic catch rolls
                        // back, so the delete and the earlier inserts are undone as well.
                        throw new NotInsertedException("RotaRaw");

                    }



                }




                // Reached only when the delete and every insert succeeded and each insert returned
                // 1.
                tran.Commit();


            }
            catch (SqlException ex)
            {
                if (tran != null)
                {
                    // A server error at any step, including the initial delete, undoes the whole
                    // batch before the error number is reported.
                    tran.Rollback();
                }
                throw new DBMessage(ex.Number);

            }
            catch (Exception ex)
            {
                if (tran != null)
                {
                    tran.Rollback();
                }
                throw;
            }
            finally
            {
                // By this point the commit or the rollback has already run, so closing never
                // happens before the transaction's outcome is decided in this method.
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }

        }

        public void Delete(DateTime dataTrigger)
        {
            log.DebugFormat("Initializing RotaRaw delete method [Valor={0}]", pRota.ProvaID);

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
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                string sqlString = "[dbo].[ApagarRotaRawData]";
                SqlCommand cmd = new SqlCommand(sqlString, conn);


                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pRota.ProvaID));

                cmd.Parameters.AddWithValue("@posicaoID", DBNullValidator.DBNull(pRota.PosicaoID));
                cmd.Parameters.AddWithValue("@data", DBNullValidator.DBNull(dataTrigger));
                cmd.Parameters.AddWithValue("@safetyID", DBNullValidator.DBNull(pRota.SafetyID));

                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();



                int LinhasAfectadas = -1;
                LinhasAfectadas = (int)cmd.Parameters["@retValue"].Value;

                if (LinhasAfectadas != 1)
                {
                    throw new NotInsertedException("Rota");

                }


                log.DebugFormat("RotaRaw[{0}] delete succeded", pRota.ProvaID);

            }
            catch (SqlException ex)
            {

                throw new DBMessage(ex.Number);

            }
            catch (Exception ex)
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
    }
}
