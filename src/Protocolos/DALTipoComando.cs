/*
 * Maps command types, which are rows of the TipoComando table pairing an integer id with a
 * description, to and from ITipoComando objects. Insert, Update and Delete send the wrapped
 * command type's PK_ID and Designacao to stored procedures and require a return value of 1. The
 * read methods run inline SELECTs and build TipoComando objects from the first two columns of each
 * row. GetAvailableComandos leaves out command types a given protocol already uses but always
 * keeps ids 1 and 2 when they exist. Every method follows the same connection cycle: take the
 * connection from DALConnectionManager's single instance, open it if needed, wrap open failures as
 * CannotConnectException, turn SqlException into DBMessage and close the connection in finally.
 */
namespace TELNELIO.Protocolos
{
    using System;
    using System.Collections;
    using System.Data.SqlClient;
    using SafetyRally.Logger;
    using SRODL.ClassDefinition.Protocolos;
    using SRODL.Enums;
    using SRODL.Exceptions.DAL;
    using SRODL.Interfaces.Protocolos;
    using TELNELIO.Utils;
    using TELNELIO.ConnectionHelper;

    /// <summary>
    /// An instance wraps one command type for the write methods; the lookup methods use only their
    /// arguments.
    /// </summary>
    public class DALTipoComando : IDALTipoComando, IDALStructure
    {
        /// <summary>
        /// Designacao is sent on insert and update, and PK_ID selects the row for update and
        /// delete; every write method also reads Designacao in its first log call, before its try
        /// block, so a null here fails before any connection is opened.
        /// </summary>
        private ITipoComando pTipo;
        private ISRLog log;

        /// <summary>
        /// Stores the reference as given; nothing is checked until a write method uses it.
        /// </summary>
        public DALTipoComando(ITipoComando tpCom)
        {
            log = SRLogManager.GetCommonLogger();
            log.Debug("Creating object DALTipoComando");
            this.pTipo = tpCom;
        }

