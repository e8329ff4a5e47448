/*
 * Persists and loads Etapa records for a prova in SQL Server. The wrapped IEtapa supplies the
 * values that Insert, Update and Delete send to stored procedures, while the query methods ignore
 * it and build new Etapa objects from rows of the Etapa table. Every method follows the same
 * sequence: take the connection from DALConnectionManager, open it if it is not already open, run
 * one command, then close it in finally. A failure to connect surfaces as CannotConnectException,
 * a SqlException raised afterwards becomes a DBMessage carrying the server error number, and every
 * other exception is rethrown unchanged. The queries treat etapaID 1 apart: GetEtapaVirtual reads
 * only that row, and the per-prova lists exclude it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using SafetyRally.Logger;
using System.Collections;

using TELNELIO.ConnectionHelper;
using TELNELIO.Utils;

using SRODL.ClassDefinition.Provas;
using SRODL.Interfaces.Provas;
using SRODL.Exceptions.DAL;
using SRODL.Exceptions;

namespace TELNELIO.Provas
{
    public class DALEtapa : IDALEtapa
    {
        /// <summary>
        /// Entity whose values Insert, Update and Delete send; set once by the constructor and
        /// never read by the query methods.
        /// </summary>
        private IEtapa pEtapa;
        /// <summary>
        /// Logger for the debug traces; the write methods log Nome before and after the call, the
        /// queries log only their result.
        /// </summary>
        private ISRLog log =  SRLogManager.GetCommonLogger();

        /// <summary>
        /// No null check here, so a null etp shows up as a NullReferenceException on the first
        /// pEtapa access in Insert, Update or Delete, which is the Nome in their opening log call.
        /// </summary>
        public DALEtapa(IEtapa etp)
        {
            log.Debug("Creating object DALEtapa");
            pEtapa = etp;
        }

        #region Métodos a Implementar

        #region IDALStructure Members

        /// <summary>
        /// Calls InserirEtapa with ProvaID, Nome, InicioPrevisto and EstadoEtapaID; EtapaID is not
        /// sent, and dataInicio is never written by this method.
        /// </summary>
        public void Insert()
        {
            log.DebugFormat("Initializing Etapa insert method [Valor={0}]", pEtapa.Nome);

            SqlConnection con = null;

            try
            {
                // Any failure while getting or opening the connection, including a SqlException
                // from Open, is wrapped here, so the outer SqlException handler only sees errors
                // from the command itself.
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;
                    // Opening only when needed reuses a connection that is already open; calling
                    // Open on an open SqlConnection would throw InvalidOperationException.
                    if (con.State != ConnectionState.Open)
                        con.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                string cSql = "[dbo].[InserirEtapa]";
                SqlCommand cmd = new SqlCommand(cSql, con);

                // Each value goes through DBNullValidator.DBNull before binding; the parameter
                // names must match those the procedure declares.
                cmd.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(pEtapa.ProvaID));
                cmd.Parameters.AddWithValue("@nome", DBNullValidator.DBNull(pEtapa.Nome));
                cmd.Parameters.AddWithValue("@dataPrevista", DBNullValidator.DBNull(pEtapa.InicioPrevisto));
                cmd.Parameters.AddWithValue("@estadoEtapaID", DBNullValidator.DBNull(pEtapa.EstadoEtapaID));
                // ReturnValue direction captures the integer the procedure RETURNs, not a result
                // set or an output parameter.
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                // CommandType must be StoredProcedure so cSql is run as a procedure name with the
                // parameters bound by name.
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();

                int ret = -1;
                ret = (int)cmd.Parameters["@retValue"].Value;

                // Any value other than 1 counts as failure; for example a procedure that ends
                // without an explicit RETURN gives 0 and lands here as NotInsertedException.
                if (ret != 1)
                {
                    throw new NotInsertedException("Etapa");
                }

                log.DebugFormat("Etapa[{0}] insert succeded", pEtapa.Nome);
            }
            catch (SqlException ex)
            {
                // Only errors raised after connecting reach this handler; SqlException is sealed,
                // so CannotConnectException and NotInsertedException cannot match and fall to the
                // next handler.
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                // Rethrows with the original stack, so CannotConnectException and the NotInserted,
                // NotDeleted and NotUpdated exceptions reach the caller as they are.
                throw;
            }
            finally
            {
                // If Connection threw, con is still null; if Open failed, the state is not Open;
                // in both cases nothing is closed.
                if (con != null)
                    if (con.State == ConnectionState.Open)
                        con.Close();
            }
        }

        /// <summary>
        /// Identifies the row by the ProvaID and EtapaID pair; Nome is used only in the log
        /// messages. Fails with NotDeletedException unless ApagarEtapa returns 1.
        /// </summary>
        public void Delete()
        {
            log.DebugFormat("Initializing Etapa delete method [{0}]", pEtapa.Nome);

            SqlConnection con = null;

            try
            {
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;
                    if (con.State != ConnectionState.Open)
                        con.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                string cSql = "[dbo].[ApagarEtapa]";
                SqlCommand cmd = new SqlCommand(cSql, con);

                cmd.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(pEtapa.ProvaID));
                cmd.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(pEtapa.EtapaID));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();

                int ret = -1;
                ret = (int)cmd.Parameters["@retValue"].Value;

                if (ret != 1)
                {
                    throw new NotDeletedException("Etapa");
                }

                log.DebugFormat("Etapa [{0}] delete succeded", pEtapa.Nome);
            }
            catch (SqlException ex)
            {
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (con != null)
                    if (con.State == ConnectionState.Open)
                        con.Close();
            }
        }

        /// <summary>
        /// Sends the same fields as Insert plus EtapaID as the key; like Insert it leaves
        /// dataInicio out, and it needs ActualizarEtapa to return 1 or throws NotUpdatedException.
        /// </summary>
        public void Update()
        {
            log.DebugFormat("Initializing Etapa update method[{0}]", pEtapa.Nome);

            SqlConnection con = null;

            try
            {
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;
                    if (con.State != ConnectionState.Open)
                        con.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                string cSql = "[dbo].[ActualizarEtapa]";
                SqlCommand cmd = new SqlCommand(cSql, con);

                cmd.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(pEtapa.ProvaID));
                cmd.Parameters.AddWithValue("@etapaID", DBNullValidator.DBNull(pEtapa.EtapaID));
                cmd.Parameters.AddWithValue("@nome", DBNullValidator.DBNull(pEtapa.Nome));
                cmd.Parameters.AddWithValue("@dataPrevista", DBNullValidator.DBNull(pEtapa.InicioPrevisto));
                cmd.Parameters.AddWithValue("@estadoEtapaID", DBNullValidator.DBNull(pEtapa.EstadoEtapaID));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();

                int ret = -1;
                ret = (int)cmd.Parameters["@retValue"].Value;

                if (ret != 1)
                {
                    throw new NotUpdatedException("Etapa");
                }

                log.DebugFormat("Etapa [{0}] update succeded", pEtapa.Nome);
            }
            catch (SqlException ex)
            {
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (con != null)
                    if (con.State == ConnectionState.Open)
                        con.Close();
            }
        }

        /// <summary>
        /// Reads every Etapa row across all provas, including the etapaID 1 rows the other list
        /// methods skip, and returns them in an ArrayList that is empty, not null, when the table
        /// has no rows.
        /// </summary>
        public ArrayList GetAllObjects()
        {
            SqlConnection con = null;
            ArrayList lst = new ArrayList();
            try
            {
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;
                    if (con.State != ConnectionState.Open)
                        con.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                // The SELECT order fixes the ordinals read below: 0 ProvaID, 1 etapaID, 2 nome, 3
                // dataPrevista, 4 dataInicio, 5 estadoEtapaID, matching the Etapa constructor's
                // argument order. There is no ORDER BY, so row order is whatever the server
                // returns.
                SqlCommand cmd = new SqlCommand(
                    "SELECT ProvaID, etapaID, nome, dataPrevista, dataInicio, estadoEtapaID " +
                        "FROM [Etapa]",
                    con);
                SqlDataReader rdr = cmd.ExecuteReader();

                SmartDataReader smd = new SmartDataReader(rdr);

                // Each row becomes one Etapa; changing the column list above without changing
                // these ordinals would hand the constructor the wrong values.
                while (smd.Read())
                {
                    IEtapa etapa = new Etapa(smd.GetInt32(0), smd.GetInt32(1), smd.GetString(2), smd.GetDateTime(3),
                        smd.GetDateTime(4), smd.GetInt32(5));
                    lst.Add(etapa);
                }
                // Logs only the count; an empty result also reaches here and returns an empty
                // list.
                log.Debug(String.Format("Returning {0} Etapa", lst.Count));
            }
            catch (SqlException ex)
            {
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (con != null)
                    if (con.State == ConnectionState.Open)
                        con.Close();
            }
            return lst;
        }

        /// <summary>
        /// Returns the etapas of one prova whose etapaID is above 1; for example ProvaID 7 with
        /// rows etapaID 1, 2 and 3 yields a list holding 2 and 3. An unknown ProvaID gives an empty
        /// list.
        /// </summary>
        public ArrayList GetEtapasByProvaID(int ProvaID) 
        {
            SqlConnection con = null;
            ArrayList lst = new ArrayList();
            try
            {
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;
                    if (con.State != ConnectionState.Open)
                        con.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                SqlCommand cmd = new SqlCommand(
                    "SELECT ProvaID, etapaID, nome, dataPrevista, dataInicio, estadoEtapaID " +
                        "FROM [Etapa] Where provaID=@ID and etapaid > 1",
                    con);
                // ProvaID is bound as a parameter rather than concatenated into the SQL text.
                cmd.Parameters.AddWithValue("@ID", ProvaID);
                SqlDataReader rdr = cmd.ExecuteReader();

                SmartDataReader smd = new SmartDataReader(rdr);

                while (smd.Read())
                {
                    IEtapa etapa = new Etapa(smd.GetInt32(0), smd.GetInt32(1), smd.GetString(2), smd.GetDateTime(3),
                        smd.GetDateTime(4), smd.GetInt32(5));
                    lst.Add(etapa);
                }
                log.Debug(String.Format("Returning {0} Etapa", lst.Count));
            }
            catch (SqlException ex)
            {
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (con != null)
                    if (con.State == ConnectionState.Open)
                        con.Close();
            }
            return lst;
        }

        /// <summary>
        /// Narrows GetEtapasByProvaID to one state; the query still keeps only etapaID above 1.
        /// </summary>
        public ArrayList GetEtapasByProvaIDAndEstado(int ProvaID, SRODL.Enums.EstadoEtapaProvaEnum estado) 
        {
            SqlConnection con = null;
            ArrayList lst = new ArrayList();
            try
            {
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;
                    if (con.State != ConnectionState.Open)
                        con.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                SqlCommand cmd = new SqlCommand(
                    "SELECT ProvaID, etapaID, nome, dataPrevista, dataInicio, estadoEtapaID " +
                        "FROM [Etapa] Where provaID=@ID and estadoEtapaid = @estado and etapaid > 1",
                    con);
                cmd.Parameters.AddWithValue("@ID", ProvaID);
                // The enum is bound through AddWithValue, so its underlying numeric value is what
                // estadoEtapaid is compared with; the enum's values must match the IDs stored in
                // that column.
                cmd.Parameters.AddWithValue("@estado", estado);
                SqlDataReader rdr = cmd.ExecuteReader();

                SmartDataReader smd = new SmartDataReader(rdr);

                while (smd.Read())
                {
                    IEtapa etapa = new Etapa(smd.GetInt32(0), smd.GetInt32(1), smd.GetString(2), smd.GetDateTime(3),
                        smd.GetDateTime(4), smd.GetInt32(5));
                    lst.Add(etapa);
                }
                log.Debug(String.Format("Returning {0} Etapa", lst.Count));
            }
            catch (SqlException ex)
            {
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (con != null)
                    if (con.State == ConnectionState.Open)
                        con.Close();
            }
            return lst;
        }

        /// <summary>
        /// Fetches the row with etapaID 1 for the prova, the one the per-prova lists exclude;
        /// returns null when that prova has no such row.
        /// </summary>
        public IEtapa GetEtapaVirtual(int ProvaID) {
            SqlConnection con = null;
            IEtapa etapa = null;
            try
            {
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;
                    if (con.State != ConnectionState.Open)
                        con.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                SqlCommand cmd = new SqlCommand(
                    "SELECT ProvaID, etapaID, nome, dataPrevista, dataInicio, estadoEtapaID " +
                        "FROM [Etapa] Where provaID=@ID and etapaID = 1",
                    con);
                cmd.Parameters.AddWithValue("@ID", ProvaID);
                SqlDataReader rdr = cmd.ExecuteReader();

                SmartDataReader smd = new SmartDataReader(rdr);

                // An if rather than a loop: only the first row read becomes the returned Etapa.
                if (smd.Read())
                {
                    etapa = new Etapa(smd.GetInt32(0), smd.GetInt32(1), smd.GetString(2), smd.GetDateTime(3),
                        smd.GetDateTime(4), smd.GetInt32(5));
                }
                log.Debug(String.Format("Returning Etapa {0}", etapa == null ? "null" : etapa.EtapaID.ToString()));
            }
            catch (SqlException ex)
            {
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (con != null)
                    if (con.State == ConnectionState.Open)
                        con.Close();
            }
            return etapa;
        }

        /// <summary>
        /// Looks up one etapa by the provaID and etapaID pair; any etapaID, including 1, is
        /// accepted. Returns null when nothing matches.
        /// </summary>
        public IEtapa GetEtapaByID(int provaID, int etapaID) 
        {
            SqlConnection con = null;
            IEtapa etapa = null;
            try
            {
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;
                    if (con.State != ConnectionState.Open)
                        con.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                SqlCommand cmd = new SqlCommand(
                    "SELECT ProvaID, etapaID, nome, dataPrevista, dataInicio, estadoEtapaID " +
                        "FROM [Etapa] Where provaID=@provaID and etapaID = @etapaID",
                    con);
                cmd.Parameters.AddWithValue("@provaID", provaID);
                cmd.Parameters.AddWithValue("@etapaID", etapaID);
                SqlDataReader rdr = cmd.ExecuteReader();

                SmartDataReader smd = new SmartDataReader(rdr);

                if (smd.Read())
                {
                    etapa = new Etapa(smd.GetInt32(0), smd.GetInt32(1), smd.GetString(2), smd.GetDateTime(3),
                        smd.GetDateTime(4), smd.GetInt32(5));
                }
                // Logs the found EtapaID, or the text null when no row matched.
                log.Debug(String.Format("Returning Etapa {0}", etapa == null ? "null" : etapa.EtapaID.ToString()));
            }
            catch (SqlException ex)
            {
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (con != null)
                    if (con.State == ConnectionState.Open)
                        con.Close();
            }
            return etapa;
        }

        #endregion

        #endregion


    }
}
