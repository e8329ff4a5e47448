/*
 * Maps ModoFuncionamento objects to and from the database. Insert, Update and Delete call stored
 * procedures with the wrapped object's Modo and PK_ID and require a return value of 1.
 * GetAllObjects and the two GetModoFuncionamentoByID overloads build ModoFuncionamento instances
 * from SELECT results. Each method fetches the shared connection from DALConnectionManager, opens
 * it when needed and closes it in finally. The two lookups differ only in taking an enum or an
 * int; the enum is cast to its underlying integer before it becomes the query parameter. Failures
 * to connect raise CannotConnectException, and server errors become DBMessage carrying the SQL
 * error number.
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
	/// Holds one IModoFuncionamento for the write methods; the read methods never touch it, so they
	/// work on any instance.
	/// </summary>
	public class DALModoFuncionamento : IDALModoFuncionamento, IDALStructure
	{
		private IModoFuncionamento pModoFuncionamento;
		private ISRLog log;
		
		/// <summary>
		/// Construction only sets the logger and the wrapped object; no database work happens here.
		/// </summary>
		public DALModoFuncionamento(SRODL.ClassDefinition.Provas.IModoFuncionamento pModoFun)
		{
		
			log = SRLogManager.GetCommonLogger();
			log.Debug("creating object DALModoFuncionamento");
			
            pModoFuncionamento = pModoFun;
		}
		
		#region IDALModoFuncionamento Members
		/// <summary>Insere no modelo de dados um novo objecto ModoFuncionamento
		/// </summary> 
		public void Insert()
		{
			log.DebugFormat("Initializing ModoFuncionamento Insert method [Valor={0}]", pModoFuncionamento.Modo);
			SqlConnection pConn = null;
				
			try
			{
				try 
				{
					// Getting and opening the connection both happen inside the wrapper, so a
					// failure here is reported as CannotConnectException rather than DBMessage.
					pConn = DALConnectionManager.GetInstance().Connection;
					if (pConn.State != System.Data.ConnectionState.Open)
						pConn.Open();
				}
				catch(Exception e)
				{
					throw new CannotConnectException(e);
				}

				string strInsertSQL = "[dbo].[InserirModoFuncionamento]";
				SqlCommand pInsertCmd = new SqlCommand(strInsertSQL, pConn);

				// --------------------------Parameters------------------------
				pInsertCmd.Parameters.AddWithValue("@modo", DBNullValidator.DBNull(pModoFuncionamento.Modo));
				// --------------------------------------------------------------------------------------
                
				// Return Value
				pInsertCmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
				// The Value of this return-value parameter is filled in only after the command has
				// executed.
				pInsertCmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;

				pInsertCmd.CommandType = System.Data.CommandType.StoredProcedure;
				
				//execute query
				pInsertCmd.ExecuteNonQuery();
				int intRetValue = -1;
				intRetValue = (int) pInsertCmd.Parameters["@retValue"].Value;
				// Any result other than 1, including 0, throws NotInsertedException, which the
				// general catch passes on unchanged.
				if (intRetValue != 1)
					throw new NotInsertedException("ModoFuncionamento");
				
				log.DebugFormat("ModoFuncionamento[{0}] insert succeded", pModoFuncionamento.Modo);
			}
			catch(SqlException e)
			{
				// Only the server error number goes into DBMessage; the message text and the
				// SqlException itself are not passed on.
				throw new DBMessage((e.Number));
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				// Closes the shared connection whether the insert succeeded or threw.
				if (pConn != null && pConn.State == System.Data.ConnectionState.Open)
					pConn.Close();
			}

			return;
		}
		
		/// <summary>
		/// Apaga no modelo de dados o objecto ModoFuncionamento identificado pelo campo PK_ID.
		/// </summary>
		/// <returns>void</returns>
		public void Delete()
		{
			log.DebugFormat("initializing ModoFuncionamento delete method [{0}]", pModoFuncionamento.Modo);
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
			
				string strDeleteSQL = "[dbo].[ApagarModoFuncionamento]";
				SqlCommand pDeleteCmd = new SqlCommand(strDeleteSQL, pConn);

				// --------------------------Parameters------------------------
				pDeleteCmd.Parameters.AddWithValue("@ID", DBNullValidator.DBNull(pModoFuncionamento.PK_ID));
				// --------------------------------------------------------------------------------------
			
				// Return Value
				pDeleteCmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
				pDeleteCmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;

				pDeleteCmd.CommandType = System.Data.CommandType.StoredProcedure;
				
				//execute query
				pDeleteCmd.ExecuteNonQuery();

				int intRetValue = -1;
				intRetValue = (int) pDeleteCmd.Parameters["@retValue"].Value;
                // A return of 1 means the row was deleted; any other value throws
                // NotDeletedException.
                if (intRetValue != 1)
                    throw new NotDeletedException("ModoFuncionamento");

                log.DebugFormat("ModoFuncionamento [{0}] delete succedded", pModoFuncionamento.Modo);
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
		/// Actualiza o objeto do tipo ModoFuncionamento por valores do próprio objecto identificado pelo campo PK_ID
		/// </summary>
		public void Update()
		{
			log.DebugFormat("Initializing ModoFuncionamento update method [{0}]", pModoFuncionamento.Modo);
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
				string strUpdateSQL = "[dbo].[ActualizarModoFuncionamento]";
				SqlCommand pUpdateCmd = new SqlCommand(strUpdateSQL, pConn);

				// --------------------------Parameters------------------------
				pUpdateCmd.Parameters.AddWithValue("@modoID", DBNullValidator.DBNull(pModoFuncionamento.PK_ID));
				pUpdateCmd.Parameters.AddWithValue("@modo", DBNullValidator.DBNull(pModoFuncionamento.Modo));
				// --------------------------------------------------------------------------------------

				// Return Value
				pUpdateCmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
				pUpdateCmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;

				pUpdateCmd.CommandType = System.Data.CommandType.StoredProcedure;
				
				//execute query
				pUpdateCmd.ExecuteNonQuery();
				int intRetValue = -1;
				intRetValue = (int) pUpdateCmd.Parameters["@retValue"].Value;
				// As in Insert and Delete, a return value other than 1 throws, here
				// NotUpdatedException.
				if (intRetValue != 1)
					throw new NotUpdatedException("ModoFuncionamento");

				log.DebugFormat("ModoFuncionamento[{0}] update succeded", pModoFuncionamento.Modo);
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
		/// Retorna os objectos ModoFuncionamento existentes no modelo de dados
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
				string strSelectSQL = "SELECT * FROM ModoFuncionamento";
				SqlCommand pSelectCmd = new SqlCommand( strSelectSQL, pConn);

				//execute query
				SqlDataReader pReader = pSelectCmd.ExecuteReader();
				SmartDataReader pSDR = new SmartDataReader(pReader);

				// Builds one object per row; an empty table yields an empty ArrayList, not null.
				while (pSDR.Read())
				{
					// Column 0 must hold an int and column 1 a string; a row (2, 'x') becomes
					// ModoFuncionamento(2, 'x').
					IModoFuncionamento m = new ModoFuncionamento(
						pSDR.GetInt32(0),
						pSDR.GetString(1)
						);
					arrlist.Add(m);
				}
				
				log.Debug(string.Format("Returning {0} ModoFuncionamento", arrlist.Count));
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

		public IModoFuncionamento GetModoFuncionamentoByID(ModoFuncionamentoEnum modoID)
		{
			SqlConnection pConn = null;	
			IModoFuncionamento m = null;
				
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

				// Names modoID and modo explicitly, so ordinals 0 and 1 match them whatever the
				// table's column order.
				string strSelectSQL = "SELECT modoID, modo FROM ModoFuncionamento where modoID = @ID";
				SqlCommand pSelectCmd = new SqlCommand(strSelectSQL, pConn);
				pSelectCmd.Parameters.AddWithValue("@ID", (int) modoID);
                
				//execute query
				SqlDataReader pReader = pSelectCmd.ExecuteReader();
				SmartDataReader pSDR = new SmartDataReader(pReader);

				// Only the first match is read; with no match, the method logs Not Found and
				// returns null.
				if (pSDR.Read())
				{
					m = new ModoFuncionamento(
						pSDR.GetInt32(0),
                        pSDR.GetString(1)
						);
					log.DebugFormat("Returning {0} ModoFuncionamento", m.Modo);
				}
				else
					log.Debug("ModoFuncionamento Not Found");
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
			
			return m;
		}

        /// <summary>
        /// The int overload runs the same query and handles the result the same way as the enum
        /// overload; a raw key of 3 returns the same row as the enum member whose underlying value
        /// is 3.
        /// </summary>
        public IModoFuncionamento GetModoFuncionamentoByID(int modoID)
        {
            SqlConnection pConn = null;
            IModoFuncionamento m = null;

            try
            {
                try
                {
                    pConn = DALConnectionManager.GetInstance().Connection;
                    if (pConn.State != System.Data.ConnectionState.Open)
                        pConn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                string strSelectSQL = "SELECT modoID, modo FROM ModoFuncionamento where modoID = @ID";
                SqlCommand pSelectCmd = new SqlCommand(strSelectSQL, pConn);
                // The key is bound as a parameter rather than concatenated into the SQL.
                pSelectCmd.Parameters.AddWithValue("@ID", modoID);

                //execute query
                SqlDataReader pReader = pSelectCmd.ExecuteReader();
                SmartDataReader pSDR = new SmartDataReader(pReader);

                if (pSDR.Read())
                {
                    m = new ModoFuncionamento(
                        pSDR.GetInt32(0),
                        pSDR.GetString(1)
                        );
                    log.DebugFormat("Returning {0} ModoFuncionamento", m.Modo);
                }
                else
                    log.Debug("ModoFuncionamento Not Found");
            }
            catch (SqlException e)
            {
                throw new DBMessage((e.Number));
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Closes the shared connection even when the lookup throws.
                if (pConn != null && pConn.State == System.Data.ConnectionState.Open)
                    pConn.Close();
            }

            return m;
        }
		#endregion
	}
}