        /// <summary>
        /// Only the description is sent; the new id is not read back, so pTipo.PK_ID keeps whatever
        /// value it had before the call.
        /// </summary>
        public void Insert()
        {
            log.DebugFormat("initializing TipoComando insert method [Valor={0}]", this.pTipo.Designacao);
            SqlConnection mySqlConn = null;
            try
            {
                try
                {
                    // Any failure while obtaining or opening the connection, including a
                    // SqlException, is wrapped as CannotConnectException by the inner catch.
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
                string mySqlCmd = "[dbo].[InserirTipoComando]";
                SqlCommand cmd = new SqlCommand(mySqlCmd, mySqlConn);

                cmd.Parameters.AddWithValue("@descricao", DBNullValidator.DBNull(this.pTipo.Designacao));
                cmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                cmd.ExecuteNonQuery();
                #endregion
                int result = -1;
                // The procedure's return value must be exactly 1; anything else raises
                // NotInsertedException, which the bare rethrow passes out unchanged.
                result = (int)cmd.Parameters["@retValue"].Value;
                if (result != 1)
                {
                    throw new NotInsertedException("TipoComando");
                }
                log.DebugFormat("TipoComando[{0}] insert succeded", this.pTipo.Designacao);
            }
            catch (System.Data.SqlClient.SqlException myEr)
            {
                // Only the SQL error number is carried into DBMessage.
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
        /// Deletion is keyed on PK_ID alone; Designacao is used only in the log messages.
        /// </summary>
        public void Delete()
        {
            log.DebugFormat("Initializing TipoComando delete method [{0}]", this.pTipo.Designacao);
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
                string mySqlCmd = "[dbo].[ApagarTipoComando]";
                SqlCommand cmd = new SqlCommand(mySqlCmd, mySqlConn);
                cmd.Parameters.AddWithValue("@ID", DBNullValidator.DBNull(this.pTipo.PK_ID));
                cmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                cmd.ExecuteNonQuery();
                #endregion
                int result = -1;
                result = (int)cmd.Parameters["@retValue"].Value;
                // Any status other than 1 raises NotDeletedException.
                if (result != 1)
                {
                    throw new NotDeletedException("TipoComando");
                }
                log.DebugFormat("TipoComando[{0}] delete succeded", this.pTipo.Designacao);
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

        public void Update()
        {
            log.DebugFormat("Initializing TipoComando update method[{0}]", this.pTipo.Designacao);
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
                string mySqlCmd = "[dbo].[ActualizarTipoComando]";
                SqlCommand cmd = new SqlCommand(mySqlCmd, mySqlConn);
                cmd.Parameters.AddWithValue("@tipocomandoID", DBNullValidator.DBNull(this.pTipo.PK_ID));
                cmd.Parameters.AddWithValue("@descricao", DBNullValidator.DBNull(this.pTipo.Designacao));
                cmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                cmd.ExecuteNonQuery();
                #endregion
                int result = -1;
                result = (int)cmd.Parameters["@retValue"].Value;
                if (result != 1)
                {
                    throw new NotUpdatedException("TipoComando");
                }
                log.DebugFormat("TipoComando[{0}] update succeded", this.pTipo.Designacao);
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
        /// Returns every command type as a new list, empty if the table has no rows; this method
        /// writes no entry log, only the final count.
        /// </summary>
        public ArrayList GetAllObjects()
        {
            SqlConnection mySqlConn = null;

            ArrayList tipoComList = new ArrayList();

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

                // Ordinal 0 is the integer id and ordinal 1 the description, matching the
                // TipoComando(int, string) constructor used below.
                string mySqlCmd = "select tipocomandoID, descricao from TipoComando";

                SqlCommand cmd = new SqlCommand(mySqlCmd, mySqlConn);

                SqlDataReader myReader = cmd.ExecuteReader();

                SmartDataReader mySmartReader = new SmartDataReader(myReader);
                while (mySmartReader.Read())
                {
                    ITipoComando tpCom = new TipoComando(mySmartReader.GetInt32(0), mySmartReader.GetString(1));
                    tipoComList.Add(tpCom);
                }
                #endregion
                // The message is built with String.Format and passed to Debug.
                log.Debug(String.Format("Returning {0} TipoComando", tipoComList.Count));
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

            return tipoComList;
        }

        /// <summary>
        /// Overload taking the enum; the enum value goes to AddWithValue as it is, and the query,
        /// the mapping and the null result on a miss match the int overload.
        /// </summary>
        public ITipoComando GetTipoComandoByID(TipoComandoEnum tipoID)
        {
            SqlConnection mySqlConn = null;
            ITipoComando toReturn = null;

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

                // Because of select *, the row is read by ordinals 0 and 1, so this relies on the
                // table's first two columns being the id and the description in that order.
                string mySqlCmd = "select * from TipoComando where tipocomandoID=@ID";

                SqlCommand cmd = new SqlCommand(mySqlCmd, mySqlConn);
                cmd.Parameters.AddWithValue("@ID", tipoID);

                SqlDataReader myReader = cmd.ExecuteReader();

                SmartDataReader mySmartReader = new SmartDataReader(myReader);
                // At most one row is used; when no row has the id, toReturn stays null and the log
                // line prints an empty placeholder.
                if (mySmartReader.Read())
                {
                    toReturn = new TipoComando(mySmartReader.GetInt32(0), mySmartReader.GetString(1));
                }
                #endregion
                log.Debug(String.Format("Returning TipoComando[{0}]", toReturn != null ? toReturn.Designacao : null));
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

            return toReturn;
        }

        /// <summary>
        /// Same lookup keyed by a plain int, for callers holding a raw id; returns null when no row
        /// matches.
        /// </summary>
        public ITipoComando GetTipoComandoByID(int tipoID)
        {
            SqlConnection mySqlConn = null;
            ITipoComando toReturn = null;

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

                // Also select *, so it depends on the same column order as the enum overload.
                string mySqlCmd = "select * from TipoComando where tipocomandoID=@ID";

                SqlCommand cmd = new SqlCommand(mySqlCmd, mySqlConn);
                cmd.Parameters.AddWithValue("@ID", tipoID);

                SqlDataReader myReader = cmd.ExecuteReader();

                SmartDataReader mySmartReader = new SmartDataReader(myReader);
                if (mySmartReader.Read())
                {
                    toReturn = new TipoComando(mySmartReader.GetInt32(0), mySmartReader.GetString(1));
                }
                #endregion
                log.Debug(String.Format("Returning TipoComando[{0}]", toReturn != null ? toReturn.Designacao : null));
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

            return toReturn;
        }

        /// <summary>
        /// Este método faz o retrive dos comandos disponibilizados aos utilizadores dependendo do protocolo sob o qual estão a trabalhar.
        /// </summary>
        /// <param name="protocoloID">ID do protocolo sob o qual se encontram a trabalhar.</param>
        /// <returns>Lista de comandos disponíveis.</returns>
        public ArrayList GetAvailableComandos(int protocoloID)
        {
            SqlConnection mySqlConn = null;

            ArrayList tipoComList = new ArrayList();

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

                // The first SELECT keeps command types not used by any comando row of protocol @ID
                // (found through a join with protocolo), and the UNION adds ids 1 and 2 back
                // whether they are used or not, dropping duplicates. Example: types 1 to 4 exist
                // and protocol 5 has commands of types 2 and 3, so NOT IN leaves 1 and 4, the
                // union adds 2, and the result is 1, 2 and 4.
                string mySqlCmd = "select * from tipocomando where tipocomandoid not in (\t" +
                    "select tipocomandoid from comando C, protocolo P where C.protocoloID = P.protocoloID and P.protocoloID = @ID" +
                    ") union select * from tipocomando where tipocomandoID in (1,2)";

                SqlCommand cmd = new SqlCommand(mySqlCmd, mySqlConn);
                // Under SQL null rules, a null tipocomandoid among the subquery's rows makes NOT
                // IN match nothing, so only ids 1 and 2 would come back; there is no ORDER BY, so
                // row order is whatever the server returns.
                cmd.Parameters.AddWithValue("@ID", protocoloID);

                SqlDataReader myReader = cmd.ExecuteReader();

                SmartDataReader mySmartReader = new SmartDataReader(myReader);
                while (mySmartReader.Read())
                {
                    // Both halves of the union use select *, so ordinals 0 and 1 are again the id
                    // and the description.
                    ITipoComando tpCom = new TipoComando(mySmartReader.GetInt32(0), mySmartReader.GetString(1));
                    tipoComList.Add(tpCom);
                }
                #endregion
                log.Debug(String.Format("Returning {0} TipoComando", tipoComList.Count));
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

            // An empty list means no unused command types and no rows with id 1 or 2.
            return tipoComList;
        }

    }
}
