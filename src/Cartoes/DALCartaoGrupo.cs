/*
 * Stores and reads card-group rows in SQL Server, each row linking a device, a group, a card, a
 * list and a protocol id. Insert, Update and Delete act on the ICartaoGrupo given to the
 * constructor. Each sends its fields to a stored procedure and treats any procedure return value
 * other than 1 as failure. The lookup methods ignore that object and query the CartaoGrupo table
 * by their own arguments. Every method gets its connection from DALConnectionManager, opens it
 * only when needed and closes it in finally, so calls need no particular order. Open failures
 * surface as CannotConnectException and SQL errors during execution as DBMessage.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Data.Odbc;

using SRODL.ClassDefinition;
using TELNELIO.Utils;
using SRODL.Exceptions.DAL;
using SafetyRally.Logger;
using SRODL.ClassDefinition.Cartoes;
using SRODL.Interfaces.Cartoes;

namespace TELNELIO.Cartoes
{
    public class DALCartaoGrupo: IDALCartaoGrupo, IDALStructure
    {
        /// <summary>
        /// The one record that Insert, Update and Delete write. GetAllObjects,
        /// GetCartaoGrupoByIDAndGrupo and GetCartaoGrupoByID never read it.
        /// </summary>
        private ICartaoGrupo cartaoGrupo;
        private ISRLog log;

        /// <summary>
        /// The record is stored without a null check. A null record makes Insert, Update and Delete
        /// throw NullReferenceException at their first log call, which sits outside the try blocks.
        /// </summary>
        public DALCartaoGrupo(ICartaoGrupo cartaoGrupo)
        {
            log = SRLogManager.GetCommonLogger();
            log.Debug("Creating object DALGrupoOperador");

            this.cartaoGrupo = cartaoGrupo;
        }

        public void Insert()
        {
            log.DebugFormat("Initialing CartaoGrupo Insert method [{0}]", cartaoGrupo.CartaoID);

            SqlConnection conn = null;
            try
            {
                // Any failure while getting or opening the connection, a SqlException included, is
                // wrapped here as CannotConnectException. The outer SqlException handler therefore
                // only sees errors from running the command.
                try
                {
                    conn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    // The manager may hand back a connection that is already open, and calling
                    // Open on an open SqlConnection throws, so the state is checked first.
                    if (conn.State != System.Data.ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                string query = "[dbo].[InserirCartaoGrupo]";
                SqlCommand cmd = new SqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@dispositivoID", DBNullValidator.DBNull(cartaoGrupo.DispositivoID));
                cmd.Parameters.AddWithValue("@grupoID", DBNullValidator.DBNull(cartaoGrupo.GrupoID));
                cmd.Parameters.AddWithValue("@cartaoID", DBNullValidator.DBNull(cartaoGrupo.CartaoID));
                cmd.Parameters.AddWithValue("@ListaID", DBNullValidator.DBNull(cartaoGrupo.ListaID));
                cmd.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(cartaoGrupo.ProtocoloID));
                // The procedure's RETURN value comes back through this ReturnValue parameter and
                // can only be read after ExecuteNonQuery has run.
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();
                int retVal = -1;
                retVal = (int)cmd.Parameters["@retValue"].Value;

                // Only exactly 1 counts as success: a return of 0 or -1 throws
                // NotInsertedException. That exception is rethrown unchanged by the general catch
                // below.
                if (retVal != 1)
                    throw new NotInsertedException("Cartao Grupo");

                log.DebugFormat("Cartao Grupo [{0}] insertion succeded", cartaoGrupo.CartaoID);
            }
            catch (SqlException sqlEx)
            {
                // Only the SQL error number is passed on to DBMessage. The SqlException's message
                // is not passed.
                throw new DBMessage(sqlEx.Number);
            }
            catch (Exception ) { throw; }
            finally
            {
                // The null check covers a failure before the manager returned a connection.
                // Closing here leaves the connection closed, and the next call reopens it through
                // the state check.
                if ((conn != null) && (conn.State == System.Data.ConnectionState.Open)) conn.Close();
            }
        }

        public void Delete()
        {
            log.DebugFormat("Initilizing Cartao Grupo Delete method [{0}]", cartaoGrupo.CartaoID);

            SqlConnection conn = null;
            try
            {
                try
                {
                    conn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (conn.State != System.Data.ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                string query = "[dbo].[ApagarCartaoGrupo]";
                SqlCommand cmd = new SqlCommand(query, conn);
                // The row to delete is identified only by DispositivoID and GrupoID. CartaoID,
                // ListaID and ProtocoloID are not sent, and CartaoID is used only in the log
                // messages.
                cmd.Parameters.AddWithValue("@DispositivoID", DBNullValidator.DBNull(cartaoGrupo.DispositivoID));
                cmd.Parameters.AddWithValue("@GrupoID", DBNullValidator.DBNull(cartaoGrupo.GrupoID));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();
                int retVal = -1;
                retVal = (int)cmd.Parameters["@retValue"].Value;
                if (retVal != 1)
                    throw new NotDeletedException("GrupoOperador");

                log.DebugFormat("Cartao Grupo [{0}] deletion succeded", cartaoGrupo.CartaoID);
            }
            catch (SqlException sqlEx)
            {
                throw new DBMessage(sqlEx.Number);
            }
            catch (Exception ) { throw; }
            finally
            {
                if ((conn != null) && (conn.State == System.Data.ConnectionState.Open)) conn.Close();
            }
        }

        public void Update()
        {
            log.DebugFormat("initializing CartaoGrupo Update method [{0}]", cartaoGrupo.CartaoID);

            SqlConnection conn = null;
            try
            {
                try
                {
                    conn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (conn.State != System.Data.ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                string query = "[dbo].[ActualizarCartaoGrupo]";
                SqlCommand cmd = new SqlCommand(query, conn);
                // Update sends the same five parameters, with the same names and casing, as
                // Insert.
                cmd.Parameters.AddWithValue("@dispositivoID", DBNullValidator.DBNull(cartaoGrupo.DispositivoID));
                cmd.Parameters.AddWithValue("@grupoID", DBNullValidator.DBNull(cartaoGrupo.GrupoID));
                cmd.Parameters.AddWithValue("@cartaoID", DBNullValidator.DBNull(cartaoGrupo.CartaoID));
                cmd.Parameters.AddWithValue("@ListaID", DBNullValidator.DBNull(cartaoGrupo.ListaID));
                cmd.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(cartaoGrupo.ProtocoloID));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();
                int retVal = -1;
                retVal = (int)cmd.Parameters["@retValue"].Value;

                if (retVal != 1)
                    throw new NotUpdatedException("Cartao Grupo");

                log.DebugFormat("Cartao Grupo [{0}] updating succeded", cartaoGrupo.CartaoID);
            }
            catch (SqlException sqlEx)
            {
                throw new DBMessage(sqlEx.Number);
            }
            catch (Exception ) { throw; }
            finally
            {
                if ((conn != null) && (conn.State == System.Data.ConnectionState.Open)) conn.Close();
            }
        }

        public ArrayList GetAllObjects()
        {
            log.Debug("initializing Cartao Grupo GetAllObjects method");

            SqlConnection conn = null;
            ArrayList returnValue = new ArrayList(); 

            try
            {
                try
                {
                    conn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (conn.State != System.Data.ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                // The explicit column list fixes the ordinals 0 to 4 that are read below, whatever
                // the table's physical column order.
                SqlCommand cmd = new SqlCommand("SELECT dispositivoID, grupoID, cartaoID, listaID, protocoloID FROM [CartaoGrupo]", conn);
                SqlDataReader reader = cmd.ExecuteReader();
                SmartDataReader smDR = new SmartDataReader(reader);

                while (smDR.Read())
                {
                    // The arguments are passed in the selected column order: device, group, card,
                    // list, protocol.
                    ICartaoGrupo cartaoGrp = new CartaoGrupo(smDR.GetInt32(0),smDR.GetInt32(1), smDR.GetInt32(2), smDR.GetInt32(3), smDR.GetInt32(4));
                    returnValue.Add(cartaoGrp);
                }

                log.Debug(string.Format("Returning {0} CartaoGrupo", returnValue.Count));
            }
            catch (SqlException sqlEx)
            {
                throw new DBMessage(sqlEx.Number);
            }
            catch (Exception ex) 
            {
                // Unlike the other methods, this one logs a non-SQL error before rethrowing it.
                log.Error(ex);
                throw; 
            }
            finally
            {
                if ((conn != null) && (conn.State == System.Data.ConnectionState.Open)) conn.Close();
            }

            // An empty table gives an empty list, never null.
            return returnValue;
        }

        public ICartaoGrupo GetCartaoGrupoByIDAndGrupo(int dispositivoID, int grupoID)
        {
            log.DebugFormat("Initializing Cartao Grupo GetCartaoGrupoByIDAndGrupo method ID {0}/{1}", dispositivoID, grupoID);

            SqlConnection conn = null;
            ICartaoGrupo returnValue = null;

            try
            {
                try
                {
                    conn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (conn.State != System.Data.ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                // SELECT * means ordinals 0 to 4 depend on the table's column order being
                // dispositivoID, grupoID, cartaoID, listaID, protocoloID.
                SqlCommand cmd = new SqlCommand("SELECT * FROM [cartaogrupo] WHERE [dispositivoID] = @dID and grupoID = @gId", conn);

                cmd.Parameters.AddWithValue("@dID", DBNullValidator.DBNull(dispositivoID));
                cmd.Parameters.AddWithValue("@gID", DBNullValidator.DBNull(grupoID));

                SqlDataReader reader = cmd.ExecuteReader();
                SmartDataReader smDR = new SmartDataReader(reader);

                // Only the first matching row is read, and further matches are ignored. With no
                // match, returnValue stays null.
                if (smDR.Read())
                {
                    returnValue = new CartaoGrupo();
                    returnValue.DispositivoID = smDR.GetInt32(0);
                    returnValue.GrupoID = smDR.GetInt32(1);
                    returnValue.CartaoID = smDR.GetInt32(2);
                    returnValue.ListaID = smDR.GetInt32(3);
                    returnValue.ProtocoloID = smDR.GetInt32(4);

                    log.Debug(string.Format("Cartao Grupo found ID {0}", returnValue.CartaoID));
                }
            }
            catch (SqlException sqlEx)
            {
                throw new DBMessage(sqlEx.Number);
            }
            catch (Exception ) { throw; }
            finally
            {
                if ((conn != null) && (conn.State == System.Data.ConnectionState.Open)) conn.Close();
            }

            // Callers must handle null when no row matches the device and group pair.
            return returnValue;
        }

        public ArrayList GetCartaoGrupoByID(int dispositivoID)
        {
            log.DebugFormat("Initializing Cartao Grupo GetCartaoGrupoByID method ID {0}", dispositivoID);

            SqlConnection conn = null;
            ArrayList returnValue = new ArrayList();

            try
            {
                try
                {
                    conn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (conn.State != System.Data.ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                // This query has the same column-order dependence as the one in
                // GetCartaoGrupoByIDAndGrupo.
                SqlCommand cmd = new SqlCommand("SELECT * FROM [cartaogrupo] WHERE [dispositivoID] = @dID", conn);

                cmd.Parameters.AddWithValue("@dID", DBNullValidator.DBNull(dispositivoID));

                SqlDataReader reader = cmd.ExecuteReader();
                SmartDataReader smDR = new SmartDataReader(reader);

                // Each row becomes a new CartaoGrupo. For example, a device linked to two groups
                // yields a list of two objects.
                while (smDR.Read())
                {
                    ICartaoGrupo _grp = new CartaoGrupo();
                    _grp.DispositivoID = smDR.GetInt32(0);
                    _grp.GrupoID = smDR.GetInt32(1);
                    _grp.CartaoID = smDR.GetInt32(2);
                    _grp.ListaID = smDR.GetInt32(3);
                    _grp.ProtocoloID = smDR.GetInt32(4);

                    returnValue.Add(_grp);             
                }
                log.Debug(string.Format("Cartao Grupo found {0} CartaoGrupo", returnValue.Count));
            }
            catch (SqlException sqlEx)
            {
                throw new DBMessage(sqlEx.Number);
            }
            catch (Exception ) { throw; }
            finally
            {
                if ((conn != null) && (conn.State == System.Data.ConnectionState.Open)) conn.Close();
            }

            // A device with no rows gives an empty list rather than null.
            return returnValue;
        }
    }
}
