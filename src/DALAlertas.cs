/*
 * Reads and writes protocol alerts in SQL Server. Each DALAlertas instance wraps one IAlertas
 * whose fields feed the write operations. Insert, Update and Delete call stored procedures and
 * treat a procedure return value of 1 as success, while the three read methods run inline SELECTs
 * and build fresh Alertas objects from each row. Every method takes the connection from
 * DALConnectionManager's single instance, opens it when needed and closes it in a finally block
 * when it is open, so the next call reopens it. Failures while opening surface as
 * CannotConnectException, and SQL errors during execution surface as DBMessage carrying only the
 * SQL error number.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
using SRODL.ClassDefinition;
using SafetyRally.Logger;
using TELNELIO.Utils;
using SRODL.Exceptions.DAL;
using SRODL.Interfaces;
using System.Diagnostics.CodeAnalysis;
using TELNELIO.ConnectionHelper;
using SRODL.Enums;

namespace TELNELIO
{
    /// <summary>
    /// The read methods use only their arguments and never touch the wrapped alert, so an instance
    /// built only for querying needs no meaningful alert.
    /// </summary>
    public class DALAlertas : IDALAlertas, IDALStructure
    {
        /// <summary>
        /// Alert whose Valor, ProtocoloID, Descricao, Prioridade and Som are read when Insert,
        /// Update or Delete binds parameters; they are read at call time, so whatever the object
        /// holds when the method runs is what gets sent.
        /// </summary>
        private IAlertas alerta;
        private ISRLog log;

        /// <summary>
        /// The alert reference is stored without validation; a null alert only fails later, as a
        /// NullReferenceException rethrown from a write method when it reads the first property.
        /// </summary>
        public DALAlertas(IAlertas alert)
        {
            log = SRLogManager.GetCommonLogger();
            log.Debug("Creating object DALAlertas");
            this.alerta = alert;
        }

        #region IDALAlertas Members

        /// <summary>
        /// Sequence: obtain and open the connection, bind five values plus a return-value slot,
        /// execute InserirAlertas, then check the status the procedure returned.
        /// </summary>
        public void Insert()
        {
            log.Debug("Initializing Alertas insert method");
            SqlConnection mySqlConn = null;
            try
            {
                try
                {
                    // The inner try catches every exception here, including a SqlException from
                    // Open, and wraps it as CannotConnectException, so opening failures never
                    // reach the DBMessage handler further down.
                    mySqlConn = DALConnectionManager.GetInstance().Connection;
                    if (mySqlConn.State != System.Data.ConnectionState.Open)
                    {
                        mySqlConn.Open();
                    }
                    log.Debug("Database Connection established");
                }
                catch (System.Exception mcEr)
                {
                    throw new CannotConnectException(mcEr);
                }

                #region SQLScript
                // This is only a procedure name; SqlCommand treats it as one because CommandType
                // is set to StoredProcedure before ExecuteNonQuery runs.
                string mySqlCmd = "[dbo].[InserirAlertas]";

                SqlCommand cmd = new SqlCommand(mySqlCmd, mySqlConn);

                cmd.Parameters.AddWithValue("@Valor", DBNullValidator.DBNull(alerta.Valor));
                cmd.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(alerta.ProtocoloID));
                cmd.Parameters.AddWithValue("@Descricao", DBNullValidator.DBNull(alerta.Descricao));
                // The cast makes AddWithValue infer an int parameter from Prioridade, which the
                // read methods fill from a 16-bit column value.
                cmd.Parameters.AddWithValue("@Prioridade", DBNullValidator.DBNull((Int32)alerta.Prioridade));
                cmd.Parameters.AddWithValue("@Som", DBNullValidator.DBNull(alerta.Som));

                // The ReturnValue slot receives the integer the procedure returns; its Value is
                // filled only once ExecuteNonQuery has completed.
                cmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                cmd.ExecuteNonQuery();
                #endregion

                int result = (int)cmd.Parameters["@retValue"].Value;
                // Only exactly 1 counts as success; a procedure returning 0 or -1, for example,
                // makes this throw, and the pass-through catch below lets the exception leave
                // unchanged.
                if (result != 1)
                {
                    throw new NotInsertedException("Alertas");
                }
                log.Debug("Alertas insertion succeded");
            }
            catch (System.Data.SqlClient.SqlException myEr)
            {
                // Only the SQL Server error number travels on in DBMessage; the message text and
                // the rest of the SqlException are not kept.
                throw new DBMessage(myEr.Number);
            }
            catch (System.Exception)
            {
                // A bare throw keeps the original stack trace, so CannotConnectException,
                // NotInsertedException and any other non-SQL exception leave the method as they
                // were raised.
                throw;
            }
            finally
            {
                // Runs on success and on every exception path; the null check covers a failure
                // before the manager handed back a connection.
                if (mySqlConn != null && mySqlConn.State == System.Data.ConnectionState.Open)
                {
                    mySqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Removes the alert identified by the Valor and ProtocoloID pair through ApagarAlertas;
        /// Descricao, Prioridade and Som are not sent.
        /// </summary>
        public void Delete()
        {
            log.Debug("Initializing Alertas erasing method ");
            SqlConnection mySqlConn = null;
            try
            {
                try
                {
                    mySqlConn = DALConnectionManager.GetInstance().Connection;
                    if (mySqlConn.State != System.Data.ConnectionState.Open)
                    {
                        mySqlConn.Open();
                    }
                }
                catch (System.Exception mcEr)
                {
                    throw new CannotConnectException(mcEr);
                }

                #region SQLScript

                string mySqlCmd = "[dbo].[ApagarAlertas]";

                SqlCommand cmd = new SqlCommand(mySqlCmd, mySqlConn);

                cmd.Parameters.AddWithValue("@Valor", DBNullValidator.DBNull(alerta.Valor));
                cmd.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(alerta.ProtocoloID));
                cmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                cmd.ExecuteNonQuery();
                #endregion
                int result = -1;
                result = (int)cmd.Parameters["@retValue"].Value;
                // Any return other than 1 raises NotDeletedException, which passes out through the
                // rethrow catch.
                if (result != 1)
                {
                    throw new NotDeletedException("Alertas");
                }
                log.Debug("Alertas deletion succeded");
            }
            catch (System.Data.SqlClient.SqlException myEr)
            {
                throw new DBMessage(myEr.Number);
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                if (mySqlConn != null && mySqlConn.State == System.Data.ConnectionState.Open)
                {
                    mySqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Sends the same five values as Insert to ActualizarAlertas and applies the same
        /// return-of-1 check; which row the values replace is decided by the procedure.
        /// </summary>
        public void Update()
        {
            log.Debug("Initializing Alertas insert method");
            SqlConnection mySqlConn = null;
            try
            {
                try
                {
                    mySqlConn = DALConnectionManager.GetInstance().Connection;
                    if (mySqlConn.State != System.Data.ConnectionState.Open)
                    {
                        mySqlConn.Open();
                    }
                    log.Debug("Database Connection established");
                }
                catch (System.Exception mcEr)
                {
                    throw new CannotConnectException(mcEr);
                }
                #region SQLScript
                string mySqlCmd = "[dbo].[ActualizarAlertas]";

                SqlCommand cmd = new SqlCommand(mySqlCmd, mySqlConn);

                cmd.Parameters.AddWithValue("@Valor", DBNullValidator.DBNull(alerta.Valor));
                cmd.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(alerta.ProtocoloID));
                cmd.Parameters.AddWithValue("@Descricao", DBNullValidator.DBNull(alerta.Descricao));
                cmd.Parameters.AddWithValue("@Prioridade", DBNullValidator.DBNull((Int32)alerta.Prioridade));
                cmd.Parameters.AddWithValue("@Som", DBNullValidator.DBNull(alerta.Som));

                cmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                cmd.ExecuteNonQuery();
                #endregion

                int result = (int)cmd.Parameters["@retValue"].Value;
                if (result != 1)
                {
                    throw new NotInsertedException("Alertas");
                }
                log.Debug("Alertas update succeded");
            }
            catch (System.Data.SqlClient.SqlException myEr)
            {
                throw new DBMessage(myEr.Number);
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                if (mySqlConn != null && mySqlConn.State == System.Data.ConnectionState.Open)
                {
                    mySqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Loads every row of the Alertas table into a new list of Alertas objects; an empty table
        /// yields an empty list, not null.
        /// </summary>
        public ArrayList GetAllObjects()
        {
            log.Debug("Initializing Alertas GetAllObjects method");
            SqlConnection mySqlConn = null;

            ArrayList alertasList = new ArrayList();

            try
            {
                try
                {
                    mySqlConn = DALConnectionManager.GetInstance().Connection;
                    if (mySqlConn.State != System.Data.ConnectionState.Open)
                    {
                        mySqlConn.Open();
                    }
                }
                catch (System.Exception mcEr)
                {
                    throw new CannotConnectException(mcEr);
                }

                #region SQLScript

                // The column order fixes the ordinals read below: 0 Valor, 1 protocoloID, 2
                // Descricao, 3 Prioridade, 4 Som; reordering this list without changing the Get
                // calls breaks the mapping.
                string mySqlCmd = "SELECT Valor, protocoloID, Descricao, Prioridade, Som FROM [Alertas]";

                SqlCommand cmd = new SqlCommand(mySqlCmd, mySqlConn);

                SqlDataReader myReader = cmd.ExecuteReader();

                // Rows are read through SmartDataReader by ordinal, so each typed getter must
                // match its column, with Prioridade read as a 16-bit integer and protocoloID as a
                // 32-bit one.
                SmartDataReader mySmartReader = new SmartDataReader(myReader);
                while (mySmartReader.Read())
                {
                    IAlertas alert = new Alertas();
                    alert.Valor = mySmartReader.GetString(0);
                    alert.ProtocoloID = mySmartReader.GetInt32(1);
                    alert.Descricao = mySmartReader.GetString(2);
                    alert.Prioridade = mySmartReader.GetInt16(3);
                    alert.Som = mySmartReader.GetString(4);
                    alertasList.Add(alert);
                }
                #endregion
                // The count is logged after the loop, so it reflects every row that was mapped.
                log.DebugFormat("Returning {0} Alertas", alertasList.Count);
            }
            catch (System.Data.SqlClient.SqlException myEr)
            {
                throw new DBMessage(myEr.Number);
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                if (mySqlConn != null && mySqlConn.State == System.Data.ConnectionState.Open)
                {
                    mySqlConn.Close();
                }
            }

            return alertasList;
        }

        /// <summary>
        /// Uses the same mapping as GetAllObjects, restricted to one protocol; a protocol with no
        /// alerts gives an empty list.
        /// </summary>
        public ArrayList GetAlertasByProtocoloID(int ProtocoloID)
        {
            log.Debug("Initializing Alertas GetAllObjects method");
            SqlConnection mySqlConn = null;

            ArrayList alertasList = new ArrayList();

            try
            {
                try
                {
                    mySqlConn = DALConnectionManager.GetInstance().Connection;
                    if (mySqlConn.State != System.Data.ConnectionState.Open)
                    {
                        mySqlConn.Open();
                    }
                }
                catch (System.Exception mcEr)
                {
                    throw new CannotConnectException(mcEr);
                }

                #region SQLScript

                // The protocol id is bound as @ProtoID and is not placed into the SQL text.
                string mySqlCmd = "SELECT Valor, protocoloID, Descricao, Prioridade, Som FROM [Alertas] WHERE ProtocoloID = @ProtoID";

                SqlCommand cmd = new SqlCommand(mySqlCmd, mySqlConn);
                cmd.Parameters.AddWithValue("@ProtoID", ProtocoloID);


                SqlDataReader myReader = cmd.ExecuteReader();

                SmartDataReader mySmartReader = new SmartDataReader(myReader);
                while (mySmartReader.Read())
                {
                    IAlertas alert = new Alertas();
                    alert.Valor = mySmartReader.GetString(0);
                    alert.ProtocoloID = mySmartReader.GetInt32(1);
                    alert.Descricao = mySmartReader.GetString(2);
                    alert.Prioridade = mySmartReader.GetInt16(3);
                    alert.Som = mySmartReader.GetString(4);
                    alertasList.Add(alert);
                }
                #endregion
                log.DebugFormat("Returning {0} Alertas", alertasList.Count);
            }
            catch (System.Data.SqlClient.SqlException myEr)
            {
                throw new DBMessage(myEr.Number);
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                if (mySqlConn != null && mySqlConn.State == System.Data.ConnectionState.Open)
                {
                    mySqlConn.Close();
                }
            }

            return alertasList;
        }

        /// <summary>
        /// Looks up the alert matching both the protocol id and Valor, the same pair Delete sends;
        /// returns null when no row matches.
        /// </summary>
        public IAlertas GetAlertasByID(int ProtocoloID, string Valor)
        {
            log.Debug("Initializing Alertas GetAllObjects method");
            SqlConnection mySqlConn = null;

            IAlertas toReturn = null;

            try
            {
                try
                {
                    mySqlConn = DALConnectionManager.GetInstance().Connection;
                    if (mySqlConn.State != System.Data.ConnectionState.Open)
                    {
                        mySqlConn.Open();
                    }
                }
                catch (System.Exception mcEr)
                {
                    throw new CannotConnectException(mcEr);
                }

                #region SQLScript

                // Both filters are bound as parameters, with AddWithValue inferring an int for the
                // id and a string for Valor.
                string mySqlCmd = "SELECT Valor, protocoloID, Descricao, Prioridade, Som FROM [Alertas] WHERE ProtocoloID = @ProtoID and Valor = @Valor";

                SqlCommand cmd = new SqlCommand(mySqlCmd, mySqlConn);
                cmd.Parameters.AddWithValue("@ProtoID", ProtocoloID);
                cmd.Parameters.AddWithValue("@Valor", Valor);

                SqlDataReader myReader = cmd.ExecuteReader();

                SmartDataReader mySmartReader = new SmartDataReader(myReader);
                // Only the first row is read; if several rows share the pair, the rest are
                // ignored.
                if (mySmartReader.Read())
                {
                    toReturn = new Alertas();
                    toReturn.Valor = mySmartReader.GetString(0);
                    toReturn.ProtocoloID = mySmartReader.GetInt32(1);
                    toReturn.Descricao = mySmartReader.GetString(2);
                    toReturn.Prioridade = mySmartReader.GetInt16(3);
                    toReturn.Som = mySmartReader.GetString(4);
                }
                #endregion
                // A miss is logged but not treated as an error.
                if (toReturn != null)
                {
                    log.Debug("Returning Alertas");
                }
                else
                {
                    log.Debug("Alertas Not Found");
                }
            }
            catch (System.Data.SqlClient.SqlException myEr)
            {
                throw new DBMessage(myEr.Number);
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                if (mySqlConn != null && mySqlConn.State == System.Data.ConnectionState.Open)
                {
                    mySqlConn.Close();
                }
            }

            // Null is a normal result here, so callers must check it before using the alert.
            return toReturn;
        }

        #endregion
    }
}
