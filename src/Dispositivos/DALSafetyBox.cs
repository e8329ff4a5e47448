/*
 * Stores and loads safety box devices in SQL Server. Writes go through stored procedures whose
 * values come from the one ISafetyBox held since construction. Reads run joined SELECTs over
 * DispositivoComunicacao and SafetyBox and build new SafetyBox objects from the rows. Each method
 * gets its own connection from DALConnectionManager, opens it if needed and closes it in its
 * finally block, so no call depends on another having run first; Delete, Update and
 * UpdateWithCards do need PK_ID already set on the held box. Connection failures become
 * CannotConnectException, SqlExceptions become DBMessage, and a procedure return value other than
 * 1 raises a NotInserted, NotDeleted or NotUpdated exception. The two WithCards methods run the
 * box write and its card-group rows in one transaction, so either all rows are committed or none
 * are.
 */
namespace TELNELIO.Dispositivos
{
    using SafetyRally.Logger;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;


    /// <summary>
    /// Data access for one safety box: the write methods save the held object, while the read
    /// methods ignore it and return new instances.
    /// </summary>
    public class DALSafetyBox : SRODL.Interfaces.Dispositivos.IDALSafetyBox, IDALStructure
    {
        /// <summary>
        /// The entity every write method reads its parameter values from. It is read again on each
        /// call, so the values saved are the ones on the object when the method runs, not when it
        /// was constructed.
        /// </summary>
        private SRODL.ClassDefinition.Dispositivos.ISafetyBox sftBox;
        /// <summary>
        /// Shared logger, used only for debug tracing of results and row counts.
        /// </summary>
        private ISRLog log;

        /// <summary>
        /// The box is stored as given, with no null check; a null box only fails later, when a
        /// write method reads its properties while building parameters.
        /// </summary>
        public DALSafetyBox(SRODL.ClassDefinition.Dispositivos.ISafetyBox sftBox)
        {
            this.log = SRLogManager.GetCommonLogger();
            log.Debug("Creating object DALSafetyBox");
            this.sftBox = sftBox;
        }

