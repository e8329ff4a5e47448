/*
 * Maps route tracking points (IRota records) to and from the RotaMain table in SQL Server. Each
 * DALRota wraps one IRota, and Insert, Update and Delete send that object's fields to stored
 * procedures, treating any procedure return value other than 1 as a failure. The query methods
 * ignore the wrapped object and read RotaMain rows into an ArrayList of Rota objects, while
 * BulkInsert replaces every row of one prova and etapa inside a single transaction. Every data
 * method follows the same sequence: get the connection from DALConnectionManager, open it if
 * needed, run the command, and close it in finally. SQL errors surface as DBMessage and connection
 * errors as CannotConnectException.
 */
using System;
using System.Data.SqlClient;
using SafetyRally.Logger;
using TELNELIO.ConnectionHelper;
using SRODL.ClassDefinition.Rotas;
using SRODL.Interfaces.Rotas;
using SRODL.Exceptions.DAL;
using TELNELIO.Utils;
using SRODL.ClassDefinition;
using System.Collections;

namespace TELNELIO.Rotas
{
    /// <summary>
    /// Serves two roles: as IDALStructure it persists the single IRota given to the constructor,
    /// and as IDALRota it offers queries and a bulk replace that take their keys as arguments.
    /// </summary>
    public class DALRota : IDALRota, IDALStructure
    {
        /// <summary>
        /// The record that Insert, Update and Delete act on. It is set once in the constructor and
        /// not checked for null, so a null value first fails as a NullReferenceException at the
        /// opening log call of those methods.
        /// </summary>
        private IRota pRota;
        /// <summary>
        /// Taken from SRLogManager's common logger in the constructor and used by every method for
        /// debug tracing.
        /// </summary>
        private ISRLog log;

        public DALRota(IRota pRota)
        {
            log = SRLogManager.GetCommonLogger();
            log.Debug("creating object DALRota");
            this.pRota = pRota;
        }

        #region IDALStructure Members
        /// <summary>
        /// Insert the IRota object into the database using the [dbo].[InserirRotaMain] procedure
        /// </summary>
        public void Insert()
        {
            log.DebugFormat("Initializing Rota Insert method [Valor={0}]", pRota.ProvaID);

            SqlConnection conn = null;

            try
            {

                // Open DB connection
                try
                {
                    // Opening happens in its own try so that any failure here, a SqlException
                    // included, is wrapped as CannotConnectException and does not reach the outer
                    // SqlException handler that produces DBMessage.
                    conn = DALConnectionManager.GetInstance().Connection;

                    if (conn.State != System.Data.ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    // The original exception is kept as the inner exception, unlike the DBMessage
                    // path, which passes on only the SQL error number.
                    throw new CannotConnectException(e);
                }

                string apName = "[dbo].[InserirRotaMain]";

                //prepare command
                SqlCommand cmd = new SqlCommand(apName, conn);

                // The parameter names must match those declared by InserirRotaMain; each value
                // goes through DBNullValidator.DBNull before it is bound.
                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pRota.ProvaID));
                cmd.Parameters.AddWithValue("@posicaoID", DBNullValidator.DBNull(pRota.PosicaoID));
                cmd.Parameters.AddWithValue("@data", DBNullValidator.DBNull(pRota.Data));
                cmd.Parameters.AddWithValue("@longitude", DBNullValidator.DBNull(pRota.Longitude));
                cmd.Parameters.AddWithValue("@latitude", DBNullValidator.DBNull(pRota.Latitude));
                cmd.Parameters.AddWithValue("@velocidadeLevantamento", DBNullValidator.DBNull(pRota.VelocidadeLevantamento));
                cmd.Parameters.AddWithValue("@sensores", DBNullValidator.DBNull(pRota.Sensores));
                cmd.Parameters.AddWithValue("@rumo", DBNullValidator.DBNull(pRota.Rumo));
                cmd.Parameters.AddWithValue("@etapaID", DBNullValidator.DBNull(pRota.EtapaID));
                cmd.Parameters.AddWithValue("@cobertura", DBNullValidator.DBNull(pRota.Cobertura));                

                // A ReturnValue parameter receives the integer from the procedure's RETURN
                // statement, which is how success is reported rather than by an affected-row
                // count.
                cmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;


                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                //execute the command
                cmd.ExecuteNonQuery();

                int retValue = -1;
                // The cast is made after ExecuteNonQuery, since the return value is only filled in
                // once the command has run.
                retValue = (int)cmd.Parameters["@retValue"].Value;

                // Only 1 counts as success; for example, a procedure that ends without an explicit
                // RETURN yields 0 and this throws NotInsertedException.
                if (retValue != 1)
                    throw new NotInsertedException("Rota");

                log.DebugFormat("Rota[{0}] insert succeded", pRota.ProvaID);
            }
            catch (SqlException e)
            {
                // Only the SQL Server error number is passed on, so callers tell errors apart by
                // that number.
                throw new DBMessage(e.Number);
            }
            catch (Exception e)
            {
                // Everything else, including NotInsertedException and CannotConnectException
                // raised inside the try, is rethrown unchanged with its stack trace.
                throw;
            }
            finally
            {
                // The connection is closed on every path, so the next call finds it closed and
                // reopens it at the top of its own try.
                if (conn != null)
                    if (conn.State == System.Data.ConnectionState.Open)
                        conn.Close();
            }
        }

