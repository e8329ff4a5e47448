/*
 * Reads and writes protocol records. The wrapped IProtocolo supplies the values for the insert,
 * update and delete stored procedures, and the query methods build new Protocolo objects from the
 * Protocolo table. Each method takes its connection from DALConnectionManager, opens it if needed,
 * and closes it in a finally block. Connection failures become CannotConnectException, SQL errors
 * become DBMessage with only the error number, and other exceptions are rethrown unchanged. Write
 * methods accept only a stored-procedure return value of 1.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;


using SafetyRally.Logger;

using TELNELIO.ConnectionHelper;
using TELNELIO.Utils;

using SRODL.ClassDefinition.Protocolos;
using SRODL.Exceptions.DAL;
using SRODL.Interfaces.Protocolos;


namespace TELNELIO.Protocolos
{
	/// <summary>
	/// Each instance serves one IProtocolo for writes; GetAllObjects and GetProtocoloByID do not
	/// use it.
	/// </summary>
	public class DALProtocolo : IDALProtocolo
	{
		/// <summary>
		/// Supplies PK_ID, Designacao and Handler to the write methods. It is also read by their
		/// opening debug messages, so a null here fails in Insert, Delete or Update before any
		/// connection is made.
		/// </summary>
		private IProtocolo pProtocolo;

		private ISRLog log;

		public DALProtocolo(IProtocolo pcont)
		{
			log = SRLogManager.GetCommonLogger();
			log.Debug("creating object DALProtocolo");
			pProtocolo = pcont;
		}

		/// <summary>
		/// Calls dbo.InserirProtocolo with Designacao and Handler; the generated PK_ID is not read
		/// back into pProtocolo.
		/// </summary>
		public void Insert()
		{
			log.DebugFormat("initializing Protocolo insert method [Valor={0}]",pProtocolo.Designacao);

			SqlConnection myConnection = null;
			try
			{
				#region try connection

				myConnection = DALConnectionManager.GetInstance().Connection;
				if (myConnection.State != ConnectionState.Open)
				{
					myConnection.Open();
				}

				#endregion
			}
			catch (Exception e)
			{
				#region return error while trying to connect

				throw new CannotConnectException(e);

				#endregion

			}
			try
			{
				#region insert protocolo stored procedure

				string queryString = "[dbo].[InserirProtocolo]";
				SqlCommand cmdToExecute = new SqlCommand(queryString, myConnection);
				// AddWithValue infers each parameter's SQL type from the .NET value passed in.
				cmdToExecute.Parameters.AddWithValue("@designacao", DBNullValidator.DBNull(pProtocolo.Designacao));
				cmdToExecute.Parameters.AddWithValue("@handler", DBNullValidator.DBNull(pProtocolo.Handler));
				cmdToExecute.Parameters.Add("@retValue", SqlDbType.Int);

				cmdToExecute.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
				cmdToExecute.CommandType = CommandType.StoredProcedure;
				cmdToExecute.ExecuteNonQuery();

				int returnValue = -1;
				returnValue = (int)cmdToExecute.Parameters["@retValue"].Value;

				// Any return except 1 throws NotInsertedException, which the general catch
				// rethrows without wrapping.
				if (returnValue != 1)
				{
					throw new NotInsertedException("Protocolo");
				}

				log.DebugFormat("Protocolo[{0}] insert succeded",pProtocolo.Designacao);

				#endregion
			}
			catch (SqlException e)
			{
				#region return error with database error message

				throw new DBMessage(e.Number);

				#endregion
			}
			catch (Exception)
			{
				#region return other errors

				throw;

				#endregion
			}
			finally
			{
				#region close connection

				// Closes the connection even if it was open before the call.
				if (myConnection != null && myConnection.State == ConnectionState.Open)
				{
					myConnection.Close();
				}

				#endregion
			}
		}

		/// <summary>
		/// Deletes by pProtocolo.PK_ID only, through dbo.ApagarProtocolo; Designacao is used just
		/// for logging.
		/// </summary>
		public void Delete()
		{
			log.DebugFormat("Initializing Protocolo delete method [{0}]",pProtocolo.Designacao);
			SqlConnection myConnection = null;
			try
			{
				#region try connection

				myConnection = DALConnectionManager.GetInstance().Connection;
				if (myConnection.State != ConnectionState.Open)
				{
					myConnection.Open();
				}

				#endregion
			}
			catch (Exception e)
			{
				#region return error while trying to connect

				throw new CannotConnectException(e);

				#endregion

			}
			try
			{
				#region delete protocolo stored procedure

				string queryString = "[dbo].[ApagarProtocolo]";
				SqlCommand cmdToExecute = new SqlCommand(queryString, myConnection);
				cmdToExecute.Parameters.AddWithValue("@ID", DBNullValidator.DBNull(pProtocolo.PK_ID));
				cmdToExecute.Parameters.Add("@retValue", SqlDbType.Int);

				cmdToExecute.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
				cmdToExecute.CommandType = CommandType.StoredProcedure;
				cmdToExecute.ExecuteNonQuery();

				int returnValue = -1;
				returnValue = (int)cmdToExecute.Parameters["@retValue"].Value;

				if (returnValue != 1)
				{
					throw new NotDeletedException("Protocolo");
				}

				log.DebugFormat("Protocolo[{0}] delete succeded",pProtocolo.Designacao);


				#endregion
			}
			catch (SqlException e)
			{
				#region return error with database error message

				throw new DBMessage(e.Number);

				#endregion
			}
			catch (Exception)
			{
				#region return other errors

				throw;

				#endregion
			}
			finally
			{
				#region close connection

				if (myConnection != null && myConnection.State == ConnectionState.Open)
				{
					myConnection.Close();
				}

				#endregion
			}
		}

		public void Update()
		{
			log.DebugFormat("Initializing Protocolo update method [{0}]",pProtocolo.Designacao);
			SqlConnection myConnection = null;
			try
			{
				#region try connection

				myConnection = DALConnectionManager.GetInstance().Connection;
				if (myConnection.State != ConnectionState.Open)
				{
					myConnection.Open();
				}

				#endregion
			}
			catch (Exception e)
			{
				#region return error while trying to connect

				throw new CannotConnectException(e);

				#endregion
			}
			try
			{
				#region update protocolo stored procedure

				string queryString = "[dbo].[ActualizarProtocolo]";
				SqlCommand cmdToExecute = new SqlCommand(queryString, myConnection);

				// PK_ID goes out as @protocoloID; parameters are matched by name, so this must
				// agree with the procedure.
				cmdToExecute.Parameters.AddWithValue("@protocoloID", DBNullValidator.DBNull(pProtocolo.PK_ID));
				cmdToExecute.Parameters.AddWithValue("@designacao", DBNullValidator.DBNull(pProtocolo.Designacao));
				cmdToExecute.Parameters.AddWithValue("@handler", DBNullValidator.DBNull(pProtocolo.Handler));
				cmdToExecute.Parameters.Add("@retValue", SqlDbType.Int);

				cmdToExecute.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
				cmdToExecute.CommandType = CommandType.StoredProcedure;
				cmdToExecute.ExecuteNonQuery();

				int returnValue = -1;
				returnValue = (int)cmdToExecute.Parameters["@retValue"].Value;

				if (returnValue != 1)
				{
					throw new NotUpdatedException("Protocolo");
				}

				log.DebugFormat("Protocolo[{0}] update succeded",pProtocolo.Designacao);

				#endregion
			}
			catch (SqlException e)
			{
				#region return error with database error message

				throw new DBMessage(e.Number);

				#endregion
			}
			catch (Exception)
			{
				#region return other errors

				throw;

				#endregion
			}
			finally
			{
				#region close connection

				if (myConnection != null && myConnection.State == ConnectionState.Open)
				{
					myConnection.Close();
				}

				#endregion
			}
		}

		/// <summary>
		/// Returns an empty list, not null, when the table has no rows.
		/// </summary>
		public ArrayList GetAllObjects()
		{
			SqlConnection myConnection = null;

			ArrayList protocolos = new ArrayList();

			try
			{
				#region try connection

				myConnection = DALConnectionManager.GetInstance().Connection;
				if (myConnection.State != ConnectionState.Open)
				{
					myConnection.Open();
				}

				#endregion
			}
			catch (Exception e)
			{
				#region return error while trying to connect

				throw new CannotConnectException(e);

				#endregion
			}
			try
			{
				#region select protocols

				// select * is read by position, so columns 0, 1 and 2 of the table must hold the
				// values read into PK_ID, Designacao and Handler; adding or reordering columns
				// changes what is read.
				string queryString = "select * from Protocolo";

				SqlCommand cmdCalc = new SqlCommand(queryString, myConnection);

				SqlDataReader reader = cmdCalc.ExecuteReader();
				SmartDataReader smrCalc = new SmartDataReader(reader);
				while (smrCalc.Read())
				{
					IProtocolo pd = new Protocolo();
					pd.PK_ID = smrCalc.GetInt32(0);
					pd.Designacao = smrCalc.GetString(1);
					pd.Handler = smrCalc.GetInt32(2);

					protocolos.Add(pd);
				}
				log.Debug(string.Format("Returning {0} Protocolos", protocolos.Count));

				#endregion
			}
			catch (SqlException e)
			{
				#region return error with database error message

				throw new DBMessage(e.Number);

				#endregion
			}
			catch (Exception)
			{
				#region return other errors

				throw;

				#endregion
			}
			finally
			{
				#region close connection

				if (myConnection != null && myConnection.State == ConnectionState.Open)
				{
					myConnection.Close();
				}

				#endregion
			}
			return protocolos;
		}

		/// <summary>
		/// Returns null when no row has the given protocoloID, and unlike GetDataLoggerByID it logs
		/// nothing in that case.
		/// </summary>
		public IProtocolo GetProtocoloByID(int protocoloID)
		{
			SqlConnection myConnection = null;
			IProtocolo protocolo = null;
			try
			{
				#region try connection

				myConnection = DALConnectionManager.GetInstance().Connection;
				if (myConnection.State != ConnectionState.Open)
				{
					myConnection.Open();
				}

				#endregion
			}
			catch (Exception e)
			{
				#region return error while trying to connect

				throw new CannotConnectException(e);

				#endregion
			}
			try
			{
				#region select protocol

				string queryString = "select * from Protocolo WHERE protocoloID = @protoID";

				SqlCommand cmdCalc = new SqlCommand(queryString, myConnection);
				cmdCalc.Parameters.AddWithValue("@protoID", protocoloID);

				SqlDataReader reader = cmdCalc.ExecuteReader();
				SmartDataReader smrCalc = new SmartDataReader(reader);
				// Only the first matching row is read.
				if (smrCalc.Read())
				{
					protocolo = new Protocolo();
					protocolo.PK_ID = smrCalc.GetInt32(0);
					protocolo.Designacao = smrCalc.GetString(1);
					protocolo.Handler = smrCalc.GetInt32(2);
					log.Debug(string.Format("Returning Protocolo {0}", protocolo.Designacao));
				}

				#endregion
			}
			catch (SqlException e)
			{
				#region return error with database error message

				throw new DBMessage(e.Number);

				#endregion
			}
			catch (Exception)
			{
				#region return other errors

				throw;

				#endregion
			}
			finally
			{
				#region close connection

				if (myConnection != null && myConnection.State == ConnectionState.Open)
				{
					myConnection.Close();
				}

				#endregion
			}

			return protocolo;
		}
	}
}