        /// <summary>
        /// Runs dbo.InserirSafetyBox with the held box's values. Activo is not sent, so its stored
        /// value is whatever the procedure sets. Succeeds only when the procedure returns 1.
        /// </summary>
        public void Insert()
        {
            SqlConnection cn = null;

            try
            {
                // Only fetching and opening the connection are wrapped here, so a failure there
                // becomes CannotConnectException. That type is not a SqlException, so it skips the
                // outer SqlException handler and leaves through the plain rethrow.
                try
                {
                    cn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    // The state check avoids calling Open on a connection that is already open,
                    // which SqlConnection rejects with InvalidOperationException.
                    if (cn.State != ConnectionState.Open)
                    {
                        cn.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new SRODL.Exceptions.DAL.CannotConnectException(ex);
                }

                SqlCommand cmd = new SqlCommand("dbo.InserirSafetyBox", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@protocoloID", Utils.DBNullValidator.DBNull(sftBox.ProtocoloID)));
                cmd.Parameters.Add(new SqlParameter("@designacao", Utils.DBNullValidator.DBNull(sftBox.Designacao)));
                cmd.Parameters.Add(new SqlParameter("@marcaID", Utils.DBNullValidator.DBNull(sftBox.MarcaID)));
                cmd.Parameters.Add(new SqlParameter("@password", Utils.DBNullValidator.DBNull(sftBox.Password)));
                cmd.Parameters.Add(new SqlParameter("@unirRota", Utils.DBNullValidator.DBNull(sftBox.UnirRota)));
                cmd.Parameters.Add(new SqlParameter("@unitID", Utils.DBNullValidator.DBNull(sftBox.UnitID)));
                cmd.Parameters.Add(new SqlParameter("@apagarPosicoes", Utils.DBNullValidator.DBNull(sftBox.ApagarPosicoes)));
                cmd.Parameters.Add(new SqlParameter("@baudrate", Utils.DBNullValidator.DBNull(sftBox.Baudrate)));
                // The ReturnValue parameter receives the procedure's RETURN value; the SafetyBox
                // insert here does not request the new ID, unlike InsertWithCards.
                cmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();

                int result = -1;
                // The cast needs an int in Value. A procedure without an explicit RETURN yields 0,
                // which then fails the check below.
                result = (int)cmd.Parameters["@retValue"].Value;

                // Only 1 counts as success. For example, a return of 0 or 2 raises
                // NotInsertedException even though ExecuteNonQuery completed.
                if (result != 1)
                    throw new SRODL.Exceptions.DAL.NotInsertedException("SafetyBox");

                log.Debug(String.Format("SafetyBox insert stored procedure method result {0}", result));

            }
            catch (SqlException ex)
            {
                // Only the SQL error number is passed on to DBMessage; the SqlException message
                // and stack are not kept.
                throw new SRODL.Exceptions.DAL.DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Closes only an open connection, so this also runs safely when getting the
                // connection threw and cn is still null.
                if (cn != null && cn.State == System.Data.ConnectionState.Open)
                {
                    cn.Close();
                }
            }
        }

        /// <summary>
        /// Removes the held box through dbo.ApagarSafetyBox using only PK_ID; the other properties
        /// are ignored. Any return value other than 1 raises NotDeletedException.
        /// </summary>
        public void Delete()
        {
            SqlConnection cn = null;

            try
            {
                try
                {
                    cn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (cn.State != ConnectionState.Open)
                    {
                        cn.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new SRODL.Exceptions.DAL.CannotConnectException(ex);
                }

                SqlCommand cmd = new SqlCommand("dbo.ApagarSafetyBox", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                // PK_ID is the sole key sent, so it must already identify an existing box; the
                // procedure's return value decides whether a missing row counts as a failure.
                cmd.Parameters.Add(new SqlParameter("@ID", Utils.DBNullValidator.DBNull(sftBox.PK_ID)));
                cmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();


                int result = -1;
                result = (int)cmd.Parameters["@retValue"].Value;

                if (result != 1)
                    throw new SRODL.Exceptions.DAL.NotDeletedException("SafetyBox");

                log.Debug(String.Format("SafetyBox Stored procedure result {0}", result));

            }
            catch (SqlException ex)
            {
                throw new SRODL.Exceptions.DAL.DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (cn != null && cn.State == System.Data.ConnectionState.Open)
                {
                    cn.Close();
                }
            }
        }

        /// <summary>
        /// Saves every editable field of the held box through dbo.ActualizarSafetyBox, keyed by
        /// PK_ID. Unlike Insert, it also sends Activo. Any return value other than 1 raises
        /// NotUpdatedException.
        /// </summary>
        public void Update()
        {
            SqlConnection cn = null;

            try
            {
                try
                {
                    cn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (cn.State != ConnectionState.Open)
                    {
                        cn.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new SRODL.Exceptions.DAL.CannotConnectException(ex);
                }

                SqlCommand cmd = new SqlCommand("dbo.ActualizarSafetyBox", cn);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                // The key goes in as @safetyboxid, and the remaining parameters mirror Insert plus
                // @activo.
                cmd.Parameters.Add(new SqlParameter("@safetyboxid", Utils.DBNullValidator.DBNull(sftBox.PK_ID)));
                cmd.Parameters.Add(new SqlParameter("@protocoloID", Utils.DBNullValidator.DBNull(sftBox.ProtocoloID)));
                cmd.Parameters.Add(new SqlParameter("@designacao", Utils.DBNullValidator.DBNull(sftBox.Designacao)));
                cmd.Parameters.Add(new SqlParameter("@marcaID", Utils.DBNullValidator.DBNull(sftBox.MarcaID)));
                cmd.Parameters.Add(new SqlParameter("@activo", Utils.DBNullValidator.DBNull(sftBox.Activo)));
                cmd.Parameters.Add(new SqlParameter("@password", Utils.DBNullValidator.DBNull(sftBox.Password)));
                cmd.Parameters.Add(new SqlParameter("@unirRota", Utils.DBNullValidator.DBNull(sftBox.UnirRota)));
                cmd.Parameters.Add(new SqlParameter("@unitID", Utils.DBNullValidator.DBNull(sftBox.UnitID)));
                cmd.Parameters.Add(new SqlParameter("@apagarPosicoes", Utils.DBNullValidator.DBNull(sftBox.ApagarPosicoes)));
                cmd.Parameters.Add(new SqlParameter("@baudrate", Utils.DBNullValidator.DBNull(sftBox.Baudrate)));
                cmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();

                int result = -1;
                result = (int)cmd.Parameters["@retValue"].Value;

                if (result != 1)
                    throw new SRODL.Exceptions.DAL.NotUpdatedException("SafetyBox");

                log.Debug(String.Format("SafetyBox Update Stored Procedure method result {0}", result));
            }
            catch (SqlException ex)
            {
                throw new SRODL.Exceptions.DAL.DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (cn != null && cn.State == System.Data.ConnectionState.Open)
                {
                    cn.Close();
                }
            }
        }

        /// <summary>
        /// Returns every safety box joined with its communication-device row, in the order the
        /// server returns them, because the query has no ORDER BY. An empty table gives an empty
        /// list, not null.
        /// </summary>
        public ArrayList GetAllObjects()
        {
            SqlConnection cn = null;
            ArrayList safetyBoxes = new ArrayList();

            try
            {
                try
                {
                    cn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (cn.State != ConnectionState.Open)
                    {
                        cn.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new SRODL.Exceptions.DAL.CannotConnectException(ex);
                }

                // The comma join with the WHERE equality is an inner join, so a SafetyBox row
                // without a matching DispositivoComunicacao row, or the other way round, is left
                // out.
                SqlCommand cmd = new SqlCommand("SELECT D.[dispositivoID], D.[designacao], D.[marcaID], D.[activo], S.[password], S.[UnirRota], S.[ProtocoloID], S.[UnitID], S.[ApagarPosicoes], S.[baudrate] FROM [DispositivoComunicacao] D, [SafetyBox] S WHERE D.dispositivoID = S.dispositivoID", cn);
                SqlDataReader reader = cmd.ExecuteReader();
                Utils.SmartDataReader smartReader = new Utils.SmartDataReader(reader);

                while (smartReader.Read())
                {
                    SRODL.ClassDefinition.Dispositivos.ISafetyBox objectToAdd = new SRODL.ClassDefinition.Dispositivos.SafetyBox();

                    // Column positions 0 to 9 follow the SELECT list order. Inserting a column
                    // into the query shifts every later index, so this mapping must change with
                    // it.
                    objectToAdd.PK_ID = smartReader.GetInt32(0);
                    objectToAdd.Designacao = smartReader.GetString(1);
                    objectToAdd.MarcaID = smartReader.GetInt32(2);
                    objectToAdd.Activo = smartReader.GetBoolean(3);
                    objectToAdd.Password = smartReader.GetString(4);
                    objectToAdd.UnirRota = smartReader.GetBoolean(5);
                    objectToAdd.ProtocoloID = smartReader.GetInt32(6);
                    objectToAdd.UnitID = smartReader.GetString(7);
                    objectToAdd.ApagarPosicoes = smartReader.GetBoolean(8);
                    objectToAdd.Baudrate = smartReader.GetInt32(9);
                    
                    safetyBoxes.Add(objectToAdd);
                }

                // Logged after the reader is exhausted, so the count is the full result size.
                log.Debug(String.Format("Returning {0} SafetyBoxs", safetyBoxes.Count));
            }
            catch (SqlException ex)
            {
                throw new SRODL.Exceptions.DAL.DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (cn != null && cn.State == System.Data.ConnectionState.Open)
                {
                    cn.Close();
                }
            }

            return safetyBoxes;
        }

        /// <summary>
        /// Looks up one safety box by its dispositivoID and returns null when no row matches,
        /// rather than throwing.
        /// </summary>
        public SRODL.ClassDefinition.Dispositivos.ISafetyBox GetSafetyBoxByID(int safetyBoxID)
        {
            SqlConnection cn = null;
            SRODL.ClassDefinition.Dispositivos.ISafetyBox safetyBox = null;

            try
            {
                try
                {
                    cn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (cn.State != ConnectionState.Open)
                    {
                        cn.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new SRODL.Exceptions.DAL.CannotConnectException(ex);
                }

                SqlCommand cmd = new SqlCommand("SELECT D.[dispositivoID], D.[designacao], D.[marcaID], D.[activo], S.[password], S.[UnirRota], S.[ProtocoloID], S.[UnitID], S.[ApagarPosicoes], S.[baudrate] FROM [DispositivoComunicacao] D, [SafetyBox] S WHERE D.dispositivoID = S.dispositivoID and S.dispositivoID = @ID", cn);
                // The id is bound as a parameter instead of being concatenated into the SQL text.
                cmd.Parameters.AddWithValue("@ID", safetyBoxID);
                SqlDataReader reader = cmd.ExecuteReader();
                Utils.SmartDataReader smartReader = new Utils.SmartDataReader(reader);

                // Only the first row is read. dispositivoID is the join and filter key, so at most
                // one row is expected; any extra rows are ignored.
                if (smartReader.Read())
                {
                    safetyBox = new SRODL.ClassDefinition.Dispositivos.SafetyBox();

                    safetyBox.PK_ID = smartReader.GetInt32(0);
                    safetyBox.Designacao = smartReader.GetString(1);
                    safetyBox.MarcaID = smartReader.GetInt32(2);
                    safetyBox.Activo = smartReader.GetBoolean(3);
                    safetyBox.Password = smartReader.GetString(4);
                    safetyBox.UnirRota = smartReader.GetBoolean(5);
                    safetyBox.ProtocoloID = smartReader.GetInt32(6);
                    safetyBox.UnitID = smartReader.GetString(7);
                    safetyBox.ApagarPosicoes = smartReader.GetBoolean(8);
                    safetyBox.Baudrate = smartReader.GetInt32(9);
                    
                    log.DebugFormat("Returning SafetyBox {0}", safetyBox.Designacao);
                }
                else
                {
                    log.Debug("SafetyBox Not Found");
                }
            }
            catch (SqlException ex)
            {
                throw new SRODL.Exceptions.DAL.DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (cn != null && cn.State == System.Data.ConnectionState.Open)
                {
                    cn.Close();
                }
            }

            // The value is null if no row matched, so callers must check it before use.
            return safetyBox;
        }

        /// <summary>
        /// Inserts the held box and then one CartaoGrupo row per card, all in one transaction. It
        /// also writes the new box ID into each card object's DispositivoID. With an empty list,
        /// only the box insert is committed. A null list throws at the first log line, before any
        /// connection is taken.
        /// </summary>
        public void InsertWithCards(List<SRODL.ClassDefinition.Cartoes.ICartaoGrupo> cartoes)
        {
            log.DebugFormat("Initializing SafetyBox insertWithCards method [Count={0}]",cartoes.Count);

            SqlConnection cn = null;
            SqlTransaction transaction = null;

            try
            {
                try
                {
                    cn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (cn.State != ConnectionState.Open)
                    {
                        cn.Open();
                    }
                    // The transaction starts inside the connect block, so a failure here is also
                    // reported as CannotConnectException. In that case transaction stays null and
                    // the handlers below skip Rollback.
                    transaction = cn.BeginTransaction();
                }
                catch (Exception ex)
                {
                    throw new SRODL.Exceptions.DAL.CannotConnectException(ex);
                }

                // Each command is explicitly given the transaction, because SqlCommand will not
                // execute on a connection that has a pending local transaction unless its
                // Transaction property is set.
                string insertSqlString = "[dbo].[InserirSafetyBox]";
                SqlCommand insertSqlCommand = new SqlCommand(insertSqlString, cn);
                insertSqlCommand.Transaction = transaction;

                // @ID is an output parameter filled by InserirSafetyBox with the new box's key;
                // the card loop below reads it.
                insertSqlCommand.Parameters.Add("@ID", SqlDbType.Int);
                insertSqlCommand.Parameters["@ID"].Direction = ParameterDirection.Output;
                insertSqlCommand.Parameters.Add(new SqlParameter("@protocoloID", Utils.DBNullValidator.DBNull(sftBox.ProtocoloID)));
                insertSqlCommand.Parameters.Add(new SqlParameter("@designacao", Utils.DBNullValidator.DBNull(sftBox.Designacao)));
                insertSqlCommand.Parameters.Add(new SqlParameter("@marcaID", Utils.DBNullValidator.DBNull(sftBox.MarcaID)));
                insertSqlCommand.Parameters.Add(new SqlParameter("@password", Utils.DBNullValidator.DBNull(sftBox.Password)));
                insertSqlCommand.Parameters.Add(new SqlParameter("@unirRota", Utils.DBNullValidator.DBNull(sftBox.UnirRota)));
                insertSqlCommand.Parameters.Add(new SqlParameter("@unitID", Utils.DBNullValidator.DBNull(sftBox.UnitID)));
                insertSqlCommand.Parameters.Add(new SqlParameter("@apagarPosicoes", Utils.DBNullValidator.DBNull(sftBox.ApagarPosicoes)));
                insertSqlCommand.Parameters.Add(new SqlParameter("@baudrate", Utils.DBNullValidator.DBNull(sftBox.Baudrate)));
                insertSqlCommand.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                insertSqlCommand.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;
                insertSqlCommand.CommandType = CommandType.StoredProcedure;
                insertSqlCommand.ExecuteNonQuery();

                int result = -1;
                result = (int)insertSqlCommand.Parameters["@retValue"].Value;

                // A failed box insert throws before any card is written, and the catch below rolls
                // back.
                if (result != 1)
                    throw new SRODL.Exceptions.DAL.NotInsertedException("SafetyBox");

                SqlCommand cartaoSqlCommand;

                foreach (SRODL.ClassDefinition.Cartoes.ICartaoGrupo cartao in cartoes)
                {
                    // Every card gets the same new box ID. This changes the caller's objects, and
                    // they keep that ID even if a later card fails and the transaction is rolled
                    // back. If the procedure leaves @ID unset, Value is DBNull and the cast throws
                    // InvalidCastException, which also triggers a rollback.
                    cartao.DispositivoID = (int)insertSqlCommand.Parameters["@ID"].Value;

                    insertSqlString = "[dbo].[InserirCartaoGrupo]";
                    cartaoSqlCommand = new SqlCommand(insertSqlString, cn);
                    cartaoSqlCommand.Transaction = transaction;

                    // Card parameters use AddWithValue, so their SQL types are inferred from the
                    // runtime values rather than declared.
                    cartaoSqlCommand.Parameters.AddWithValue("@dispositivoID", Utils.DBNullValidator.DBNull(cartao.DispositivoID));
                    cartaoSqlCommand.Parameters.AddWithValue("@grupoID", Utils.DBNullValidator.DBNull(cartao.GrupoID));
                    cartaoSqlCommand.Parameters.AddWithValue("@cartaoID", Utils.DBNullValidator.DBNull(cartao.CartaoID));
                    cartaoSqlCommand.Parameters.AddWithValue("@listaID", Utils.DBNullValidator.DBNull(cartao.ListaID));
                    cartaoSqlCommand.Parameters.AddWithValue("@protocoloID", Utils.DBNullValidator.DBNull(cartao.ProtocoloID));

                    cartaoSqlCommand.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                    cartaoSqlCommand.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;
                    cartaoSqlCommand.CommandType = CommandType.StoredProcedure;
                    cartaoSqlCommand.ExecuteNonQuery();

                    result = (int)cartaoSqlCommand.Parameters["@retValue"].Value;

                    // The first card whose insert does not return 1 stops the loop. The rollback
                    // then also undoes the box insert and any cards already inserted.
                    if (result != 1)
                        throw new SRODL.Exceptions.DAL.NotInsertedException("CartaoGrupo");
                }

                // The transaction is committed only after the box and every card have returned 1.
                transaction.Commit();

                log.DebugFormat("SafetyBox[{0}] InsertWithCards succeded", sftBox.Designacao);
            }
            catch (SqlException ex)
            {
                // The rollback happens before the SqlException is replaced by DBMessage, so
                // nothing from this call stays in the database.
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                throw new SRODL.Exceptions.DAL.DBMessage(ex.Number);
            }
            catch (Exception)
            {
                // Covers non-SQL failures such as NotInsertedException or a failed cast, then
                // rethrows them unchanged.
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                throw;
            }
            finally
            {
                if (cn != null && cn.State == System.Data.ConnectionState.Open)
                {
                    cn.Close();
                }
            }
        }

        /// <summary>
        /// Updates the held box, then for each card deletes the card-group rows matching that
        /// card's DispositivoID and GrupoID and inserts the card again, all in one transaction. The
        /// card objects must already carry their DispositivoID, because this method does not set it
        /// from PK_ID. With an empty list, only the box update is committed.
        /// </summary>
        public void UpdateWithCards(List<SRODL.ClassDefinition.Cartoes.ICartaoGrupo> cartoes)
        {
            log.DebugFormat("Initializing SafetyBox updateWithCards method [Count={0}]", cartoes.Count);

            SqlConnection cn = null;
            SqlTransaction transaction = null;

            try
            {
                try
                {
                    cn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (cn.State != ConnectionState.Open)
                    {
                        cn.Open();
                    }
                    transaction = cn.BeginTransaction();
                }
                catch (Exception ex)
                {
                    throw new SRODL.Exceptions.DAL.CannotConnectException(ex);
                }

                string updateSqlString = "[dbo].[ActualizarSafetyBox]";
                SqlCommand updateSqlCommand = new SqlCommand(updateSqlString, cn);
                updateSqlCommand.Transaction = transaction;

                // Same parameters as Update, including @activo, but bound to the transaction.
                updateSqlCommand.Parameters.Add(new SqlParameter("@safetyboxid", Utils.DBNullValidator.DBNull(sftBox.PK_ID)));
                updateSqlCommand.Parameters.Add(new SqlParameter("@protocoloID", Utils.DBNullValidator.DBNull(sftBox.ProtocoloID)));
                updateSqlCommand.Parameters.Add(new SqlParameter("@designacao", Utils.DBNullValidator.DBNull(sftBox.Designacao)));
                updateSqlCommand.Parameters.Add(new SqlParameter("@marcaID", Utils.DBNullValidator.DBNull(sftBox.MarcaID)));
                updateSqlCommand.Parameters.Add(new SqlParameter("@activo", Utils.DBNullValidator.DBNull(sftBox.Activo)));
                updateSqlCommand.Parameters.Add(new SqlParameter("@password", Utils.DBNullValidator.DBNull(sftBox.Password)));
                updateSqlCommand.Parameters.Add(new SqlParameter("@unirRota", Utils.DBNullValidator.DBNull(sftBox.UnirRota)));
                updateSqlCommand.Parameters.Add(new SqlParameter("@unitID", Utils.DBNullValidator.DBNull(sftBox.UnitID)));
                updateSqlCommand.Parameters.Add(new SqlParameter("@apagarPosicoes", Utils.DBNullValidator.DBNull(sftBox.ApagarPosicoes)));
                updateSqlCommand.Parameters.Add(new SqlParameter("@baudrate", Utils.DBNullValidator.DBNull(sftBox.Baudrate)));
                updateSqlCommand.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                updateSqlCommand.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;
                updateSqlCommand.CommandType = CommandType.StoredProcedure;
                updateSqlCommand.ExecuteNonQuery();

                int result = -1;
                result = (int)updateSqlCommand.Parameters["@retValue"].Value;

                // A box update that does not return 1 aborts before any card is touched, and the
                // catch below rolls back.
                if (result != 1)
                    throw new SRODL.Exceptions.DAL.NotInsertedException("SafetyBox");

                SqlCommand cartaoSqlCommand;

                foreach (SRODL.ClassDefinition.Cartoes.ICartaoGrupo cartao in cartoes)
                {
                    // Remover todos os cartoes igual ao dispositivo e ao grupo
                    updateSqlString = "[dbo].[ApagarCartaoGrupo]";
                    // A new command is built for each step and each card, so parameters never
                    // carry over between the delete and insert calls.
                    cartaoSqlCommand = new SqlCommand(updateSqlString, cn);
                    cartaoSqlCommand.Transaction = transaction;


                    // The delete matches on device and group only. The card's CartaoID is not part
                    // of the match.
                    cartaoSqlCommand.Parameters.AddWithValue("@dispositivoID", Utils.DBNullValidator.DBNull(cartao.DispositivoID));
                    cartaoSqlCommand.Parameters.AddWithValue("@grupoID", Utils.DBNullValidator.DBNull(cartao.GrupoID));
                    cartaoSqlCommand.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                    cartaoSqlCommand.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;
                    cartaoSqlCommand.CommandType = CommandType.StoredProcedure;
                    cartaoSqlCommand.ExecuteNonQuery();

                    result = (int)cartaoSqlCommand.Parameters["@retValue"].Value;

                    // The delete must also return 1; any other value stops the whole update and
                    // rolls it back, including the box update.
                    if (result != 1)
                        throw new SRODL.Exceptions.DAL.NotDeletedException("CartaoGrupo");
                

                    // Iserir os cartoes
                    updateSqlString = "[dbo].[InserirCartaoGrupo]";
                    // The same card is then inserted again with its full set of identifiers,
                    // inside the same transaction as its delete.
                    cartaoSqlCommand = new SqlCommand(updateSqlString, cn);
                    cartaoSqlCommand.Transaction = transaction;


                    cartaoSqlCommand.Parameters.AddWithValue("@dispositivoID", Utils.DBNullValidator.DBNull(cartao.DispositivoID));
                    cartaoSqlCommand.Parameters.AddWithValue("@cartaoID", Utils.DBNullValidator.DBNull(cartao.CartaoID));
                    cartaoSqlCommand.Parameters.AddWithValue("@grupoID", Utils.DBNullValidator.DBNull(cartao.GrupoID));
                    cartaoSqlCommand.Parameters.AddWithValue("@listaID", Utils.DBNullValidator.DBNull(cartao.ListaID));
                    cartaoSqlCommand.Parameters.AddWithValue("@protocoloID", Utils.DBNullValidator.DBNull(cartao.ProtocoloID));

                    cartaoSqlCommand.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                    cartaoSqlCommand.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;
                    cartaoSqlCommand.CommandType = CommandType.StoredProcedure;
                    cartaoSqlCommand.ExecuteNonQuery();

                    result = (int)cartaoSqlCommand.Parameters["@retValue"].Value;

                    if (result != 1)
                        throw new SRODL.Exceptions.DAL.NotInsertedException("CartaoGrupo");
                }
                

                // The transaction is committed only after the box update and every delete and
                // insert pair have returned 1.
                transaction.Commit();

                log.DebugFormat("SafetyBox[{0}] UpdateWithCards succeded", sftBox.Designacao);
            }
            catch (SqlException ex)
            {
                // The rollback undoes the box update and all card changes before the error is
                // passed on as DBMessage.
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                throw new SRODL.Exceptions.DAL.DBMessage(ex.Number);
            }
            catch (Exception)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                throw;
            }
            finally
            {
                if (cn != null && cn.State == System.Data.ConnectionState.Open)
                {
                    cn.Close();
                }
            }
        }

        /// <summary>
        /// Passes int.MinValue as a marker meaning "no extra box to include", which selects the
        /// shorter query below. A caller passing int.MinValue to the two-argument overload gets the
        /// same result.
        /// </summary>
        public ArrayList GetSafetyBoxNotInProva(int provaID)
        {
            return GetSafetyBoxNotInProva(provaID, int.MinValue);
        }

        /// <summary>
        /// Devem vir todos os Sabetybox que não estão na prova e aquele com id safetyBoxID
        /// </summary>
        public ArrayList GetSafetyBoxNotInProva(int provaID, int safetyBoxID)
        {
            // Returns the safety boxes not assigned in participacaoprova for the given prova, plus
            // the row whose dispositivoID is 0, plus safetyBoxID when one is given. UNION removes
            // duplicates, so a box that matches more than one branch appears once. There is no
            // ORDER BY, so row order is not guaranteed.
            SqlConnection cn = null;
            ArrayList safetyBoxes = new ArrayList();

            try
            {
                try
                {
                    cn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (cn.State != ConnectionState.Open)
                    {
                        cn.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new SRODL.Exceptions.DAL.CannotConnectException(ex);
                }

                SqlCommand cmd;

                // int.MinValue selects the two-branch query. Any other value adds a branch for
                // that specific box, even if it is already assigned to this prova.
                if (safetyBoxID == int.MinValue)
                {
                    // isnull(SafetyBoxID,-1) matters because NOT IN against a subquery that
                    // contains NULL matches no rows. Without it, a single participant with no box
                    // would empty the first branch. The second branch adds the dispositivoID 0 row
                    // whether or not it is assigned.
                    cmd = new SqlCommand("SELECT D.[dispositivoID], D.[designacao], D.[marcaID], D.[activo], S.[password], S.[UnirRota], S.[ProtocoloID], S.[UnitID], S.[ApagarPosicoes], S.[baudrate] FROM [DispositivoComunicacao] D, [SafetyBox] S WHERE D.dispositivoID = S.dispositivoID and S.dispositivoID NOT IN (select isnull(SafetyBoxID,-1) from participacaoprova where ProvaID = @provaID) union (SELECT D.[dispositivoID], D.[designacao], D.[marcaID], D.[activo], S.[password], S.[UnirRota], S.[ProtocoloID], S.[UnitID], S.[ApagarPosicoes], S.[baudrate] FROM [DispositivoComunicacao] D, [SafetyBox] S WHERE D.dispositivoID = S.dispositivoID and S.dispositivoID = 0)", cn);
                    cmd.Parameters.AddWithValue("@provaID", provaID);

                }                
                else
                {
                    // Example: if box 5 is assigned in prova 10 and the call is (10, 5), the first
                    // branch excludes 5, the middle branch adds it back, and the last branch adds
                    // row 0. The caller therefore gets the free boxes plus box 5.
                    cmd = new SqlCommand("SELECT D.[dispositivoID], D.[designacao], D.[marcaID], D.[activo], S.[password], S.[UnirRota], S.[ProtocoloID], S.[UnitID], S.[ApagarPosicoes], S.[baudrate] FROM [DispositivoComunicacao] D, [SafetyBox] S WHERE D.dispositivoID = S.dispositivoID and S.dispositivoID NOT IN (select isnull(SafetyBoxID, -1) from participacaoprova where ProvaID = @provaID) union(SELECT D.[dispositivoID], D.[designacao], D.[marcaID], D.[activo], S.[password], S.[UnirRota], S.[ProtocoloID], S.[UnitID], S.[ApagarPosicoes], S.[baudrate] FROM [DispositivoComunicacao] D, [SafetyBox] S WHERE D.dispositivoID = S.dispositivoID and S.dispositivoID = @safetyBoxID) union (SELECT D.[dispositivoID], D.[designacao], D.[marcaID], D.[activo], S.[password], S.[UnirRota], S.[ProtocoloID], S.[UnitID], S.[ApagarPosicoes], S.[baudrate] FROM [DispositivoComunicacao] D, [SafetyBox] S WHERE D.dispositivoID = S.dispositivoID and S.dispositivoID = 0)", cn);

                    cmd.Parameters.AddWithValue("@provaID",provaID);
                    cmd.Parameters.AddWithValue("@safetyBoxID", safetyBoxID);

                }
                
                SqlDataReader reader = cmd.ExecuteReader();
                Utils.SmartDataReader sr = new Utils.SmartDataReader(reader);

                SRODL.ClassDefinition.Dispositivos.ISafetyBox safetyBox;

                while (sr.Read())
                {
                    safetyBox = new SRODL.ClassDefinition.Dispositivos.SafetyBox();

                    // Same column-to-property mapping as GetAllObjects, since all three branches
                    // select the same ten columns in the same order.
                    safetyBox.PK_ID = sr.GetInt32(0);
                    safetyBox.Designacao = sr.GetString(1);
                    safetyBox.MarcaID = sr.GetInt32(2);
                    safetyBox.Activo = sr.GetBoolean(3);
                    safetyBox.Password = sr.GetString(4);
                    safetyBox.UnirRota = sr.GetBoolean(5);
                    safetyBox.ProtocoloID = sr.GetInt32(6);
                    safetyBox.UnitID = sr.GetString(7);
                    safetyBox.ApagarPosicoes = sr.GetBoolean(8);
                    safetyBox.Baudrate = sr.GetInt32(9);


                    safetyBoxes.Add(safetyBox);
                }

                log.DebugFormat("Returning {0} SafetyBox", safetyBoxes.Count);
            }
            catch (SqlException ex)
            {
                throw new SRODL.Exceptions.DAL.DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (cn != null && cn.State == System.Data.ConnectionState.Open)
                {
                    cn.Close();
                }
            }

            // The list is empty, not null, when no rows match.
            return safetyBoxes;
        }
    }
}
