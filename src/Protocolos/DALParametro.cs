using System.Collections;
using System.Data.SqlClient;
using System.Data;
using SRODL.ClassDefinition.Protocolos;
using SRODL.Interfaces.Protocolos;
using TELNELIO.Utils;
using SRODL.Exceptions.DAL;
using System;
using TELNELIO.ConnectionHelper;
using SafetyRally.Logger;

namespace TELNELIO.Protocolos {
    /// <summary>
    /// DataAccessLayer Definition for the Parametro Class
    /// </summary>
    public class DALParametro : IDALParametro, IDALStructure {
        /// <summary>
        /// pParametro is the item every write method reads. It is not checked here, so a null pcont
        /// fails at the first log call in Insert, Delete or Update.
        /// </summary>
        private IParametro pParametro = null;
        //logger
        ISRLog log = null;
        /// <summary>
        /// Intialize a new instance of the DALParametro clas with a especific domain class
        /// </summary>
        /// <param name="pcont">Instance of the Parametro class</param>
        public DALParametro(IParametro pcont) {
            // get a new logger
            log = SRLogManager.GetCommonLogger();
            log.Debug("creating object DALParametro");
            //set domain classe value
            pParametro = pcont;
        }
        /// <summary>
        /// Inserts an item in the database based on a specific domain IParametro item
        /// </summary>
        public void Insert() {
            // Log
            log.DebugFormat("initializing Parametro insert method [Valor={0}]", pParametro.Nome);
            // initalize connection
            SqlConnection conn = null;
            // This insert runs on its own, without a transaction. Inserts made together with a new
            // Comando go through DALComando.InsertWithParameters instead.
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
                string sql = "[dbo].[InserirParametro]";
                // define stored procedure com params
                SqlCommand InsertCommand = new SqlCommand(sql, conn);
                // CommandoID and ProtocoloID must already be set by the caller. Unlike
                // InsertWithParameters, nothing fills them in here.
                InsertCommand.Parameters.AddWithValue("@comandoID", DBNullValidator.DBNull(pParametro.CommandoID));
                InsertCommand.Parameters.AddWithValue("@protocoloID", DBNullValidator.DBNull(pParametro.ProtocoloID));
                InsertCommand.Parameters.AddWithValue("@Nome", DBNullValidator.DBNull(pParametro.Nome));
                InsertCommand.Parameters.AddWithValue("@valorPorDefeito", DBNullValidator.DBNull(pParametro.DefaultValue));
                InsertCommand.Parameters.AddWithValue("@TipoDado", DBNullValidator.DBNull(pParametro.TipoDados));
                InsertCommand.Parameters.AddWithValue("@Descricao", DBNullValidator.DBNull(pParametro.Description));
                // No ID is read back. pParametro.ParameterID keeps whatever value it had before
                // the insert.
                InsertCommand.Parameters.Add("@retValue", SqlDbType.Int);
                InsertCommand.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                InsertCommand.CommandType = CommandType.StoredProcedure;
                // execute stored procedure
                InsertCommand.ExecuteNonQuery();
                // Read the response
                int retValue = -1;
                // 1 is the only success value. Anything else becomes NotInsertedException, which
                // the general handler rethrows unchanged.
                retValue = (int)InsertCommand.Parameters["@retValue"].Value;
                // check result
                if (retValue != 1)
                    throw new NotInsertedException("Parametro");
                // log
                log.DebugFormat("Parametro[{0}] insert succeded", pParametro.Nome);
            } catch (SqlException e) {
                // Only the SQL Server error number survives in DBMessage.
                throw new DBMessage(e.Number);
            } catch (Exception) {
                throw;
            } finally {
                // close connection 
                if (conn != null)
                    if (conn.State == ConnectionState.Open) 
                        conn.Close();
            }
        }
        /// <summary>
        /// Deletes an item in the database based on a specific domain IParametro item
        /// </summary>
        public void Delete() {
            // Log
            log.DebugFormat("Initializing Parametro delete method [{0}]", pParametro.Nome);
            // initalize connection
            SqlConnection conn = null;
            // The finally block closes the connection whenever it is open on exit, including after
            // a failure.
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
                string sql = "[dbo].[ApagarParametro]";
                // define stored procedure com params
                SqlCommand DeleteCommand = new SqlCommand(sql, conn);
                // A parametro is identified by the triple parametroID, comandoID and protocoloID.
                // All three must be set on pParametro.
                DeleteCommand.Parameters.AddWithValue("@parametroID", DBNullValidator.DBNull(pParametro.ParameterID));
                DeleteCommand.Parameters.AddWithValue("@comandoID", DBNullValidator.DBNull(pParametro.CommandoID));
                DeleteCommand.Parameters.AddWithValue("@protocoloID", DBNullValidator.DBNull(pParametro.ProtocoloID));
                DeleteCommand.Parameters.Add("@retValue", SqlDbType.Int);
                DeleteCommand.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                DeleteCommand.CommandType = CommandType.StoredProcedure;
                // execute stored procedure
                DeleteCommand.ExecuteNonQuery();
                // Read the response
                int retValue = -1;
                // Any RETURN value other than 1 becomes NotDeletedException.
                retValue = (int)DeleteCommand.Parameters["@retValue"].Value;
                // check result
                if (retValue != 1)
                    throw new NotDeletedException("Parametro");
                // log
                log.DebugFormat("Parametro[{0}] delete succeded", pParametro.Nome);
            } catch (SqlException e) {
                throw new DBMessage(e.Number);
            } catch (Exception) {
                throw;
            } finally {
                // close connection 
                if (conn != null)
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
            }
        }
        /// <summary>
        /// Updates an item in the database based on a specific domain IParametro item
        /// </summary>
        public void Update() {
            // Log
            log.DebugFormat("Initializing Parametro update method [{0}]", pParametro.Nome);
            // initalize connection
            SqlConnection conn = null;
            // Same connection and exception handling as Delete.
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
                string sql = "[dbo].[ActualizarParametro]";
                // define stored procedure com params
                SqlCommand UpdateCommand = new SqlCommand(sql, conn);
                // The first three values locate the row. The remaining four are sent as its new
                // contents.
                UpdateCommand.Parameters.AddWithValue("@parametroID", DBNullValidator.DBNull(pParametro.ParameterID));
                UpdateCommand.Parameters.AddWithValue("@comandoID", DBNullValidator.DBNull(pParametro.CommandoID));
                UpdateCommand.Parameters.AddWithValue("@protocoloID", DBNullValidator.DBNull(pParametro.ProtocoloID));
                UpdateCommand.Parameters.AddWithValue("@nome", DBNullValidator.DBNull(pParametro.Nome));
                UpdateCommand.Parameters.AddWithValue("@valorPorDefeito", DBNullValidator.DBNull(pParametro.DefaultValue));
                UpdateCommand.Parameters.AddWithValue("@TipoDado", DBNullValidator.DBNull(pParametro.TipoDados));
                UpdateCommand.Parameters.AddWithValue("@Descricao", DBNullValidator.DBNull(pParametro.Description));
                UpdateCommand.Parameters.Add("@retValue", SqlDbType.Int);
                UpdateCommand.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                UpdateCommand.CommandType = CommandType.StoredProcedure;
                // execute stored procedure
                UpdateCommand.ExecuteNonQuery();
                // Read the response
                int retValue = -1;
                // Any RETURN value other than 1 becomes NotUpdatedException.
                retValue = (int)UpdateCommand.Parameters["@retValue"].Value;
                // check result
                if (retValue != 1)
                    throw new NotUpdatedException("Parametro");
                // log
                log.DebugFormat("Parametro[{0}] update succeded", pParametro.Nome);
            } catch (SqlException e) {
                throw new DBMessage(e.Number);
            } catch (Exception) {
                throw;
            } finally {
                // close connection 
                if (conn != null)
                    if (conn.State == ConnectionState.Open) 
                        conn.Close();
            }
        }
        /// <summary>
        /// Retrieve a collection of all Parametro toned item in the database
        /// </summary>
        /// <returns>A collection of IParametro items</returns>
        public ArrayList GetAllObjects() {
            // initalize connection
            SqlConnection conn = null;
            // define collection
            ArrayList mylist = new ArrayList();
            // The result is an empty list when the table has no rows. Failures throw instead of
            // returning a partial list.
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
                SqlCommand ReadCommand = new SqlCommand("select parametroID, comandoID, protocoloID, nome, valorPorDefeito, tipoDado, descricao from Parametro", conn);
                // The reads below rely on the select list order. Column 5, tipoDado, is read as
                // Int32 while the other non-ID columns are read as strings.
                SqlDataReader ResultRead = ReadCommand.ExecuteReader();
                SmartDataReader reader = new SmartDataReader(ResultRead);
                while (reader.Read()) {
                    // The ArrayList holds IParametro items, so callers must cast each element.
                    IParametro item = new Parametro();
                    item.ParameterID = reader.GetInt32(0);
                    item.CommandoID = reader.GetInt32(1);
                    item.ProtocoloID = reader.GetInt32(2);
                    item.Nome = reader.GetString(3);
                    item.DefaultValue = reader.GetString(4);
                    item.TipoDados = reader.GetInt32(5);
                    item.Description = reader.GetString(6);
                    // add item to collection
                    mylist.Add(item);
                }
                log.Debug(string.Format("Returning {0} Parametros", mylist.Count));
            } catch (SqlException e) {
                throw new DBMessage(e.Number);
            } catch (Exception) {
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
        /*******************************************************************
         * Custom Code
         * *****************************************************************/
        /// <summary>
        /// Retrive a collection of all Parameter types items in the database by Comando
        /// </summary>
        /// <returns>A collection of IParameter items</returns>
        public ArrayList GetParametrosByComando(int protocoloID, int comandoID)
        {
            // initalize connection
            SqlConnection conn = null;
            // define collection
            ArrayList mylist = new ArrayList();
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
                SqlCommand ReadCommand = new SqlCommand("select parametroID, comandoID, protocoloID, nome, valorPorDefeito, tipoDado, descricao from Parametro where comandoID = @comandoID and protocoloID = @protocoloID", conn);
                // Parameters are bound by name, so adding comandoID before protocoloID, against
                // the method's argument order, does not matter.
                ReadCommand.Parameters.AddWithValue("@comandoID", comandoID);
                ReadCommand.Parameters.AddWithValue("@protocoloID", protocoloID);
                SqlDataReader ResultRead = ReadCommand.ExecuteReader();
                SmartDataReader reader = new SmartDataReader(ResultRead);
                while (reader.Read())
                {
                    IParametro item = new Parametro();
                    item.ParameterID = reader.GetInt32(0);
                    item.CommandoID = reader.GetInt32(1);
                    item.ProtocoloID = reader.GetInt32(2);
                    item.Nome = reader.GetString(3);
                    item.DefaultValue = reader.GetString(4);
                    item.TipoDados = reader.GetInt32(5);
                    item.Description = reader.GetString(6);
                    // add item to collection
                    mylist.Add(item);
                }
                // An unknown comando or protocolo gives an empty list, not null.
                log.Debug(string.Format("Returning {0} Parametros", mylist.Count));
            }
            catch (SqlException e)
            {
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
        /// Retrieve a Parameter based n Id
        /// </summary>
        /// <param name="ProtocoloID"></param>
        /// <param name="ComandoID"></param>
        /// <param name="ParametroID"></param>
        /// <returns>Parameter item</returns>
        public IParametro GetParametroByID(int ProtocoloID, int ComandoID, int ParametroID)
        {
            // initalize connection
            SqlConnection conn = null;
            // define collection
            IParametro item = null;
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
                SqlCommand ReadCommand = new SqlCommand("select parametroID, comandoID, protocoloID, nome, valorPorDefeito, tipoDado, descricao from Parametro where comandoID = @comandoID and protocoloID = @protocoloID and parametroid = @ParametroID", conn);
                // The argument order here is ProtocoloID, ComandoID, ParametroID, unlike
                // DALComando.GetComandoByID, which takes ComandoID first.
                ReadCommand.Parameters.AddWithValue("@ComandoID", ComandoID);
                ReadCommand.Parameters.AddWithValue("@ProtocoloID", ProtocoloID);
                ReadCommand.Parameters.AddWithValue("@ParametroID", ParametroID);
                SqlDataReader ResultRead = ReadCommand.ExecuteReader();
                SmartDataReader reader = new SmartDataReader(ResultRead);
                // Only the first matching row is read. item stays null when nothing matches, and
                // null is returned.
                if (reader.Read())
                {
                    item = new Parametro();
                    item.ParameterID = reader.GetInt32(0);
                    item.CommandoID = reader.GetInt32(1);
                    item.ProtocoloID = reader.GetInt32(2);
                    item.Nome = reader.GetString(3);
                    item.DefaultValue = reader.GetString(4);
                    item.TipoDados = reader.GetInt32(5);
                    item.Description = reader.GetString(6);
                }
                if (item != null)
                    log.Debug("Returning Parametro");
                else
                    log.Debug("No Parametros found");
            }
            catch (SqlException e)
            {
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
            return item;
        }
    }
}
