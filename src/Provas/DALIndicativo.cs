/*
 * Maps Indicativo objects to and from the database. Insert, Update and Delete each send the
 * wrapped object's fields to a stored procedure and accept only a return value of 1. GetAllObjects
 * and GetIndicativoByID run plain SELECT queries and build new Indicativo instances from column
 * positions. Every method takes the connection from the DALConnectionManager singleton, opens it
 * if needed and closes it in a finally block, so no connection stays open between calls.
 * Connection failures surface as CannotConnectException, other SqlExceptions become DBMessage
 * carrying the server error number, and everything else propagates unchanged.
 */
using System;
using System.Data.SqlClient;
using System.Collections;

using TELNELIO.ConnectionHelper;
using TELNELIO.Utils;

using SRODL.Enums;
using SRODL.Interfaces;
using SRODL.Interfaces.Provas;
using SRODL.Exceptions.DAL;
using SRODL.ClassDefinition.Provas;

using SafetyRally.Logger;

namespace TELNELIO.Provas
{
	/// <summary>
	/// Wraps one IIndicativo given at construction; only the write methods use it, while the two
	/// read methods ignore it and return fresh instances.
	/// </summary>
	public class DALIndicativo : IDALIndicativo, IDALStructure
	{
		/// <summary>
		/// Supplies Codigo, Pais and PK_ID to the procedure parameters; if it is null, the first
		/// write method throws NullReferenceException at its opening log line.
		/// </summary>
		private IIndicativo pIndicativo;
		private ISRLog log;
		
		/// <summary>
		/// Only stores the logger and the object; no database work happens until a method is
		/// called.
		/// </summary>
		public DALIndicativo(SRODL.ClassDefinition.Provas.IIndicativo pInd)
		{
		
			log = SRLogManager.GetCommonLogger();
			log.Debug("creating object DALIndicativo");
			
			pIndicativo = pInd;
		}
		
		#region IDALIndicativo Members
		/// <summary>Insere no modelo de dados um novo objecto Indicativo
		/// </summary> 
		public void Insert()
		{
			log.DebugFormat("Initializing Indicativo Insert method [Valor={0}]", pIndicativo.Codigo);
			SqlConnection pConn = null;
				
			try
			{
				// The inner try wraps any failure to get or open the connection, SqlException
				// included, in CannotConnectException, so connection problems never reach the
				// DBMessage handler below.
				try 
				{
					// The connection is shared through the singleton, so it is opened only when it
					// is not already open.
					pConn = DALConnectionManager.GetInstance().Connection;
					if (pConn.State != System.Data.ConnectionState.Open)
						pConn.Open();
				}
				catch(Exception e)
				{
					throw new CannotConnectException(e);
				}

				// This is the name of a stored procedure, not SQL text; CommandType is set to
				// StoredProcedure before execution so the server treats it as one.
				string strInsertSQL = "[dbo].[InserirIndicativo]";
				SqlCommand pInsertCmd = new SqlCommand(strInsertSQL, pConn);

				// --------------------------Parameters------------------------
				pInsertCmd.Parameters.AddWithValue("@indicativo", DBNullValidator.DBNull(pIndicativo.Codigo));
				pInsertCmd.Parameters.AddWithValue("@pais", DBNullValidator.DBNull(pIndicativo.Pais));
				// --------------------------------------------------------------------------------------
                
				// Return Value
				pInsertCmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
				// Binds the procedure's RETURN value, which is read after ExecuteNonQuery; the
				// affected-row count that ExecuteNonQuery returns is not used.
				pInsertCmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;

				pInsertCmd.CommandType = System.Data.CommandType.StoredProcedure;
				
				//execute query
				pInsertCmd.ExecuteNonQuery();
				int intRetValue = -1;
				intRetValue = (int) pInsertCmd.Parameters["@retValue"].Value;
				// Only exactly 1 counts as success; a result of 0 or -1 from the procedure throws
				// NotInsertedException, which the general catch rethrows unchanged.
				if (intRetValue != 1)
					throw new NotInsertedException("Indicativo");
				
				log.DebugFormat("Indicativo[{0}] insert succeded", pIndicativo.Codigo);
			}
			catch(SqlException e)
			{
				// SqlException is sealed, so none of the DAL exceptions thrown above match this
				// clause; only server errors raised during execution are converted, and only their
				// error number is kept.
				throw new DBMessage((e.Number));
			}
			catch (Exception)
			{
				// Rethrowing with a bare throw keeps the original stack trace, so
				// CannotConnectException and the Not*Exception types reach the caller as they are.
				throw;
			}
			finally
			{
				// Runs after success or failure; pConn is null only when fetching the connection
				// itself failed.
				if (pConn != null && pConn.State == System.Data.ConnectionState.Open)
					pConn.Close();
			}

			return;
		}
		
