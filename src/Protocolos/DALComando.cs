/*
 * Deletes, updates, inserts and reads Comando rows in SQL Server. Writes go through stored
 * procedures whose RETURN code must be 1, and reads run parameterized SELECTs that are mapped
 * column by column into Comando objects. The constructor stores a domain object that Delete,
 * Update and InsertWithParameters read from, while the read methods ignore it and take their
 * filters as arguments. Every method except Insert gets its connection from DALConnectionManager,
 * opens it if needed and closes it in finally, turning SQL errors into DBMessage and connection
 * failures into CannotConnectException. InsertWithParameters writes a command and its parameters
 * in one transaction that is rolled back on any failure.
 */
using System.Collections.Generic;
using System.Collections;
using System.Data.SqlClient;
using System.Data;
using SRODL.ClassDefinition.Protocolos;
using SRODL.Interfaces.Protocolos;
using TELNELIO.Utils;
using SRODL.Exceptions.DAL;
using System;
using SRODL.Enums;
using TELNELIO.ConnectionHelper;
using SafetyRally.Logger;


namespace TELNELIO.Protocolos {
    /// <summary>
    /// DataAccessLayer Definition for the Comando Class
    /// </summary>
    public class DALComando : IDALComando, IDALStructure {
        /// <summary>
        /// Domain object given at construction. Delete, Update and InsertWithParameters read their
        /// values from it and log its Designacao first, so a null here surfaces as a
        /// NullReferenceException before any connection is opened. The read methods never touch it.
        /// </summary>
        private IComando pComando = null;
        //logger
        ISRLog log = null;
        /// <summary>
        /// Intialize a new instance of the DALComando clas with a especific domain class
        /// </summary>
        /// <param name="pcont">Instance of the Comando class</param>
        public DALComando(IComando pcont) {
            // get a new logger
            log = SRLogManager.GetCommonLogger();
            log.Debug("creating object DALComando");
            //set domain classe value
            pComando = pcont;
        }
        /// <summary>
        /// Inserts an item in the database based on a specific domain IComando item
        /// </summary>
        public void Insert() {
            //Log
            log.Debug("Operation not supported - use InsertWithParameters(...)");
            // Always throws InvalidOperationException: a Comando is written together with its
            // parameter list only through InsertWithParameters, which runs both inserts in one
            // transaction.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Deletes an item in the database based on a specific domain IComando item
        /// </summary>
        public void Delete() {
            // Log
            log.DebugFormat("Initializing Comando delete method [{0}]", pComando.Designacao);
            // initalize connection
            SqlConnection conn = null;
            // The outer try maps failures. A SqlException from the command becomes DBMessage.
            // CannotConnectException and NotDeletedException pass the second catch unchanged,
            // because SqlException is sealed and custom types cannot derive from it. The finally
            // block closes the connection whatever happened.
            try {
                // get connection
                try {
                    //get connection form manager
                    conn = DALConnectionManager.GetInstance().Connection;
                    // check connection status
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                } catch (Exception e) {
                    // raise exception if problem
                    throw new CannotConnectException(e);
                }
                // stored procedure name
                string sql = "[dbo].[ApagarComando]";
                // define stored procedure com params
                SqlCommand DeleteCommand = new SqlCommand(sql, conn);
                // The row is identified by the pair of command ID and protocol ID, and both values
                // pass through DBNullValidator.DBNull before binding.
                DeleteCommand.Parameters.AddWithValue("@comandoID", DBNullValidator.DBNull(pComando.CommandoID));
                DeleteCommand.Parameters.AddWithValue("@protocoloID", DBNullValidator.DBNull(pComando.ProtocoloID));
                // A ReturnValue parameter receives the procedure's RETURN code, which is filled in
                // only once ExecuteNonQuery has run, so it is read after execution.
                DeleteCommand.Parameters.Add("@retValue", SqlDbType.Int);
                DeleteCommand.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                DeleteCommand.CommandType = CommandType.StoredProcedure;
                // execute stored procedure
                DeleteCommand.ExecuteNonQuery();
                // Read the response
                int retValue = -1;
                // Unboxes the return code. 1 is the only success value, so a code of 0, for
                // example, raises NotDeletedException even though no SQL error occurred.
                retValue = (int)DeleteCommand.Parameters["@retValue"].Value;
                // check result
                if (retValue != 1)
                    throw new NotDeletedException("Comando");
                // log
                log.DebugFormat("Comando[{0}] delete succeded", pComando.Designacao);
            } catch (SqlException e) {
                // Only the server error number is passed on; the original SqlException is not
                // attached.
                throw new DBMessage(e.Number);
            } catch (Exception) {
                // A bare rethrow keeps the original stack trace for CannotConnectException,
                // NotDeletedException and any other non-SQL error.
                throw;
            } finally {
                // close connection 
                if (conn != null)
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
            }
        }
        /// <summary>
        /// Updates an item in the database based on a specific domain IComando item
        /// </summary>
        public void Update() {
            // Log
            log.DebugFormat("Initializing Comando update method [{0}]", pComando.Designacao);
            // initalize connection
            SqlConnection conn = null;
            // Same error mapping as Delete. Connection problems arrive as CannotConnectException,
            // SQL errors as DBMessage and a return code other than 1 as NotUpdatedException, and
            // the connection is closed in finally.
            try {
                // get connection
                try {
                    //get connection form manager
                    conn = DALConnectionManager.GetInstance().Connection;
                    // check connection status
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                } catch (Exception e) {
                    // raise exception if problem
                    throw new CannotConnectException(e);
                }
                // stored procedure name
                string sql = "[dbo].[ActualizarComando]";
                // define stored procedure com params
                SqlCommand UpdateCommand = new SqlCommand(sql, conn);
                UpdateCommand.CommandType = CommandType.StoredProcedure;
                // Command ID and protocol ID select the row to update, and the remaining values
                // overwrite its columns.
                UpdateCommand.Parameters.AddWithValue("@comandoID", DBNullValidator.DBNull(pComando.CommandoID));
                UpdateCommand.Parameters.AddWithValue("@protocoloID", DBNullValidator.DBNull(pComando.ProtocoloID));
                // TipoComando is bound as @tipoComandoID and, like every other field here, passes
                // through DBNullValidator.DBNull.
                UpdateCommand.Parameters.AddWithValue("@tipoComandoID", DBNullValidator.DBNull(pComando.TipoComando));
                UpdateCommand.Parameters.AddWithValue("@designacao", DBNullValidator.DBNull(pComando.Designacao));
                // Domain names differ from the procedure's: FriendlyName feeds @nomeDisplay,
                // CommandSTR feeds @comandoStr and Example feeds @exemplo.
                UpdateCommand.Parameters.AddWithValue("@nomeDisplay", DBNullValidator.DBNull(pComando.FriendlyName));
                UpdateCommand.Parameters.AddWithValue("@comandoStr", DBNullValidator.DBNull(pComando.CommandSTR));
                UpdateCommand.Parameters.AddWithValue("@exemplo", DBNullValidator.DBNull(pComando.Example));                
                UpdateCommand.Parameters.Add("@retValue", SqlDbType.Int);
                UpdateCommand.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                UpdateCommand.CommandType = CommandType.StoredProcedure;
                // execute stored procedure
                UpdateCommand.ExecuteNonQuery();
                // Read the response
                int retValue = -1;
                // Return code 1 is the only accepted result; any other value raises
                // NotUpdatedException.
                retValue = (int)UpdateCommand.Parameters["@retValue"].Value;
                // check result
                if (retValue != 1)
                    throw new NotUpdatedException("Comando");
                // log
                log.DebugFormat("Comando[{0}] update succeded", pComando.Designacao);
            } catch (SqlException e) {
                // As in Delete, only the SQL error number survives in DBMessage.
                throw new DBMessage(e.Number);
            } catch (Exception) {
                // Rethrows NotUpdatedException and CannotConnectException with their stack traces
                // intact.
                throw;
            } finally {
                // close connection 
                if (conn != null)
                    if (conn.State == ConnectionState.Open) 
                        conn.Close();
            }
        }
        /// <summary>
        /// Retrieve a collection of all Comando toned item in the database
        /// </summary>
        /// <returns>A collection of IComando items</returns>
        public ArrayList GetAllObjects() {
            // initalize connection
            SqlConnection conn = null;
            // define collection
            ArrayList mylist = new ArrayList();
            // Reads every Comando row with no filter. An empty table yields an empty list, and any
            // exception leaves the method before the return, so a partly filled list is never
            // handed back.
            try {
                // get connection
                try {
                    //get connection form manager
                    conn = DALConnectionManager.GetInstance().Connection;
                    // check connection status
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                } catch (Exception e) {
                    // raise exception if problem
                    throw new CannotConnectException(e);
                }
                // define readre
                SqlCommand ReadCommand = new SqlCommand("select comandoID, protocoloID, tipocomandoID, designacao, nomeDisplay, comandoStr, exemplo from Comando", conn);
                SqlDataReader ResultRead = ReadCommand.ExecuteReader();
                // The raw reader is wrapped in SmartDataReader, and all fields are read through
                // the wrapper by ordinal.
                SmartDataReader reader = new SmartDataReader(ResultRead);
                while (reader.Read()) {
                    // Ordinals follow the SELECT list: 0 comandoID, 1 protocoloID, 2
                    // tipocomandoID, 3 designacao, 4 nomeDisplay, 5 comandoStr, 6 exemplo.
                    // Reordering the query without changing these indices puts values into the
                    // wrong properties.
                    IComando item = new Comando();
                    item.CommandoID = reader.GetInt32(0);
                    item.ProtocoloID = reader.GetInt32(1);
                    item.TipoComando = reader.GetInt32(2);
                    item.Designacao = reader.GetString(3);
                    item.FriendlyName = reader.GetString(4);
                    item.CommandSTR = reader.GetString(5);
                    item.Example = reader.GetString(6);
                    // add item to collection
                    mylist.Add(item);
                }
                // Logs how many rows were mapped; for example, three rows log "Returning 3
                // Comandos".
                log.Debug(string.Format("Returning {0} Comandos",mylist.Count));
            } catch (SqlException e) {
                // SQL failures while reading are reported only by their error number.
                throw new DBMessage(e.Number);
            } catch (Exception) {
                // CannotConnectException and other non-SQL errors leave unchanged.
                throw;
            } finally {
                // close connection 
                if (conn != null)
                    if (conn.State == ConnectionState.Open) 
                        conn.Close();
            }
            // return item
            return mylist;
        }
        /*****************************************************************************
         * CUSTOM CODE
         ****************************************************************************/
        public void InsertWithParameters(List<IParametro> parametros)
        {
            //logging
            log.DebugFormat("Initializing Comando insertwithparameters method [Valor={0}]", pComando.Designacao);
            //initialize connection
            SqlConnection conn = null;
            // Declared outside the try so both catch blocks can roll back. It stays null when
            // opening the connection or starting the transaction fails, and then no rollback is
            // attempted.
            SqlTransaction transaction = null;
            // Inserts the command and then each of its parameters inside one transaction, so
            // either all rows are committed or none are.
            try
            {
                // get connection and begin transaction
                try
                {
                    //get connection form manager
                    conn = DALConnectionManager.GetInstance().Connection;
                    // check connection status and open if not open
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                    // Begun inside the connection try, so a failure here is reported as
                    // CannotConnectException.
                    transaction = conn.BeginTransaction();
                }
                catch (Exception e)
                {
                    // raise exception if problem
                    throw new CannotConnectException(e);
                }

                // stored procedure name
                string sql = "[dbo].[InserirComando]";
                // define stored procedure com params
                SqlCommand InsertCommand = new SqlCommand(sql, conn);
                // ADO.NET refuses to run a command on a connection with a pending local
                // transaction unless the command is enlisted in it, so every command in this
                // method is given the transaction.
                InsertCommand.Transaction = transaction;
                // @ID has no input value. Once its direction is set to Output below, the procedure
                // hands back the new command's ID through it, which is why no @comandoID is sent.
                InsertCommand.Parameters.Add("@ID", SqlDbType.Int);
                InsertCommand.Parameters.AddWithValue("@protocoloID", DBNullValidator.DBNull(pComando.ProtocoloID));
                InsertCommand.Parameters.AddWithValue("@tipoComandoID", DBNullValidator.DBNull(pComando.TipoComando));
                InsertCommand.Parameters.AddWithValue("@designacao", DBNullValidator.DBNull(pComando.Designacao));
                InsertCommand.Parameters.AddWithValue("@nomeDisplay", DBNullValidator.DBNull(pComando.FriendlyName));
                InsertCommand.Parameters.AddWithValue("@comandoStr", DBNullValidator.DBNull(pComando.CommandSTR));
                InsertCommand.Parameters.AddWithValue("@exemplo", DBNullValidator.DBNull(pComando.Example));
                // RETURN code parameter, checked against 1 after execution.
                InsertCommand.Parameters.Add("@retValue", SqlDbType.Int);
                InsertCommand.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                // The direction must be set before ExecuteNonQuery for the generated ID to be read
                // back.
                InsertCommand.Parameters["@ID"].Direction = ParameterDirection.Output;
                InsertCommand.CommandType = CommandType.StoredProcedure;
                // execute stored procedure
                InsertCommand.ExecuteNonQuery();
                // Read the response
                int retValue = (int)InsertCommand.Parameters["@retValue"].Value;
                // check result
                if (retValue != 1)
                    throw new NotInsertedException("Comando");
                //loop for parameters
                foreach (IParametro param in parametros)
                {
                    //set ids
                    param.CommandoID = (int)InsertCommand.Parameters["@ID"].Value;
                    // Each parameter is stamped with the ID just generated for the command and
                    // with the command's protocol, overwriting any values the caller set, so the
                    // caller's objects carry these keys afterwards. With an empty list only the
                    // command is inserted and committed. A null list throws inside the loop and
                    // triggers the rollback.
                    param.ProtocoloID = pComando.ProtocoloID;
                    // stored procedure name
                    string sqlParam = "[dbo].[InserirParametro]";
                    // define stored procedure com params
                    SqlCommand insertParam = new SqlCommand(sqlParam, conn);
                    // Enlisted in the same transaction as the command insert.
                    insertParam.Transaction = transaction;
                    // Binds the stamped keys, then Nome as @nome, DefaultValue as
                    // @ValorPorDefeito, TipoDados as @TipoDado and Description as @descricao.
                    insertParam.Parameters.AddWithValue("@comandoID", DBNullValidator.DBNull(param.CommandoID));
                    insertParam.Parameters.AddWithValue("@protocoloID", DBNullValidator.DBNull(param.ProtocoloID));
                    insertParam.Parameters.AddWithValue("@nome", DBNullValidator.DBNull(param.Nome));
                    insertParam.Parameters.AddWithValue("@ValorPorDefeito", DBNullValidator.DBNull(param.DefaultValue));
                    insertParam.Parameters.AddWithValue("@TipoDado", DBNullValidator.DBNull(param.TipoDados));
                    insertParam.Parameters.AddWithValue("@descricao", DBNullValidator.DBNull(param.Description));
                    // Each parameter's return code must be 1. For example, with two parameters
                    // where the second returns 0, NotInsertedException for Parametro is thrown and
                    // the catch rolls back, so neither the command nor the first parameter
                    // remains.
                    insertParam.Parameters.Add("@retValue", SqlDbType.Int);
                    insertParam.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                    insertParam.CommandType = CommandType.StoredProcedure;
                    // execute stored procedure
                    insertParam.ExecuteNonQuery();
                    // Read the response
                    int retValueParam = (int)insertParam.Parameters["@retValue"].Value;
                    // check result
                    if (retValueParam != 1)
                        throw new NotInsertedException("Parametro");
                }
                //if OK commit transaction
                transaction.Commit();
                // log
                log.DebugFormat("Comando[{0}] InsertWithParameters succeded", pComando.Designacao);
            }
            catch (SqlException e)
            {
                //rollback transaction
                if (transaction != null)
                    transaction.Rollback();
                //raise DB exception
                throw new DBMessage(e.Number);
            }
            catch (Exception)
            {
                //rollback transaction
                if (transaction != null)
                    transaction.Rollback();
                //rerai exception
                throw;
            }
            finally // close connection 
                    { if (conn != null)
                            if (conn.State == ConnectionState.Open) conn.Close(); }
        }

        /// <summary>
        /// Retrive a collection of all Comando types items in the database by Protocolo
        /// </summary>
        /// <returns>A collection of IComando items</returns>
        public ArrayList GetComandosByProtocolo(int protocoloID)
        {
            // initalize connection
            SqlConnection conn = null;
            // define collection
            ArrayList mylist = new ArrayList();
            // Same read pattern as GetAllObjects, limited to rows whose protocoloID equals the
            // argument; an unknown protocol gives an empty list, not an error.
            try
            {
                // get connection
                try
                {
                    //get connection form manager
                    conn = DALConnectionManager.GetInstance().Connection;
                    // check connection status
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    // raise exception if problem
                    throw new CannotConnectException(e);
                }
                // define readre
                SqlCommand ReadCommand = new SqlCommand("select comandoID, protocoloID, tipocomandoID, designacao, nomeDisplay, comandoStr, exemplo from Comando WHERE protocoloID = @protocoloID", conn);
                // The protocol ID is sent as a parameter rather than concatenated into the SQL
                // text.
                ReadCommand.Parameters.AddWithValue("@protocoloID", protocoloID);
                SqlDataReader ResultRead = ReadCommand.ExecuteReader();
                SmartDataReader reader = new SmartDataReader(ResultRead);
                while (reader.Read())
                {
                    // Ordinals map to properties exactly as in GetAllObjects, matching the SELECT
                    // list order.
                    IComando item = new Comando();
                    item.CommandoID = reader.GetInt32(0);
                    item.ProtocoloID = reader.GetInt32(1);
                    item.TipoComando = reader.GetInt32(2);
                    item.Designacao = reader.GetString(3);
                    item.FriendlyName = reader.GetString(4);
                    item.CommandSTR = reader.GetString(5);
                    item.Example = reader.GetString(6);
                    // add item to collection
                    mylist.Add(item);
                }
                // Logs the number of commands found for this protocol.
                log.Debug(string.Format("Returning {0} Comandos", mylist.Count));
            }
            catch (SqlException e)
            {
                // SQL errors keep only their number in DBMessage.
                throw new DBMessage(e.Number);
            }
            catch (Exception)
            {
                // Non-SQL errors, including CannotConnectException, are rethrown as they are.
                throw;
            }
            finally
            {
                // close connection 
                if (conn != null)
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
            }
            // return item
            return mylist;
        }


        /// <summary>
        /// Retrive a collection of all Comando types items in the database by Protocolo and Tipo
        /// </summary>
        /// <returns>A collection of IComando items</returns>
        public ArrayList GetComandosByTipo(int protocoloID, TipoComandoEnum tipoComandoID)
        {
            // initalize connection
            SqlConnection conn = null;
            // define collection
            ArrayList mylist = new ArrayList();
            // Filters on both protocol and command type; no match returns an empty list.
            try
            {
                // get connection
                try
                {
                    //get connection form manager
                    conn = DALConnectionManager.GetInstance().Connection;
                    // check connection status
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    // raise exception if problem
                    throw new CannotConnectException(e);
                }
                // define readre
                SqlCommand ReadCommand = new SqlCommand("select comandoID, protocoloID, tipocomandoID, designacao, nomeDisplay, comandoStr, exemplo from Comando WHERE protocoloID = @protocoloID and tipoComandoID = @tipoComandoID", conn);
                ReadCommand.Parameters.AddWithValue("@protocoloID", protocoloID);
                // The enum argument is bound directly. Since tipocomandoID is read back as an int
                // into TipoComando, the enum's numeric values have to match the stored type IDs
                // for rows to match.
                ReadCommand.Parameters.AddWithValue("@tipoComandoID", tipoComandoID);
                SqlDataReader ResultRead = ReadCommand.ExecuteReader();
                SmartDataReader reader = new SmartDataReader(ResultRead);
                while (reader.Read())
                {
                    // Each row becomes a new Comando using the same ordinal mapping as the other
                    // readers.
                    IComando item = new Comando();
                    item.CommandoID = reader.GetInt32(0);
                    item.ProtocoloID = reader.GetInt32(1);
                    item.TipoComando = reader.GetInt32(2);
                    item.Designacao = reader.GetString(3);
                    item.FriendlyName = reader.GetString(4);
                    item.CommandSTR = reader.GetString(5);
                    item.Example = reader.GetString(6);
                    // add item to collection
                    mylist.Add(item);
                }
                // Logs the count of matching commands.
                log.Debug(string.Format("Returning {0} Comandos", mylist.Count));
            }
            catch (SqlException e)
            {
                // Only the SQL error number is passed on.
                throw new DBMessage(e.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // close connection 
                if (conn != null)
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
            }
            // return item
            return mylist;
        }

        /// <summary>
        /// Looks up one command by its protocol and command IDs and returns null when no row
        /// matches.
        /// </summary>
        public IComando GetComandoByID(int ComandoID, int ProtocoloID)
        {
            // initalize connection
            SqlConnection conn = null;
            // define collection
            IComando item = null;
            try
            {
                // get connection
                try
                {
                    //get connection form manager
                    conn = DALConnectionManager.GetInstance().Connection;
                    // check connection status
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    // raise exception if problem
                    throw new CannotConnectException(e);
                }
                // define readre
                SqlCommand ReadCommand = new SqlCommand("select comandoID, protocoloID, tipocomandoID, designacao, nomeDisplay, comandoStr, exemplo from Comando WHERE protocoloID = @protocoloID and ComandoID = @ComandoID", conn);
                // The protocol ID and command ID together form the lookup key, bound to the
                // placeholders in the query.
                ReadCommand.Parameters.AddWithValue("@protocoloID", ProtocoloID);
                ReadCommand.Parameters.AddWithValue("@ComandoID", ComandoID);
                SqlDataReader ResultRead = ReadCommand.ExecuteReader();
                SmartDataReader reader = new SmartDataReader(ResultRead);
                // Uses if rather than while, so at most one row is mapped and any further rows for
                // the same pair are ignored.
                if (reader.Read())
                {
                    item = new Comando();
                    item.CommandoID = reader.GetInt32(0);
                    item.ProtocoloID = reader.GetInt32(1);
                    item.TipoComando = reader.GetInt32(2);
                    item.Designacao = reader.GetString(3);
                    item.FriendlyName = reader.GetString(4);
                    item.CommandSTR = reader.GetString(5);
                    item.Example = reader.GetString(6);
                }
                // Logs the found command's FriendlyName or a not-found message, and callers must
                // check the result for null.
                if (item != null)
                    log.DebugFormat("Returning Comando {0}", item.FriendlyName);
                else
                    log.Debug("Comando not found");
            }
            catch (SqlException e)
            {
                // SQL errors during the lookup are reported by number only.
                throw new DBMessage(e.Number);
            }
            catch (Exception)
            {
                // Other exceptions propagate unchanged, and the finally block still closes the
                // connection.
                throw;
            }
            finally
            {
                // close connection 
                if (conn != null)
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
            }
            // return item
            return item;
        }
    }
}
