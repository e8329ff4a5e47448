/*
 * Writes one ConfigSBDetalhe record through three stored procedures and reads every row of the
 * table with a plain SELECT. The record is fixed when the object is built, and each write method
 * reads its properties at call time, so changes made to that object between calls are picked up.
 * Every method follows the same path: get the connection from DALConnectionManager, open it if
 * needed, run the command, check the outcome, and close the connection in finally. Failures leave
 * as CannotConnectException for connection problems, DBMessage built from the SQL error number, or
 * NotInserted/NotDeleted/NotUpdated exceptions when a procedure's return value is not 1.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using SafetyRally.Logger;
using TELNELIO.ConnectionHelper;
using TELNELIO.Utils;
using SRODL.ClassDefinition.Provas;
using SRODL.Exceptions.DAL;
using SRODL.Interfaces.Provas;

namespace TELNELIO.Provas
{



    /// <summary>
    /// Implements both IDALConfigSBDetalhe and IDALStructure. An instance works on the single
    /// record passed to its constructor, and no member replaces that reference afterwards.
    /// </summary>
    public class DALConfigSBDetalhe : IDALConfigSBDetalhe, IDALStructure
    {
        #region Private Data

        /// <summary>
        /// Only Insert, Update and Delete read this record to build their parameters. GetAllObjects
        /// never touches it, so any instance can list the table.
        /// </summary>
        private IConfigSBDetalhe pConfigSBDetalhe;


        /// <summary>
        /// Taken from SRLogManager in the constructor; every method writes Debug entries through
        /// it.
        /// </summary>
        private ISRLog log;

        #endregion


        #region Constructors

        /// <summary>
        /// Nothing is validated here. A null pConfig is stored as is and fails only later, with a
        /// NullReferenceException, when a write method reads its properties.
        /// </summary>
        public DALConfigSBDetalhe(IConfigSBDetalhe pConfig)
        {
            log = SRLogManager.GetCommonLogger();
            log.Debug("creating object DALConfigSBDetalhe");
            pConfigSBDetalhe = pConfig;
        }

        #endregion

        #region Insert, Delete e Update

        /// <summary>
        /// Calls InserirConfigSBDetalhe with all six record properties and treats a procedure
        /// return value of exactly 1 as success. For example, a return of 0 throws
        /// NotInsertedException after the procedure has already run.
        /// </summary>
        public void Insert()
        {
            log.Debug("Initializing DALConfigSBDetalhe Insert method");

            SqlConnection conn = null;
            try
            {
                // This inner try covers only getting and opening the connection. A SqlException
                // raised by Open therefore arrives as CannotConnectException, and the outer
                // handler does not turn it into DBMessage.
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    // Open is skipped when the connection is already open, because calling Open on
                    // an open SqlConnection throws InvalidOperationException.
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }
                /*Construcao da String de Sql para chamar o stored proc */
                /*Onda teremos o nome da tabela + 'Inserir + NomeTabela*/
                string sql = "[dbo].[InserirConfigSBDetalhe]";
                SqlCommand cmd = new SqlCommand(sql, conn);
                /*Construcao de parametros que a DB utilizar*/
                cmd.Parameters.AddWithValue("@DispositivoID", DBNullValidator.DBNull(pConfigSBDetalhe.DispositivoID));
                cmd.Parameters.AddWithValue("@ComandoID", DBNullValidator.DBNull(pConfigSBDetalhe.ComandoID));
                cmd.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(pConfigSBDetalhe.ProtocoloID));
                cmd.Parameters.AddWithValue("@ParametroID", DBNullValidator.DBNull(pConfigSBDetalhe.ParametroID));
                cmd.Parameters.AddWithValue("@ParamValue", DBNullValidator.DBNull(pConfigSBDetalhe.ParamValue));
                cmd.Parameters.AddWithValue("@observacoes", DBNullValidator.DBNull(pConfigSBDetalhe.Observacoes));

                /*Codigo para obter o return value do stored proc*/
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                // With ReturnValue direction, ADO.NET fills this parameter with the procedure's
                // RETURN status once execution ends. That status, not ExecuteNonQuery's row count,
                // decides success below.
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                /*Ajusta o cmd para usar o stored proc*/
                cmd.CommandType = CommandType.StoredProcedure;

                /*Execute o cmd e armasene os valores de retorno*/
                cmd.ExecuteNonQuery();

                int pRetorno = -1;
                // The -1 default is overwritten at once. The read has to come after
                // ExecuteNonQuery, since return parameters are filled only when the command
                // completes.
                pRetorno = (int)cmd.Parameters["@retValue"].Value;
                /*Processamento dos valores de retorno*/
                if (pRetorno != 1)
                {
                    throw new NotInsertedException("ConfigSBDetalhe");
                }
                log.DebugFormat("ConfigSBDetalhe[{0}] insert succeded", pConfigSBDetalhe.ParamValue);
            }
            catch (SqlException exc)
            {
                // DBMessage is built from exc.Number alone, so callers see the SQL Server error
                // number but not the message text.
                throw new DBMessage(exc.Number);
            }
            catch (Exception)
            {
                // Plain rethrow keeps the original stack, so CannotConnectException and
                // NotInsertedException from the try body reach the caller unchanged.
                throw;
            }
            finally
            {
                // Runs on success and on every failure path. The null check covers a failure
                // before conn was assigned. The connection is left closed after each call, and the
                // next call reopens it through the state check above.
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Sends only the four ID properties to ApagarConfigSBDetalhe; ParamValue and Observacoes
        /// are not passed. The log line reads pConfigSBDetalhe before the try, so a null record
        /// fails here before any connection is requested.
        /// </summary>
        public void Delete()
        {
            log.DebugFormat("initializing ConfigSBDetalhe delete method [{0}]", pConfigSBDetalhe.ParametroID);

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
                /*Construcao da String de Sql para chamar o stored proc */
                string sql = "[dbo].[ApagarConfigSBDetalhe]";
                SqlCommand cmd = new SqlCommand(sql, conn);
                /*Construcao de parametros que a DB utilizar*/
                cmd.Parameters.AddWithValue("@dispositivoID", DBNullValidator.DBNull(pConfigSBDetalhe.DispositivoID));
                cmd.Parameters.AddWithValue("@ComandoID", DBNullValidator.DBNull(pConfigSBDetalhe.ComandoID));
                cmd.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(pConfigSBDetalhe.ProtocoloID));
                cmd.Parameters.AddWithValue("@ParametroID", DBNullValidator.DBNull(pConfigSBDetalhe.ParametroID));

                /*Codigo para obter o return value do stored proc*/
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                /*Ajusta o cmd para usar o stored proc*/
                cmd.CommandType = CommandType.StoredProcedure;

                /*Execute o cmd e armasene os valores de retorno*/
                cmd.ExecuteNonQuery();

                int pRetorno = -1;
                pRetorno = (int)cmd.Parameters["@retValue"].Value;
                /*Processamento dos valores de retorno*/
                if (pRetorno != 1)
                {
                    // Any return value other than 1 raises NotDeletedException, even though the
                    // procedure has already executed.
                    throw new NotDeletedException("ConfigSBDetalhe");
                }
                log.DebugFormat("ConfigSBDetalhe [{0}] delete succedded", pConfigSBDetalhe.ParametroID);
            }
            catch (SqlException exc)
            {
                throw new DBMessage(exc.Number);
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

        /// <summary>
        /// Same flow as Insert but with ActualizarConfigSBDetalhe and all six properties. Which of
        /// them select the row and which are changed is decided inside the procedure.
        /// </summary>
        public void Update()
        {
            log.Debug("Initializing DALConfigSBDetalhe update method");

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
                /*Construcao da String de Sql para chamar o stored proc */
                string sql = "[dbo].[ActualizarConfigSBDetalhe]";
                SqlCommand cmd = new SqlCommand(sql, conn);
                /*Construcao de parametros que a DB utilizar*/
                cmd.Parameters.AddWithValue("@DispositivoID", DBNullValidator.DBNull(pConfigSBDetalhe.DispositivoID));
                cmd.Parameters.AddWithValue("@ComandoID", DBNullValidator.DBNull(pConfigSBDetalhe.ComandoID));
                cmd.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(pConfigSBDetalhe.ProtocoloID));
                cmd.Parameters.AddWithValue("@ParametroID", DBNullValidator.DBNull(pConfigSBDetalhe.ParametroID));
                cmd.Parameters.AddWithValue("@ParamValue", DBNullValidator.DBNull(pConfigSBDetalhe.ParamValue));
                cmd.Parameters.AddWithValue("@Observacoes", DBNullValidator.DBNull(pConfigSBDetalhe.Observacoes));


                /*Codigo para obter o return value do stored proc*/
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                /*Ajusta o cmd para usar o stored proc*/
                cmd.CommandType = CommandType.StoredProcedure;

                /*Execute o cmd e armasene os valores de retorno*/
                cmd.ExecuteNonQuery();

                int pRetorno = -1;
                pRetorno = (int)cmd.Parameters["@retValue"].Value;
                /*Processamento dos valores de retorno*/
                if (pRetorno != 1)
                {
                    throw new NotUpdatedException("ConfigSBDetalhe");
                }
                log.DebugFormat("ConfigSBDetalhe[{0}] update succeded", pConfigSBDetalhe.ParamValue);
            }
            catch (SqlException exc)
            {
                throw new DBMessage(exc.Number);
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


	/// <summary>
	/// Loads every row into an ArrayList of ConfigSBDetalhe objects. An empty table yields an empty
	/// list, and any error throws instead of returning a partial list.
	/// </summary>
	public ArrayList GetAllObjects ()
	{
		SqlConnection conn = null;
		ArrayList list = new ArrayList();
		try
		{
		try
		{
		conn = DALConnectionManager.GetInstance().Connection;
		if(conn.State!=ConnectionState.Open)
		{
			conn.Open();
		}
		}
		catch (Exception ex)
		{
		throw new CannotConnectException(ex);
		}
		// This column order is the contract for the positional reads below: indexes 0 to 3 are
		// read as Int32, and 4 and 5 as strings. Reordering or adding columns must be mirrored in
		// the reader calls.
		string sql = "SELECT dispositivoID, comandoId, protocoloID, parametroID, paramValue, obs FROM COnfigSBDetalhe";
		SqlCommand cmd = new SqlCommand(sql, conn);
		SqlDataReader DataReader = cmd.ExecuteReader();
		SmartDataReader reader = new SmartDataReader(DataReader);
		while(reader.Read())
		{
			// Values are passed to the constructor by position, so this argument order must match
			// ConfigSBDetalhe's constructor. The obs column fills the sixth argument.
			IConfigSBDetalhe obj = new ConfigSBDetalhe(
				reader.GetInt32(0),
				reader.GetInt32(1),
				reader.GetInt32(2),
				reader.GetInt32(3),
				reader.GetString(4),
				reader.GetString(5)
			);
			list.Add(obj);
		}
		log.Debug(String.Format("Returning {0} ConfigSB", list.Count));
		}
		catch(SqlException exc)
		{
		throw new DBMessage(exc.Number);
		}
		catch(Exception) 
		{ 
		throw;
		}
		finally
		{
		if(conn != null && conn.State == ConnectionState.Open) 
		{ 
		conn.Close(); 
		}  
		}
		// Reached only when no exception escaped. By this point finally has already closed the
		// connection.
		return list;
	}	 
	}
}
