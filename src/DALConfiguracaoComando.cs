/*
 * Stores and reads command-configuration rows keyed by list, command and protocol IDs, using
 * stored procedures for writes and inline SELECTs for reads. Every method takes the one connection
 * held by DALConnectionManager's instance, opens it if it is closed, and closes it again in its
 * finally block, so that connection is state shared across calls and with other data classes. Each
 * write reads the stored procedure's RETURN status, treats 1 as success and anything else as a
 * typed failure. SqlExceptions become DBMessage carrying only the error number. The two Safe
 * methods write the command row and its parameter rows in one transaction and roll it back on any
 * exception.
 */
namespace TELNELIO
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;

    using TELNELIO.ConnectionHelper;
    using TELNELIO.Utils;

    using SRODL.ClassDefinition;
    using SRODL.Exceptions.DAL;
    using SRODL.Interfaces;

    using SafetyRally.Logger;

    
    /// <summary>
    /// Insert, Delete and the two Safe methods act on the entity given to the constructor.
    /// GetAllObjects and GetConfiguracaoComandoByConfigID never touch it and build new entities, so
    /// an instance created with null still works for queries.
    /// </summary>
    public class DALConfiguracaoComando : IDALConfiguracaoComando, IDALStructure
    {
        
        /// <summary>
        /// Its ListaID, ComandoID and ProtocoloID form the key sent to every write procedure, and
        /// ListaID, ComandoID and ProtocoloID also select the parameter rows replaced in
        /// SafeUpdateWithParameters.
        /// </summary>
        private IConfiguracaoComando configuracaoComando;
        
        private ISRLog log;


        /// <summary>
        /// The argument is not checked. A null entity only fails later, when a write method reads
        /// its IDs; the NullReferenceException then passes through the general catch and is
        /// rethrown unchanged.
        /// </summary>
        public DALConfiguracaoComando(IConfiguracaoComando confComando)
        {
            log = SRLogManager.GetCommonLogger();
            log.Debug("Creating object DALConfiguracaoComando");
            this.configuracaoComando = confComando;
        }

        #region IDALStructure Members

        /// <exception cref="CannotConnectException"/>
        /// <exception cref="NotInsertedException"/>
        /// <exception cref="DBMessage"/>
        /// <exception cref="Exception"/>
        public void Insert()
        {
            log.Debug("Initializing ConfiguracaoComando insert method");
            // conn stays null if getting the connection fails, which lets the finally block skip
            // Close in that case.
            SqlConnection conn = null;
            
            try
            {
                // Any failure while getting or opening the connection becomes
                // CannotConnectException. SqlException is sealed, so that exception can't match
                // the outer SqlException catch and reaches the caller through the general catch
                // instead.
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    // The connection is shared and may already be open. Calling Open on an open
                    // SqlConnection throws InvalidOperationException, so it is opened only when
                    // its state is not Open.
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    log.Debug("Database Connection established");
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                string cmdText = "[dbo].[InserirConfiguracaoComando]";

                SqlCommand cmd = new SqlCommand(cmdText, conn);
                cmd.Parameters.AddWithValue("@ListaID", DBNullValidator.DBNull(configuracaoComando.ListaID));
                cmd.Parameters.AddWithValue("@ComandoID", DBNullValidator.DBNull(configuracaoComando.ComandoID));
                cmd.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(configuracaoComando.ProtocoloID));
                // A ReturnValue parameter is not passed to the procedure by name. SQL Server fills
                // it with the integer from the procedure's RETURN statement, and it can be read
                // once ExecuteNonQuery has finished.
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();

                int retVal = (int)cmd.Parameters["@retValue"].Value;
                
                // Success means exactly 1. A status of 0, -1 or 2 all raise NotInsertedException,
                // even though the procedure has already run.
                if (retVal != 1)
                {
                    throw new NotInsertedException("ConfiguracaoComando");
                }

                log.Debug("ConfiguracaoComando insertion succeded");
            }
            catch (SqlException ex)
            {
                // Only ex.Number goes into DBMessage, so callers must tell SQL errors apart by
                // that number.
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                // No need to catch the relevant exceptions, if it came here we dont know what they are supposed to be, 
                // so rethrow it
                throw;
            }
            finally
            {
                // Closing here leaves the shared connection closed for the next caller, and every
                // method reopens it at its start. This happens on both success and failure.
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }
        
        /// <exception cref="CannotConnectException"/>
        /// <exception cref="NotDeletedException"/>
        /// <exception cref="DBMessage"/>
        /// <exception cref="Exception"/>
        public void Delete()
        {
            log.Debug("Initializing ConfiguracaoComando erasing method ");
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

                // Same three-part key as Insert, sent to the delete procedure. The ReturnValue
                // check below works the same way.
                string cmdText = "[dbo].[ApagarConfiguracaoComando]";

                SqlCommand cmd = new SqlCommand(cmdText, conn);
                cmd.Parameters.AddWithValue("@ListaID", DBNullValidator.DBNull(configuracaoComando.ListaID));
                cmd.Parameters.AddWithValue("@ComandoID", DBNullValidator.DBNull(configuracaoComando.ComandoID));
                cmd.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(configuracaoComando.ProtocoloID));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();

                int retVal = -1;
                retVal = (int)cmd.Parameters["@retValue"].Value;

                // For example, a RETURN of 0 raises NotDeletedException("ConfiguracaoComando").
                if (retVal != 1)
                {
                    throw new NotDeletedException("ConfiguracaoComando");
                }

                log.Debug("ConfiguracaoComando deletion succeded");
            }

            catch (SqlException ex)
            {
                throw new DBMessage(ex.Number);
            }

            catch (Exception)
            {
                // No need to catch the relevant exceptions, if it came here we dont know what they are supposed to be, 
                // so rethrow it
                throw;
            }

            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }
        
        /// <exception cref="NotImplementedException"/>
        public void Update()
        {
            // Always throws. Changes to a command row and its parameters go through
            // SafeUpdateWithParameters instead.
            throw new NotImplementedException("Actualizar ConfiguracaoComando não está implementado");
            
        }

        /// <exception cref="CannotConnectException"/>
        /// <exception cref="DBMessage"/>
        /// <exception cref="Exception"/>
        public ArrayList GetAllObjects()
        {
            log.Debug("Initializing ConfiguracaoComando GetAllObjects method");
            
            SqlConnection conn = null;
            // The list is created before the query runs, so an empty table yields an empty
            // ArrayList. On failure an exception is thrown instead, and no partial list is
            // returned.
            ArrayList ConfiguracaoComandos = new ArrayList();
            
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

                // The column order here must match ordinals 0, 1 and 2 in the loop below.
                SqlCommand cmd = new SqlCommand("SELECT listaID, comandoID, protocoloID FROM [ConfiguracaoComando]", conn);
                SqlDataReader dataReader = cmd.ExecuteReader();
                // SmartDataReader.GetInt32 returns int.MinValue for a NULL column. A NULL key
                // column therefore comes back as int.MinValue rather than throwing.
                SmartDataReader sdr = new SmartDataReader(dataReader);
                while (sdr.Read())
                {
                    IConfiguracaoComando confComando = new ConfiguracaoComando();
                    confComando.ListaID = sdr.GetInt32(0);
                    confComando.ComandoID = sdr.GetInt32(1);
                    confComando.ProtocoloID = sdr.GetInt32(2);
                    // The ArrayList holds IConfiguracaoComando objects, so callers must cast each
                    // element.
                    ConfiguracaoComandos.Add(confComando);
                }
                
                log.DebugFormat("Returning {0} ConfiguracaoComando", ConfiguracaoComandos.Count);
            }

            catch (SqlException ex)
            {
                throw new DBMessage(ex.Number);
            }

            catch (Exception)
            {
                // No need to catch the relevant exceptions, if it came here we dont know what they are supposed to be, 
                // so rethrow it
                throw;
            }

            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
            // The return comes after the finally block. By the time the caller gets the fully
            // built list, the connection is already closed.
            return ConfiguracaoComandos;
        }

        /// <exception cref="CannotConnectException"/>
        /// <exception cref="DBMessage"/>
        /// <exception cref="Exception"/>
        public ArrayList GetConfiguracaoComandoByConfigID(int ListaID, int ProtocoloID)
        {
            log.Debug("Initializing ConfiguracaoComando GetConfiguracaoComandoByConfigID method");
            
            SqlConnection conn = null;
            ArrayList ConfiguracaoComandos = new ArrayList();
            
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

                // Filters on list and protocol only, not on command. For ListaID = 3 and
                // ProtocoloID = 1 this returns one row for each command configured for that pair,
                // or an empty list if there are none.
                SqlCommand cmd = new SqlCommand(
                    "SELECT listaID, comandoID, protocoloID FROM [ConfiguracaoComando] " +
                    "WHERE listaID = @confID and ProtocoloID = @ProtoID", 
                    conn);

                // The SQL names @confID and @ProtoID differ from the method's argument names. Each
                // one must match its placeholder in the query text above.
                cmd.Parameters.AddWithValue("@confID", ListaID);
                cmd.Parameters.AddWithValue("@ProtoID", ProtocoloID);

                SqlDataReader dataReader = cmd.ExecuteReader();
                SmartDataReader sdr = new SmartDataReader(dataReader);
                while (sdr.Read())
                {
                    IConfiguracaoComando confComando = new ConfiguracaoComando();
                    confComando.ListaID = sdr.GetInt32(0);
                    confComando.ComandoID = sdr.GetInt32(1);
                    confComando.ProtocoloID = sdr.GetInt32(2);
                    ConfiguracaoComandos.Add(confComando);
                }

                log.DebugFormat("Returning {0} ConfiguracaoComando", ConfiguracaoComandos.Count);
            }

            catch (SqlException ex)
            {
                throw new DBMessage(ex.Number);
            }

            catch (Exception)
            {
                // No need to catch the relevant exceptions, if it came here we dont know what they are supposed to be, 
                // so rethrow it
                throw;
            }

            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
            return ConfiguracaoComandos;
        }

        /// <exception cref="CannotConnectException"/>
        /// <exception cref="DBMessage"/>
        /// <exception cref="Exception"/>
        /// <exception cref="NotInsertedException"/>
        public void SafeInsertWithParameters(List<IConfiguracaoParametro> parameters)
        {
            log.Debug("Initializing ConfiguracaoComando SafeInsertWithParameters method");

            SqlConnection conn = null;
            // transaction stays null until BeginTransaction succeeds. The catch blocks test it, so
            // they only roll back a transaction that actually exists.
            SqlTransaction transaction = null;

            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }

                    // BeginTransaction is inside the connect try, so a failure to start the
                    // transaction is also reported as CannotConnectException.
                    transaction = conn.BeginTransaction();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                string cmdText = "[dbo].[InserirConfiguracaoComando]";

                SqlCommand cmd = new SqlCommand(cmdText, conn);
                // SqlClient requires every command on a connection with a pending local
                // transaction to have that transaction assigned. Without this line,
                // ExecuteNonQuery throws InvalidOperationException.
                cmd.Transaction = transaction;
                cmd.Parameters.AddWithValue("@ListaID", DBNullValidator.DBNull(configuracaoComando.ListaID));
                cmd.Parameters.AddWithValue("@ComandoID", DBNullValidator.DBNull(configuracaoComando.ComandoID));
                cmd.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(configuracaoComando.ProtocoloID));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();

                int retVal = (int)cmd.Parameters["@retValue"].Value;

                if (retVal != 1)
                {
                    throw new NotInsertedException("ConfiguracaoComando");
                }

                // Each parameter row is written with its own ListaID, ComandoID and ProtocoloID,
                // not the command's. The caller must keep them consistent with the command row
                // inserted above. A null list throws, rolls back and is rethrown.
                foreach (IConfiguracaoParametro configuracaoParametro in parameters)
                {
                    cmdText = "[dbo].[InserirConfiguracaoParametro]";

                    cmd = new SqlCommand(cmdText, conn);
                    cmd.Transaction = transaction;
                    cmd.Parameters.AddWithValue("@ListaID", DBNullValidator.DBNull(configuracaoParametro.ListaID));
                    cmd.Parameters.AddWithValue("@ComandoID", DBNullValidator.DBNull(configuracaoParametro.ComandoID));
                    cmd.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(configuracaoParametro.ProtocoloID));
                    cmd.Parameters.AddWithValue("@ParametroID", DBNullValidator.DBNull(configuracaoParametro.ParametroID));
                    cmd.Parameters.AddWithValue("@Valor", DBNullValidator.DBNull(configuracaoParametro.Valor));
                    cmd.Parameters.Add("@retValue", SqlDbType.Int);
                    cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.ExecuteNonQuery();

                    retVal = (int)cmd.Parameters["@retValue"].Value;

                    if (retVal != 1)
                    {
                        // For example, with three parameters, if the second returns 0 this throws
                        // NotInsertedException("ConfiguracaoParametro"). The rollback below then
                        // also undoes the command row and the first parameter row.
                        throw new NotInsertedException("ConfiguracaoParametro");
                    }
                }

                // Commit is reached only after the command row and every parameter row have
                // returned 1. Until then, nothing is visible outside the transaction.
                transaction.Commit();
                log.Debug("ConfiguracaoComando InsertWithParameters succeded");
            }

            catch (SqlException ex)
            {
                // The rollback happens before the exception is wrapped in DBMessage, while the
                // transaction is still usable.
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                throw new DBMessage(ex.Number);
            }

            catch (Exception)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }

                // No need to catch the relevant exceptions, if it came here we dont know what they are supposed to be, 
                // so rethrow it
                throw;
            }

            finally
            {
                // Close runs after Commit or Rollback has completed, because catch blocks finish
                // before finally.
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        /// <exception cref="CannotConnectException"/>
        /// <exception cref="DBMessage"/>
        /// <exception cref="Exception"/>
        /// <exception cref="NotUpdatedException"/>
        /// <exception cref="NotDeletedException"/>
        /// <exception cref="NotInsertedException"/>
        public void SafeUpdateWithParameters(List<IConfiguracaoParametro> parameters)
        {
            log.Debug("Initializing ConfiguracaoComando SafeUpdateWithParameters method");

            SqlConnection conn = null;
            SqlTransaction transaction = null;

            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }

                    transaction = conn.BeginTransaction();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                // Updates the command row found by its three-part key. The parameter rows are
                // replaced afterwards, inside the same transaction.
                string cmdText = "[dbo].[ActualizarConfiguracaoComando]";

                SqlCommand cmd = new SqlCommand(cmdText, conn);
                cmd.Transaction = transaction;
                cmd.Parameters.AddWithValue("@ListaID", DBNullValidator.DBNull(configuracaoComando.ListaID));
                cmd.Parameters.AddWithValue("@ComandoID", DBNullValidator.DBNull(configuracaoComando.ComandoID));
                cmd.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(configuracaoComando.ProtocoloID));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();

                int retVal = (int)cmd.Parameters["@retValue"].Value;

                if (retVal != 1)
                {
                    // If the update does not return 1, the transaction rolls back before any
                    // parameter row is touched.
                    throw new NotUpdatedException("ConfiguracaoComando");
                }
                
                //for each parameter associated with this comando delete it for after insert it.
                foreach (IConfiguracaoParametro configuracaoParametro in new DALConfiguracaoParametro(null).GetConfiguracaoParametrosByComandoID(configuracaoComando.ComandoID, configuracaoComando.ProtocoloID, configuracaoComando.ListaID))
                {
                    // Each existing parameter row is removed by its full four-part key, parameter
                    // ID included. The delete procedure needs no Valor.
                    cmdText = "[dbo].[ApagarConfiguracaoParametro]";

                    cmd = new SqlCommand(cmdText, conn);
                    cmd.Transaction = transaction;
                    cmd.Parameters.AddWithValue("@ListaID", DBNullValidator.DBNull(configuracaoParametro.ListaID));
                    cmd.Parameters.AddWithValue("@ComandoID", DBNullValidator.DBNull(configuracaoParametro.ComandoID));
                    cmd.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(configuracaoParametro.ProtocoloID));
                    cmd.Parameters.AddWithValue("@ParametroID", DBNullValidator.DBNull(configuracaoParametro.ParametroID));
                    cmd.Parameters.Add("@retValue", SqlDbType.Int);
                    cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.ExecuteNonQuery();

                    retVal = (int)cmd.Parameters["@retValue"].Value;

                    if (retVal != 1)
                    {
                        // A delete that does not return 1 aborts the whole call, and the rollback
                        // also undoes the command update.
                        throw new NotDeletedException("ConfiguracaoParametro");
                    }
                
                }
                
                // Inserts the new list, so parameters left out of it stay deleted. Since the deletes
                // came first, re-inserting a key that was just deleted in this transaction does not
                // clash.
                foreach (IConfiguracaoParametro configuracaoParametro in parameters)
                {
                    cmdText = "[dbo].[InserirConfiguracaoParametro]";

                    cmd = new SqlCommand(cmdText, conn);
                    cmd.Transaction = transaction;
                    cmd.Parameters.AddWithValue("@ListaID", DBNullValidator.DBNull(configuracaoParametro.ListaID));
                    cmd.Parameters.AddWithValue("@ComandoID", DBNullValidator.DBNull(configuracaoParametro.ComandoID));
                    cmd.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(configuracaoParametro.ProtocoloID));
                    cmd.Parameters.AddWithValue("@ParametroID", DBNullValidator.DBNull(configuracaoParametro.ParametroID));
                    cmd.Parameters.AddWithValue("@Valor", DBNullValidator.DBNull(configuracaoParametro.Valor));
                    cmd.Parameters.Add("@retValue", SqlDbType.Int);
                    cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.ExecuteNonQuery();

                    retVal = (int)cmd.Parameters["@retValue"].Value;

                    if (retVal != 1)
                    {
                        // As in SafeInsertWithParameters, the first failed insert rolls back
                        // everything done so far, including the deletes.
                        throw new NotInsertedException("ConfiguracaoParametro");
                    }
                }

                // Commit comes after update, deletes and inserts. Readers outside the transaction
                // see either the old parameter set or the new one, never a mix.
                transaction.Commit();
                log.Debug("ConfiguracaoComando UpdateWithParameters succeded");
            }

            catch (SqlException ex)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                throw new DBMessage(ex.Number);
            }

            catch (Exception)
            {
                // Non-SQL failures, such as NotUpdatedException, NotDeletedException or
                // NotInsertedException, are rolled back here too. They are then rethrown
                // unchanged, not wrapped.
                if (transaction != null)
                {
                    transaction.Rollback();
                }

                // No need to catch the relevant exceptions, if it came here we dont know what they are supposed to be, 
                // so rethrow it
                throw;
            }

            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        #endregion
    }
}
