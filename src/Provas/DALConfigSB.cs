/*
 * Persists and reads SB configuration records, each made of a device ID, a command ID, a protocol
 * ID, a description and a date. The IConfigSB passed to the constructor is the only data the write
 * methods use. Insert and Update send all five of its values to stored procedures, Delete sends
 * the three IDs, and each requires the procedure to return 1. GetAllObjects ignores that object
 * and reads every ConfigSB row with a plain SELECT. Each method gets the connection from
 * DALConnectionManager, opens it only if needed and closes it in finally.
 */
using TELNELIO.ConnectionHelper;
using SRODL.Interfaces.Provas;
using SRODL.Exceptions.DAL;
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using TELNELIO.Utils;
using SRODL.ClassDefinition.Provas;
using SafetyRally.Logger;

namespace TELNELIO.Provas
{
    /// <summary>
    /// Class that represents the DALConfigSB
    /// </summary>
    public class DALConfigSB : IDALConfigSB, IDALStructure
    {
        /// <summary>
        /// The object ConfigSB
        /// </summary>
        private IConfigSB pConfigSB;
        /// <summary>
        /// Taken from the common logger in the constructor and used for the debug traces of each
        /// method.
        /// </summary>
        private ISRLog log;
        #region Constructors
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="pConfig">the object ConfigSB that will trigger the data layer logic</param>
        public DALConfigSB(IConfigSB pConfig)
        {
            log = SRLogManager.GetCommonLogger();
            log.Debug("creating object DALConfigSB");

            // Kept for the life of the instance; Insert, Delete and Update all read from this same
            // object.
            this.pConfigSB= pConfig;
        }
        #endregion
        #region Insert
        /// <summary>
        /// Database Insert  method for a ConfigSB
        /// </summary>
        public void Insert()
        {
            log.Debug("Initializing DALConfigSB Insert method");
            SqlConnection conn = null;
            try
            {
                try
                {
                    //instruo a camada DAL de forma a obter a ligao autenticada  base de dados
                    conn = DALConnectionManager.GetInstance().Connection;
                    // Open is called only when the connection is not already open, because opening
                    // an open SqlConnection throws.
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                }
                catch (Exception ex)
                {
                    // Connection failures, SQL ones included, are wrapped here and so bypass the
                    // outer SqlException handler.
                    throw new CannotConnectException(ex);
                }

                

                //execo do comando SQL Insert na base de dados
                string SqlInsert = "[dbo].[InserirConfigSB]";

                SqlCommand comm = new SqlCommand(SqlInsert, conn);
                
                
                // All five values are bound, so InserirConfigSB receives the full record,
                // description and date included, not just the IDs.
                comm.Parameters.AddWithValue("@DispositivoID", DBNullValidator.DBNull(pConfigSB.DispositivoID)); 
                comm.Parameters.AddWithValue("@ComandoID", DBNullValidator.DBNull(pConfigSB.ComandoID)); 
                comm.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(pConfigSB.ProtocoloID)); 
                comm.Parameters.AddWithValue("@Descricao", DBNullValidator.DBNull(pConfigSB.Descricao)); 
                comm.Parameters.AddWithValue("@Data", DBNullValidator.DBNull(pConfigSB.Data)); 

                // The procedure's RETURN value comes back through this parameter, which is read
                // after ExecuteNonQuery.
                comm.Parameters.Add("@retValue", SqlDbType.Int);
                comm.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                comm.CommandType = CommandType.StoredProcedure;

                //obtenha um NonQuery
                comm.ExecuteNonQuery();

                int retureValue = -1;
                retureValue = (int)comm.Parameters["@retValue"].Value;
                
                // Any return value except 1, for example 0, raises NotInsertedException even
                // though no SQL error occurred.
                if (retureValue != 1)
                {
                    throw new NotInsertedException("ConfigSB");
                }
                log.DebugFormat("ConfigSB[{0}] insert succeded", pConfigSB.Descricao);
            }
            catch (SqlException sqlex)
            {
                // Only the SQL Server error number is kept, inside a DBMessage.
                throw new DBMessage(sqlex.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Closes the connection whether the insert succeeded or threw; the null check
                // covers a failed fetch.
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
        #endregion
        #region Delete
        /// <summary>
        /// Database Delete  method for a IConfigSB
        /// </summary>
        public void Delete()
        {
            log.DebugFormat("initializing ConfigSB delete method [{0}]", pConfigSB.ComandoID);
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
                string SqlDelete = "[dbo].[ApagarConfigSB]";

                SqlCommand comm = new SqlCommand(SqlDelete, conn);

                // Delete identifies the record by the three IDs alone; Descricao and Data are not
                // sent.
                comm.Parameters.AddWithValue("@dispositivoID", DBNullValidator.DBNull(pConfigSB.DispositivoID));
                comm.Parameters.AddWithValue("@ComandoID", DBNullValidator.DBNull(pConfigSB.ComandoID));
                comm.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(pConfigSB.ProtocoloID));

                comm.Parameters.Add("@retValue", SqlDbType.Int);
                comm.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                comm.CommandType = CommandType.StoredProcedure;

                //obtenha um NonQuery
                comm.ExecuteNonQuery();

                int retureValue = -1;
                retureValue = (int)comm.Parameters["@retValue"].Value;

                if (retureValue != 1)
                {
                    // Any return other than 1 becomes NotDeletedException.
                    throw new NotDeletedException("ConfigSB");
                }
                log.DebugFormat("ConfigSB [{0}] delete succedded", pConfigSB.ComandoID);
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
        /// Updates a IConfigSB
        /// </summary>
        public void Update()
        {
            // Unlike the modem update, this is a single procedure call with no explicit
            // transaction.
            log.Debug("Initializing DALConfigSB update method");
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
                
                //execo do comando SQL Update na base de dados
                string SqlUpdate = "[dbo].[ActualizarConfigSB]";

                SqlCommand comm = new SqlCommand(SqlUpdate, conn);

                
                // All five current values of pConfigSB go to ActualizarConfigSB, the same set as
                // Insert sends.
                comm.Parameters.AddWithValue("@DispositivoID", DBNullValidator.DBNull(pConfigSB.DispositivoID));
                comm.Parameters.AddWithValue("@ComandoID", DBNullValidator.DBNull(pConfigSB.ComandoID));
                comm.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(pConfigSB.ProtocoloID));
                comm.Parameters.AddWithValue("@Descricao", DBNullValidator.DBNull(pConfigSB.Descricao));
                comm.Parameters.AddWithValue("@Data", DBNullValidator.DBNull(pConfigSB.Data)); 

                comm.Parameters.Add("@retValue", SqlDbType.Int);
                comm.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                comm.CommandType = CommandType.StoredProcedure;

                //obtenha um NonQuery
                comm.ExecuteNonQuery();

                int retureValue = -1;
                retureValue = (int)comm.Parameters["@retValue"].Value;
                if (retureValue != 1)
                {
                    // A return other than 1 raises NotUpdatedException; the finally block still
                    // closes the connection.
                    throw new NotUpdatedException("ConfigSB");
                }
                log.DebugFormat("ConfigSB[{0}] update succeded", pConfigSB.Descricao);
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
        #region GetAllObjects
        /// <summary>
        /// get all configSb's
        /// </summary>
        /// <returns>a array with all configSb's</returns>
        public ArrayList GetAllObjects()
        {
            SqlConnection conn = null;
            // Created before the try, so an empty table yields an empty list, not null.
            ArrayList configSb = new ArrayList();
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
                string sqlQuery = "SELECT dispositivoID, comandoId, protocoloID, descricao, data  " +
                    "FROM COnfigSB";

                SqlCommand comm = new SqlCommand(sqlQuery, conn);


                SqlDataReader dr = comm.ExecuteReader();

                SmartDataReader sdr = new SmartDataReader(dr);

                while (sdr.Read())
                {
                   // Columns are read by position. GetString(3) and GetDateTime(4) expect
                   // descricao and data in that order, matching the last two arguments of the
                   // ConfigSB constructor.
                   IConfigSB cm = new ConfigSB(
                        sdr.GetInt32(0), 
                        sdr.GetInt32(1), 
                        sdr.GetInt32(2), 
                        sdr.GetString(3), 
                        sdr.GetDateTime(4)
                       
                        );
                    configSb.Add(cm);
                }
                log.Debug(String.Format("Returning {0} ConfigSB", configSb.Count));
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
            // Returned after the connection is closed; the list holds built objects, not live
            // reader rows.
            return configSb;
        }
        #endregion
    }
}