		/// <summary>
		/// Apaga no modelo de dados o objecto Indicativo identificado pelo campo PK_ID.
		/// </summary>
		/// <returns>void</returns>
		public void Delete()
		{
			log.DebugFormat("initializing Indicativo delete method [{0}]", pIndicativo.Codigo);
            SqlConnection pConn = null;
				
			try
			{
				try 
				{
					pConn = DALConnectionManager.GetInstance().Connection;
					if (pConn.State != System.Data.ConnectionState.Open)
						pConn.Open();
				}
				catch(Exception e)
				{
					throw new CannotConnectException(e);
				}
			
				string strDeleteSQL = "[dbo].[ApagarIndicativo]";
				SqlCommand pDeleteCmd = new SqlCommand(strDeleteSQL, pConn);

				// --------------------------Parameters------------------------
				pDeleteCmd.Parameters.AddWithValue("@ID", DBNullValidator.DBNull(pIndicativo.PK_ID));
				// --------------------------------------------------------------------------------------
			
				// Return Value
				pDeleteCmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
				pDeleteCmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;

				pDeleteCmd.CommandType = System.Data.CommandType.StoredProcedure;
				
				//execute query
				pDeleteCmd.ExecuteNonQuery();

				int intRetValue = -1;
				intRetValue = (int) pDeleteCmd.Parameters["@retValue"].Value;
                // As with Insert, any return value other than 1 throws NotDeletedException.
                if (intRetValue != 1)
                    throw new NotDeletedException("Indicativo");

                log.DebugFormat("Indicativo [{0}] delete succedded", pIndicativo.Codigo);
			}
			catch(SqlException e)
			{
				throw new DBMessage((e.Number));
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				if (pConn != null && pConn.State == System.Data.ConnectionState.Open)
					pConn.Close();
			}

			return;
		}

		/// <summary>
		/// Actualiza o objeto do tipo Indicativo por valores do próprio objecto identificado pelo campo PK_ID
		/// </summary>
		public void Update()
		{
			log.DebugFormat("Initializing Indicativo update method [{0}]", pIndicativo.Codigo);
			SqlConnection pConn = null;
				
			try
			{
				try 
				{
					pConn = DALConnectionManager.GetInstance().Connection;
					if (pConn.State != System.Data.ConnectionState.Open)
						pConn.Open();
				}
				catch(Exception e)
				{
					throw new CannotConnectException(e);
				}
				string strUpdateSQL = "[dbo].[ActualizarIndicativo]";
				SqlCommand pUpdateCmd = new SqlCommand(strUpdateSQL, pConn);

				// --------------------------Parameters------------------------
				pUpdateCmd.Parameters.AddWithValue("@indicativoID", DBNullValidator.DBNull(pIndicativo.PK_ID));
				pUpdateCmd.Parameters.AddWithValue("@indicativo", DBNullValidator.DBNull(pIndicativo.Codigo));
				pUpdateCmd.Parameters.AddWithValue("@pais", DBNullValidator.DBNull(pIndicativo.Pais));
				// --------------------------------------------------------------------------------------

				// Return Value
				pUpdateCmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
				pUpdateCmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;

				pUpdateCmd.CommandType = System.Data.CommandType.StoredProcedure;
				
				//execute query
				pUpdateCmd.ExecuteNonQuery();
				int intRetValue = -1;
				intRetValue = (int) pUpdateCmd.Parameters["@retValue"].Value;
				if (intRetValue != 1)
					throw new NotUpdatedException("Indicativo");

				log.DebugFormat("Indicativo[{0}] update succeded", pIndicativo.Codigo);
			}
			catch(SqlException e)
			{
				throw new DBMessage((e.Number));
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				if (pConn != null && pConn.State == System.Data.ConnectionState.Open)
					pConn.Close();
			}
		}