        /// <summary>
        /// Delete the object of the database using the [dbo].[ApagarRotaMain] procedure. 
        /// </summary>
        public void Delete()
        {
            log.DebugFormat("Initializing Rota delete method [Valor={0}]", pRota.ProvaID);

            SqlConnection conn = null;

            try
            {
                // Open DB connection
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;

                    if (conn.State != System.Data.ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }


                string apName = "[dbo].[ApagarRotaMain]";

                //prepare command
                SqlCommand cmd = new SqlCommand(apName, conn);

                // The key columns prova, etapa and posicao identify the row to remove; no other
                // fields of pRota are sent.
                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pRota.ProvaID));
                cmd.Parameters.AddWithValue("@etapaID", DBNullValidator.DBNull(pRota.EtapaID));
                cmd.Parameters.AddWithValue("@posicaoID", DBNullValidator.DBNull(pRota.PosicaoID));

                cmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;


                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                //execute the command
                cmd.ExecuteNonQuery();

                int retValue = -1;
                retValue = (int)cmd.Parameters["@retValue"].Value;

                // A return value other than 1 raises NotInsertedException("Rota"), the same type
                // that Insert uses.
                if (retValue != 1)
                    throw new NotInsertedException("Rota");

                log.DebugFormat("Rota[{0}] delete succeded", pRota.ProvaID);

            }
            catch (SqlException e)
            {
                throw new DBMessage(e.Number);
            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
                if (conn != null)
                    if (conn.State == System.Data.ConnectionState.Open)
                        conn.Close();
            }
        }

        /// <summary>
        /// Update the object of the database using the [dbo].[ActualizarRotaMain] procedure. 
        /// </summary>
        public void Update()
        {
            log.DebugFormat("Initializing Rota update method [Valor={0}]", pRota.ProvaID);
            SqlConnection conn = null;

            try
            {
                // Open DB connection
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != System.Data.ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                string apName = "[dbo].[ActualizarRotaMain]";

                //prepare command
                SqlCommand cmd = new SqlCommand(apName, conn);

                // The same ten fields as Insert are sent, so ActualizarRotaMain receives the full
                // record and not only the changed values.
                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pRota.ProvaID));
                cmd.Parameters.AddWithValue("@posicaoID", DBNullValidator.DBNull(pRota.PosicaoID));
                cmd.Parameters.AddWithValue("@data", DBNullValidator.DBNull(pRota.Data));
                cmd.Parameters.AddWithValue("@longitude", DBNullValidator.DBNull(pRota.Longitude));
                cmd.Parameters.AddWithValue("@latitude", DBNullValidator.DBNull(pRota.Latitude));
                cmd.Parameters.AddWithValue("@velocidadeLevantamento", DBNullValidator.DBNull(pRota.VelocidadeLevantamento));
                cmd.Parameters.AddWithValue("@sensores", DBNullValidator.DBNull(pRota.Sensores));
                cmd.Parameters.AddWithValue("@rumo", DBNullValidator.DBNull(pRota.Rumo));
                cmd.Parameters.AddWithValue("@etapaID", DBNullValidator.DBNull(pRota.EtapaID));
                cmd.Parameters.AddWithValue("@cobertura", DBNullValidator.DBNull(pRota.Cobertura));

                cmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;


                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                //execute the command
                cmd.ExecuteNonQuery();

                int retValue = -1;
                retValue = (int)cmd.Parameters["@retValue"].Value;

                if (retValue != 1)
                    throw new NotInsertedException("Rota");

                log.DebugFormat("Rota[{0}] update succeded", pRota.ProvaID);

            }
            catch (SqlException e)
            {
                throw new DBMessage(e.Number);
            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
                if (conn != null)
                    if (conn.State == System.Data.ConnectionState.Open)
                        conn.Close();

            }
        }

        #endregion IDALStructure Members

        #region IDALRota Members

        public ArrayList GetAllObjects()
        {
            SqlConnection conn = null;
            ArrayList al = new ArrayList();

            try
            {
                // Open DB connection
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != System.Data.ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                // The column order in this SELECT fixes the ordinals read below; adding or
                // reordering columns means changing the Rota construction to match.
                SqlCommand cmd = new SqlCommand("SELECT provaID, posicaoID, data, longitude, latitude, velocidadeLevantamento, sensores, rumo, etapaID, cobertura FROM RotaMain", conn);
                SqlDataReader reader = cmd.ExecuteReader();

                SmartDataReader dataReader = new SmartDataReader(reader);
                while (dataReader.Read())
                {
                    // Ordinals 0 to 9 follow the SELECT list and must line up with the parameter
                    // order of the Rota constructor: ints for the IDs, speed, sensors and heading,
                    // a DateTime for data, doubles for longitude and latitude, and a bool for
                    // cobertura.
                    IRota p = new Rota(dataReader.GetInt32(0),
                                        dataReader.GetInt32(1),
                                        dataReader.GetDateTime(2),
                                        dataReader.GetDouble(3),
                                        dataReader.GetDouble(4),
                                        dataReader.GetInt32(5),
                                        dataReader.GetInt32(6),
                                        dataReader.GetInt32(7),
                                        dataReader.GetInt32(8),
                                        dataReader.GetBoolean(9));
                    al.Add(p);
                }
                // An empty table yields an empty ArrayList, not null, and the count logged is 0.
                log.Debug(string.Format("Returning {0} Rotas",al.Count));

            }
            catch (SqlException e)
            {
                throw new DBMessage(e.Number);
            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
                if (conn != null)
                    if (conn.State == System.Data.ConnectionState.Open)
                        conn.Close();

            }
            // The list is returned only after finally has closed the connection; on any exception
            // nothing is returned.
            return al;
        }

        //get all tracking points by prova and etapa ID
        public ArrayList GetRotaMainByProvaID(int ProvaID, int EtapaID)
        {
            SqlConnection conn = null;
            ArrayList al = new ArrayList();

            try
            {
                // Open DB connection
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != System.Data.ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                // The filter values are bound as parameters rather than concatenated into the SQL
                // text, and both conditions must match for a row to be returned.
                SqlCommand cmd = new SqlCommand("SELECT provaID, posicaoID, data, longitude, latitude, velocidadeLevantamento, sensores, rumo, etapaID, cobertura FROM RotaMain where provaid = @provaID AND etapaID = @etapaID", conn);
                cmd.Parameters.AddWithValue("@provaID", ProvaID);
                cmd.Parameters.AddWithValue("@etapaID", EtapaID);
                SqlDataReader reader = cmd.ExecuteReader();

                SmartDataReader dataReader = new SmartDataReader(reader);
                while (dataReader.Read())
                {
                    IRota p = new Rota(dataReader.GetInt32(0),
                                        dataReader.GetInt32(1),
                                        dataReader.GetDateTime(2),
                                        dataReader.GetDouble(3),
                                        dataReader.GetDouble(4),
                                        dataReader.GetInt32(5),
                                        dataReader.GetInt32(6),
                                        dataReader.GetInt32(7),
                                        dataReader.GetInt32(8),
                                        dataReader.GetBoolean(9));
                    al.Add(p);
                }
                log.Debug(string.Format("Returning {0} Rotas", al.Count));

            }
            catch (SqlException e)
            {
                throw new DBMessage(e.Number);
            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
                if (conn != null)
                    if (conn.State == System.Data.ConnectionState.Open)
                        conn.Close();

            }
            return al;
        }


        //get the tracking points by prova and etapa ID within a range of posicao IDs
        public ArrayList GetRotaMainByPosicoesZona(int ProvaID, int EtapaID, int posIni, int posFim)
        {
            SqlConnection conn = null;
            ArrayList al = new ArrayList();

            try
            {
                // Open DB connection
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != System.Data.ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                // Both bounds are inclusive: with posIni 10 and posFim 20 the rows with posicaoID
                // 10, 11 through 20 are returned, and if posIni is greater than posFim the list
                // comes back empty.
                SqlCommand cmd = new SqlCommand("SELECT provaID, posicaoID, data, longitude, latitude, velocidadeLevantamento, sensores, rumo, etapaID, cobertura FROM RotaMain where provaid = @provaID AND etapaID = @etapaID and posicaoID >= @posIni and posicaoID <= @posFim", conn);
                cmd.Parameters.AddWithValue("@provaID", ProvaID);
                cmd.Parameters.AddWithValue("@etapaID", EtapaID);
                cmd.Parameters.AddWithValue("@posIni", posIni);
                cmd.Parameters.AddWithValue("@posFim", posFim);

                SqlDataReader reader = cmd.ExecuteReader();

                SmartDataReader dataReader = new SmartDataReader(reader);
                while (dataReader.Read())
                {
                    IRota p = new Rota(dataReader.GetInt32(0),
                                        dataReader.GetInt32(1),
                                        dataReader.GetDateTime(2),
                                        dataReader.GetDouble(3),
                                        dataReader.GetDouble(4),
                                        dataReader.GetInt32(5),
                                        dataReader.GetInt32(6),
                                        dataReader.GetInt32(7),
                                        dataReader.GetInt32(8),
                                        dataReader.GetBoolean(9));
                    al.Add(p);
                }
                log.Debug(string.Format("Returning {0} Rotas", al.Count));

            }
            catch (SqlException e)
            {
                throw new DBMessage(e.Number);
            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
                if (conn != null)
                    if (conn.State == System.Data.ConnectionState.Open)
                        conn.Close();

            }
            return al;
        }


        /// <summary>
        /// Replaces all RotaMain rows for one prova and etapa with the given list. The ProvaID and
        /// EtapaID arguments are written to every inserted row in place of the values held by each
        /// item.
        /// </summary>
        public void BulkInsert(int ProvaID, int EtapaID, ArrayList objs)
        {
            SqlConnection conn = null;
            SqlTransaction trans = null;

            try
            {

                // Open DB connection
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != System.Data.ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                // The transaction starts only after the connection is open, so a connection
                // failure leaves trans null and nothing to roll back.
                trans = conn.BeginTransaction();

                //first, delete all records with the same ProvaID and EtapaID
                string delSQL = "DELETE FROM RotaMain WHERE [ProvaID]=@ProvaID AND [EtapaID]=@EtapaID";
                SqlCommand cmdDel = new SqlCommand(delSQL, conn);
                cmdDel.Parameters.AddWithValue("@ProvaID", ProvaID);
                cmdDel.Parameters.AddWithValue("@EtapaID", EtapaID);
                // Each command must be enlisted in the transaction explicitly, because SqlClient
                // rejects a command on a connection that has a pending local transaction unless
                // the command is given that transaction.
                cmdDel.Transaction = trans;
                // The delete runs first, so an empty objs list clears the prova and etapa and
                // commits with no rows left.
                cmdDel.ExecuteNonQuery();

                // Each item is cast to IRota by the foreach; an item of another type throws
                // InvalidCastException, which rolls everything back, including the delete.
                foreach (IRota pRota in objs)
                {
                    string apName = "[dbo].[InserirRotaMain]";

                    //prepare command
                    SqlCommand cmd = new SqlCommand(apName, conn);
                    cmd.Transaction = trans;

                    // ProvaID here is the method argument, not pRota.ProvaID, so all rows land
                    // under the prova being replaced.
                    cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(ProvaID));
                    cmd.Parameters.AddWithValue("@posicaoID", DBNullValidator.DBNull(pRota.PosicaoID));
                    cmd.Parameters.AddWithValue("@data", DBNullValidator.DBNull(pRota.Data));
                    cmd.Parameters.AddWithValue("@longitude", DBNullValidator.DBNull(pRota.Longitude));
                    cmd.Parameters.AddWithValue("@latitude", DBNullValidator.DBNull(pRota.Latitude));
                    cmd.Parameters.AddWithValue("@velocidadeLevantamento", DBNullValidator.DBNull(pRota.VelocidadeLevantamento));
                    cmd.Parameters.AddWithValue("@sensores", DBNullValidator.DBNull(pRota.Sensores));
                    cmd.Parameters.AddWithValue("@rumo", DBNullValidator.DBNull(pRota.Rumo));
                    cmd.Parameters.AddWithValue("@etapaID", DBNullValidator.DBNull(EtapaID));
                    cmd.Parameters.AddWithValue("@cobertura", DBNullValidator.DBNull(pRota.Cobertura));

                    cmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                    cmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;


                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    //execute the command
                    cmd.ExecuteNonQuery();

                    int retValue = -1;
                    retValue = (int)cmd.Parameters["@retValue"].Value;

                    // One failed insert stops the loop; the exception goes to the catch below,
                    // which rolls back so the rows deleted earlier are restored.
                    if (retValue != 1)
                        throw new NotInsertedException("Rota");
                }

                // Nothing is visible to other connections until this commit, which happens only
                // after the delete and all inserts have succeeded.
                trans.Commit();


            }
            catch (SqlException e)
            {
                // The rollback runs before the SqlException is turned into DBMessage, so the table
                // keeps its state from before the call.
                if (trans != null)
                    trans.Rollback();

                throw new DBMessage(e.Number);
            }

            catch (Exception e)
            {
                // Covers non-SQL failures such as NotInsertedException, a bad cast or a null objs
                // list, which make foreach throw; the rollback happens before the rethrow.
                if (trans != null)
                    trans.Rollback();


                throw;
            }

            finally
            {
                if (conn != null)
                    if (conn.State == System.Data.ConnectionState.Open)
                        conn.Close();
            }
        }

        #endregion IDALRota Members
    }
}
