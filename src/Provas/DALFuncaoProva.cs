/*
 * Stores and reads FuncaoProva records, each made of three integer IDs: PessoaID, FuncaoID and
 * ProvaID. Insert, Delete and Update send those same three properties of the record given to the
 * constructor to a stored procedure, and succeed only when it returns 1. Two read methods run
 * SELECT text, one for all rows and one filtered by prova. Both build FuncaoProva objects from the
 * three columns by position and collect them in an ArrayList. Every method gets its connection
 * from DALConnectionManager, opens it only when needed, closes it in finally, and maps
 * SqlException to DBMessage with the error number.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using TELNELIO.ConnectionHelper;
using TELNELIO.Utils;
using SRODL.ClassDefinition.Provas;
using SRODL.Exceptions.DAL;
using SRODL.Interfaces.Provas;
using SafetyRally.Logger;


namespace TELNELIO.Provas
{



    /// <summary>
    /// An instance works on the one record passed in. The two list methods ignore that record and
    /// can run on any instance.
    /// </summary>
    public class DALFuncaoProva : IDALFuncaoProva, IDALStructure
    {
        #region Private Data

        /// <summary>
        /// Read by the three write methods when they build parameters, and never reassigned after
        /// construction.
        /// </summary>
        private IFuncaoProva pFuncao;

        private ISRLog log;

        #endregion


        #region Constructors

        /// <summary>
        /// No null check here. With a null record, Insert, Delete and Update throw
        /// NullReferenceException from their first log line, before any connection is requested.
        /// </summary>
        public DALFuncaoProva(IFuncaoProva pFunca)
        {
            log = SRLogManager.GetCommonLogger();
            log.Debug("creating object DALFuncaoProva");
            pFuncao = pFunca;
        }

        #endregion

        #region Insert, Delete e Update

        /// <summary>
        /// Passes PessoaID, FuncaoID and ProvaID to InserirFuncaoProva. A RETURN value of 1 is
        /// success; anything else, such as 0 or -1, throws NotInsertedException after the procedure
        /// has run.
        /// </summary>
        public void Insert()
        {
            log.DebugFormat("Initializing FuncaoProva Insert method [Valor={0}]", pFuncao.FuncaoID);

            SqlConnection conn = null;
            try
            {
                // Connection failures, including a SqlException from Open, are wrapped in
                // CannotConnectException here. The outer SqlException handler therefore only sees
                // errors from the command itself.
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                    {
                        // Skipped when the connection is already open, because Open on an open
                        // SqlConnection throws InvalidOperationException.
                        conn.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }
                /*Construcao da String de Sql para chamar o stored proc */
                /*Onda teremos o nome da tabela + 'Inserir + NomeTabela*/
                string sql = "[dbo].[InserirFuncaoProva]";
                SqlCommand cmd = new SqlCommand(sql, conn);
                /*Construcao de parametros que a DB utilizar*/
                cmd.Parameters.AddWithValue("@pessoaID", DBNullValidator.DBNull(pFuncao.PessoaID));
                cmd.Parameters.AddWithValue("@funcaoID", DBNullValidator.DBNull(pFuncao.FuncaoID));
                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pFuncao.ProvaID));

                /*Codigo para obter o return value do stored proc*/
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                // ReturnValue direction captures the procedure's RETURN status, which is what the
                // check below tests, rather than the affected-row count.
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                /*Ajusta o cmd para usar o stored proc*/
                cmd.CommandType = CommandType.StoredProcedure;

                /*Execute o cmd e armasene os valores de retorno*/
                cmd.ExecuteNonQuery();

                int pRetorno = -1;
                // Read after ExecuteNonQuery, the point at which ADO.NET fills return parameters.
                // The -1 assigned just above is never used.
                pRetorno = (int)cmd.Parameters["@retValue"].Value;
                /*Processamento dos valores de retorno*/
                if (pRetorno != 1)
                {
                    throw new NotInsertedException("FuncaoProva");
                }
                log.DebugFormat("FuncaoProva[{0}] insert succeded", pFuncao.FuncaoID);
            }
            catch (SqlException exc)
            {
                // DBMessage receives only the SQL error number, so the caller's handling depends
                // on that number alone.
                throw new DBMessage(exc.Number);
            }
            catch (Exception)
            {
                // Plain rethrow keeps the stack trace and lets CannotConnectException and
                // NotInsertedException pass through as they are.
                throw;
            }
            finally
            {
                // The null check covers a failure inside GetInstance before conn was assigned. An
                // open connection is closed whether the call succeeded or not.
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Sends the same three IDs as Insert to ApagarFuncaoProva. A return other than 1 throws
        /// NotDeletedException.
        /// </summary>
        public void Delete()
        {
            log.DebugFormat("initializing FuncaoProva delete method [{0}]", pFuncao.FuncaoID);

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
                string sql = "[dbo].[ApagarFuncaoProva]";
                SqlCommand cmd = new SqlCommand(sql, conn);
                /*Construcao de parametros que a DB utilizar*/
                cmd.Parameters.AddWithValue("@pessoaID", DBNullValidator.DBNull(pFuncao.PessoaID));
                cmd.Parameters.AddWithValue("@funcaoID", DBNullValidator.DBNull(pFuncao.FuncaoID));
                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pFuncao.ProvaID));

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
                    throw new NotDeletedException("FuncaoProva");
                }
                log.DebugFormat("FuncaoProva [{0}] delete succedded", pFuncao.FuncaoID);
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
        /// Sends the same three parameters as Insert and Delete, and no other record property. What
        /// the update changes is decided inside ActualizarFuncaoProva.
        /// </summary>
        public void Update()
        {
            log.DebugFormat("Initializing FuncaoProva update method [{0}]", pFuncao.FuncaoID);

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
                string sql = "[dbo].[ActualizarFuncaoProva]";
                SqlCommand cmd = new SqlCommand(sql, conn);
                /*Construcao de parametros que a DB utilizar*/
                cmd.Parameters.AddWithValue("@pessoaID", DBNullValidator.DBNull(pFuncao.PessoaID));
                cmd.Parameters.AddWithValue("@funcaoID", DBNullValidator.DBNull(pFuncao.FuncaoID));
                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pFuncao.ProvaID));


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
                    throw new NotUpdatedException("FuncaoProva");
                }
                log.DebugFormat("FuncaoProva[{0}] update succeded", pFuncao.FuncaoID);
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
	/// Returns every row as FuncaoProva objects in an ArrayList. With no rows the list is empty,
	/// and on any error an exception is thrown instead of a partial list.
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
		string sql = "SELECT pessoaID, funcaoID, provaID FROM FuncaoProva";
		SqlCommand cmd = new SqlCommand(sql, conn);
		SqlDataReader DataReader = cmd.ExecuteReader();
		SmartDataReader reader = new SmartDataReader(DataReader);
		while(reader.Read())
		{
			// Columns are read by index, so the SELECT order pessoaID, funcaoID, provaID must stay
			// aligned with the FuncaoProva constructor's parameter order. GetInt32 expects integer
			// columns.
			IFuncaoProva obj = new FuncaoProva(
				reader.GetInt32(0),
				reader.GetInt32(1),
				reader.GetInt32(2)
			);
			list.Add(obj);
		}
		log.Debug(String.Format("Returning {0} FuncaoProva", list.Count));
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
		return list;
	}	 



	/// <summary>
	/// Same read path as GetAllObjects but limited to one prova. For example, provaID 7 returns
	/// only rows whose ProvaID is 7, or an empty list when there are none.
	/// </summary>
	public ArrayList GetFuncaoProvaByProvaID (Int32 provaID)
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
        // provaID is bound through the @ID parameter rather than placed in the SQL text, so the
        // statement text stays the same for every value.
        string sql = "SELECT pessoaID, funcaoID, provaID FROM FuncaoProva where ProvaID = @ID";
        SqlCommand cmd = new SqlCommand(sql,conn);
        // AddWithValue infers the SQL type from the Int32 argument, so @ID is sent as int.
        cmd.Parameters.AddWithValue("@ID", provaID);
		SqlDataReader DataReader = cmd.ExecuteReader();
		SmartDataReader reader = new SmartDataReader(DataReader);
		while(reader.Read())
		{
			IFuncaoProva obj = new FuncaoProva(
				reader.GetInt32(0),
				reader.GetInt32(1),
				reader.GetInt32(2)
			);
			list.Add(obj);
		}
		log.Debug(String.Format("Returning {0} FuncaoProva", list.Count));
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
		// Returned only after the reader loop finished without an exception. The connection has
		// already been closed by finally.
		return list;
	}	 
	}
}