		/// <summary>
		/// Retorna os objectos Indicativo existentes no modelo de dados
		/// </summary>
		public ArrayList GetAllObjects()
		{
			SqlConnection pConn = null;

			ArrayList arrlist = new ArrayList();
				
			try
			{
				try 
				{
					pConn = DALConnectionManager.GetInstance().Connection;
					if (pConn.State != System.Data.ConnectionState.Open)
						pConn.Open();
				}
				catch(Exception e)
				{
					throw new CannotConnectException(e);
				}

				//full query (select all data from table)
				string strSelectSQL = "SELECT * FROM Indicativo";
				SqlCommand pSelectCmd = new SqlCommand( strSelectSQL, pConn);

				//execute query
				SqlDataReader pReader = pSelectCmd.ExecuteReader();
				SmartDataReader pSDR = new SmartDataReader(pReader);

				// Builds one Indicativo per row; an empty table gives an empty list, not null.
				while (pSDR.Read())
				{
					// Ordinal 0 is read as an int and ordinals 1 and 2 as strings, passed to the
					// constructor in that order; a row (7, 'a', 'b') becomes Indicativo(7, 'a',
					// 'b').
					IIndicativo i = new Indicativo(
						pSDR.GetInt32(0),
						pSDR.GetString(1),
						pSDR.GetString(2)
						);
					arrlist.Add(i);
				}
				
				log.Debug(string.Format("Returning {0} Indicativo", arrlist.Count));
			}
			catch(SqlException e)
			{
				throw new DBMessage((e.Number));
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				if (pConn != null && pConn.State == System.Data.ConnectionState.Open)
					pConn.Close();
			}	
			
			return arrlist;
		}

		public IIndicativo GetIndicativoByID(int indicativoID)
		{
			SqlConnection pConn = null;	
			IIndicativo i = null;
				
			try
			{
				try 
				{
					pConn = DALConnectionManager.GetInstance().Connection;
					if (pConn.State != System.Data.ConnectionState.Open)
						pConn.Open();
				}
				catch(Exception e)
				{
					throw new CannotConnectException(e);
				}

				// The ID travels as a parameter rather than being concatenated into the SQL text.
				string strSelectSQL = "SELECT * FROM Indicativo where indicativoID = @ID";
				SqlCommand pSelectCmd = new SqlCommand( strSelectSQL, pConn);

				// --------------------------Parameters------------------------
				pSelectCmd.Parameters.AddWithValue("@ID", indicativoID);
				// --------------------------------------------------------------------------------------

				//execute query
				SqlDataReader pReader = pSelectCmd.ExecuteReader();
				SmartDataReader pSDR = new SmartDataReader(pReader);

				// Only the first row is read; if nothing matches, i stays null and null is
				// returned without an exception.
				if (pSDR.Read())
				{
					 i = new Indicativo(
						pSDR.GetInt32(0),
						pSDR.GetString(1),
						pSDR.GetString(2)
						);
				}
				
				if (i != null)
					log.Debug(string.Format("Returning {0} Indicativo", i.Codigo));
			}
			catch(SqlException e)
			{
				throw new DBMessage((e.Number));
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				if (pConn != null && pConn.State == System.Data.ConnectionState.Open)
					pConn.Close();
			}	
			
			return i;
		}
		#endregion
	}
}
