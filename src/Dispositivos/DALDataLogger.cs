/*
 * Reads and writes data logger records in SQL Server. The wrapped IDataLogger supplies the values
 * for the insert, update and delete stored procedures. The query methods build new DataLogger
 * objects from an inner join of DispositivoComunicacao and DataLogger. Every method takes its
 * connection from DALConnectionManager, opens it when it is not already open, and closes it in a
 * finally block. Connection failures surface as CannotConnectException, SQL errors as DBMessage
 * carrying only the SQL error number, and anything else is rethrown as it is.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using SafetyRally.Logger;
using System.Collections.Generic;


using TELNELIO.ConnectionHelper;
using TELNELIO.Utils;

using SRODL.ClassDefinition.Dispositivos;
using SRODL.ClassDefinition.Cartoes;

using SRODL.Exceptions.DAL;
using SRODL.Interfaces.Dispositivos;

namespace TELNELIO.Dispositivos
{
	/// <summary>
	/// Each instance is bound to one IDataLogger at construction: Insert, Update, Delete and
	/// InsertWithCards act on it, whereas the query methods ignore it and take their keys as
	/// arguments.
	/// </summary>
	public class DALDataLogger : IDALDataLogger
	{

		/// <summary>
		/// Source of every parameter value for the write methods; none of them writes a generated
		/// key back into it, so PK_ID keeps whatever the caller set.
		/// </summary>
		private IDataLogger dtlgr;

		private ISRLog log;

		public DALDataLogger(IDataLogger dtl)
		{
			log = SRLogManager.GetCommonLogger();
			log.Debug("Creating object DALDataLogger");
			dtlgr = dtl;

		}

		/// <summary>
		/// Calls dbo.InserirDataLogger with ProtocoloID, Designacao and MarcaID only; the new
		/// record's ID is not read back, unlike InsertWithCards.
		/// </summary>
		public void Insert()
		{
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
				#region insert data logger stored procedure

				SqlCommand cmdToExecute = new SqlCommand("dbo.InserirDataLogger", myConnection);
				cmdToExecute.CommandType = CommandType.StoredProcedure;

				cmdToExecute.Parameters.Add(new SqlParameter("@protocoloID", DBNullValidator.DBNull(dtlgr.ProtocoloID)));
				cmdToExecute.Parameters.Add(new SqlParameter("@designacao", DBNullValidator.DBNull(dtlgr.Designacao)));
				cmdToExecute.Parameters.Add(new SqlParameter("@marcaID", DBNullValidator.DBNull(dtlgr.MarcaID)));
				// Declared as ReturnValue so that after execution it holds the integer the
				// procedure RETURNs, which is the success flag checked below.
				cmdToExecute.Parameters.Add("@retValue", SqlDbType.Int);

				cmdToExecute.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
				cmdToExecute.CommandType = CommandType.StoredProcedure;
				cmdToExecute.ExecuteNonQuery();

				int returnValue = -1;
				returnValue = (int)cmdToExecute.Parameters["@retValue"].Value;

				// Only 1 counts as success; a return of 0, for example, throws
				// NotInsertedException, which the general catch below rethrows unchanged instead
				// of turning it into DBMessage.
				if (returnValue != 1)
				{
					throw new NotInsertedException("DataLogger");
				}

				log.Debug(string.Format("DataLogger insert stored procedure method result {0}", returnValue));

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

				// A bare throw keeps the original stack trace; this path also carries the
				// Not*Exception raised inside the try.
				throw;

				#endregion
			}
			finally
			{
				#region close connection

				// Closes the connection even when it was already open before the call, so callers
				// cannot rely on it staying open afterwards.
				if (myConnection != null && myConnection.State == ConnectionState.Open)
				{
					myConnection.Close();
				}

				#endregion
			}
		}

		/// <summary>
		/// Removes the logger identified by dtlgr.PK_ID through dbo.ApagarDataLogger; no other
		/// property is read.
		/// </summary>
		public void Delete()
		{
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
				#region apagar data logger stored procedure

				SqlCommand cmdToExecute = new SqlCommand("dbo.ApagarDataLogger", myConnection);
				cmdToExecute.CommandType = CommandType.StoredProcedure;

				cmdToExecute.Parameters.Add(new SqlParameter("@ID", DBNullValidator.DBNull(dtlgr.PK_ID)));
				cmdToExecute.Parameters.Add("@retValue", SqlDbType.Int);

				cmdToExecute.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
				cmdToExecute.CommandType = CommandType.StoredProcedure;
				cmdToExecute.ExecuteNonQuery();

				int returnValue = -1;
				returnValue = (int)cmdToExecute.Parameters["@retValue"].Value;

				// Any return other than 1 throws NotDeletedException, which passes through the
				// general catch unchanged.
				if (returnValue != 1)
				{
					throw new NotDeletedException("DataLogger");
				}

				log.Debug(string.Format("DataLogger Stored procedure result {0}", returnValue));

				#endregion
			}
			catch (SqlException e)
			{
				#region return error with database error message

				throw new DBMessage(e.Number); ;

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
		/// Sends PK_ID, ProtocoloID, Designacao, MarcaID and Activo to dbo.ActualizarDataLogger;
		/// Activo is only ever written here, as Insert does not pass it.
		/// </summary>
		public void Update()
		{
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
				#region update data logger stored procedure


				SqlCommand cmdToExecute = new SqlCommand("dbo.ActualizarDataLogger", myConnection);
				cmdToExecute.CommandType = CommandType.StoredProcedure;

				// PK_ID goes out as @safetyboxid; stored-procedure parameters are matched by name,
				// so this name must agree with the procedure's parameter list.
				cmdToExecute.Parameters.Add(new SqlParameter("@safetyboxid", DBNullValidator.DBNull(dtlgr.PK_ID)));
				cmdToExecute.Parameters.Add(new SqlParameter("@protocoloID", DBNullValidator.DBNull(dtlgr.ProtocoloID)));
				cmdToExecute.Parameters.Add(new SqlParameter("@designacao", DBNullValidator.DBNull(dtlgr.Designacao)));
				cmdToExecute.Parameters.Add(new SqlParameter("@marcaID", DBNullValidator.DBNull(dtlgr.MarcaID)));
				cmdToExecute.Parameters.Add(new SqlParameter("@activo", DBNullValidator.DBNull(dtlgr.Activo)));
				cmdToExecute.Parameters.Add("@retValue", SqlDbType.Int);

				cmdToExecute.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
				cmdToExecute.CommandType = CommandType.StoredProcedure;
				cmdToExecute.ExecuteNonQuery();

				int returnValue = -1;
				returnValue = (int)cmdToExecute.Parameters["@retValue"].Value;

				if (returnValue != 1)
				{
					throw new NotUpdatedException("DataLogger");
				}

				log.Debug(string.Format("DataLogger Update Stored Procedure method result {0}", returnValue));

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
		/// Returns one DataLogger per joined row, or an empty list when there are none; it does not
		/// return null.
		/// </summary>
		public ArrayList GetAllObjects()
		{
			SqlConnection myConnection = null;

			ArrayList dataLoggers = new ArrayList();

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
				#region select data loggers

				// The comma join with the WHERE equality acts as an inner join, so a
				// DispositivoComunicacao row without a DataLogger row is left out; the column
				// order here fixes the ordinals read below.
				string queryString = "SELECT D.[dispositivoID], D.[designacao], D.[marcaID], D.[activo], S.[ProtocoloID] " +
				"FROM [DispositivoComunicacao] D, [DataLogger] S " +
				"WHERE D.dispositivoID = S.dispositivoID";

				SqlCommand cmdCalc = new SqlCommand(queryString, myConnection);

				SqlDataReader reader = cmdCalc.ExecuteReader();
				SmartDataReader smrCalc = new SmartDataReader(reader);
				while (smrCalc.Read())
				{
					IDataLogger dtl = new DataLogger();
					// Ordinals 0 to 4 follow the SELECT list (dispositivoID, designacao, marcaID,
					// activo, ProtocoloID); reordering the query requires changing these reads.
					dtl.PK_ID = smrCalc.GetInt32(0);
					dtl.Designacao = smrCalc.GetString(1);
					dtl.MarcaID = smrCalc.GetInt32(2);
					dtl.Activo = smrCalc.GetBoolean(3);

					dtl.ProtocoloID = smrCalc.GetInt32(4);

					dataLoggers.Add(dtl);
				}
				log.Debug(string.Format("Returning {0} DataLoggers", dataLoggers.Count));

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
			return dataLoggers;
		}

		/// <summary>
		/// Returns null rather than throwing when no logger has the given ID, so callers must check
		/// the result.
		/// </summary>
		public IDataLogger GetDataLoggerByID(int DataLoggerID)
		{
			SqlConnection myConnection = null;
			IDataLogger dtl = null;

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
				#region select data logger

				string queryString = "SELECT D.[dispositivoID], D.[designacao], D.[marcaID], D.[activo], S.[ProtocoloID] " +
				"FROM [DispositivoComunicacao] D, [DataLogger] S " +
				"WHERE D.dispositivoID = S.dispositivoID and S.dispositivoID = @ID";

				SqlCommand cmdCalc = new SqlCommand(queryString, myConnection);

				cmdCalc.Parameters.AddWithValue("@ID", DataLoggerID);

				SqlDataReader reader = cmdCalc.ExecuteReader();
				SmartDataReader smrCalc = new SmartDataReader(reader);
				// Only the first row is read; any further rows are ignored.
				if (smrCalc.Read())
				{
					dtl = new DataLogger();
					dtl.PK_ID = smrCalc.GetInt32(0);
					dtl.Designacao = smrCalc.GetString(1);
					dtl.MarcaID = smrCalc.GetInt32(2);
					dtl.Activo = smrCalc.GetBoolean(3);

					dtl.ProtocoloID = smrCalc.GetInt32(4);

					log.DebugFormat("Returning DataLogger {0}", dtl.Designacao);
				}
				else
				{
					log.Debug("DataLogger Not Found");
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
				if (myConnection != null && myConnection.State == ConnectionState.Open)
				{
					myConnection.Close();
				}
			}
			return dtl;
		}

		/// <summary>
		/// Inserts dtlgr and one dbo.InserirCartaoGrupo row per element of cartoes inside a single
		/// transaction. cartoes must not be null, since its Count is read before any database work;
		/// an empty list inserts just the logger and commits.
		/// </summary>
		public void InsertWithCards(List<SRODL.ClassDefinition.Cartoes.ICartaoGrupo> cartoes)
		{
			log.DebugFormat("Initializing DataLogger insertWithCards method [Count={0}]",cartoes.Count);
			SqlConnection myConnection = null;
			SqlTransaction dbTransaction = null;
			try
			{
				#region try connection

				myConnection = DALConnectionManager.GetInstance().Connection;
				if (myConnection.State != ConnectionState.Open)
				{
					myConnection.Open();
				}

				// The transaction is begun inside this try, so a failure to start it is also
				// reported as CannotConnectException.
				dbTransaction = myConnection.BeginTransaction();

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
				#region insert data logger stored procedure

				string queryString = "[dbo].[InserirDataLogger]";
				SqlCommand cmdToExecute = new SqlCommand(queryString, myConnection);
				cmdToExecute.Transaction = dbTransaction;

				// Unlike Insert, this call declares @ID as an output parameter to receive the new
				// dispositivoID, which every card insert below needs.
				cmdToExecute.Parameters.Add("@ID", SqlDbType.Int);
				cmdToExecute.Parameters["@ID"].Direction = ParameterDirection.Output;
				cmdToExecute.Parameters.Add(new SqlParameter("@protocoloID", DBNullValidator.DBNull(dtlgr.ProtocoloID)));
				cmdToExecute.Parameters.Add(new SqlParameter("@designacao", DBNullValidator.DBNull(dtlgr.Designacao)));
				cmdToExecute.Parameters.Add(new SqlParameter("@marcaID", DBNullValidator.DBNull(dtlgr.MarcaID)));
				cmdToExecute.Parameters.Add("@retValue", SqlDbType.Int);

				cmdToExecute.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
				cmdToExecute.CommandType = CommandType.StoredProcedure;
				cmdToExecute.ExecuteNonQuery();

				int returnValue = (int)cmdToExecute.Parameters["@retValue"].Value;

				if (returnValue != 1)
				{
					throw new NotInsertedException("DataLogger");
				}

				#endregion

				#region insert cards stored procedure
				
				queryString = "[dbo].[InserirCartaoGrupo]";
				SqlCommand cmdCard;

				foreach (ICartaoGrupo cg in cartoes)
				{
					// Each card's DispositivoID is overwritten on the caller's object with the new
					// logger's ID, and that change remains even if the transaction is later rolled
					// back.
					cg.DispositivoID = (int)cmdToExecute.Parameters["@ID"].Value;
					cmdCard = new SqlCommand(queryString, myConnection);
					// Every card command must be enlisted in the transaction; SqlClient refuses to
					// execute a command on a connection with a pending local transaction unless
					// its Transaction is set.
					cmdCard.Transaction = dbTransaction;

					cmdCard.Parameters.AddWithValue("@dispositivoID", DBNullValidator.DBNull(cg.DispositivoID));
					cmdCard.Parameters.AddWithValue("@grupoID", DBNullValidator.DBNull(cg.GrupoID));
					cmdCard.Parameters.AddWithValue("@cartaoID", DBNullValidator.DBNull(cg.CartaoID));
					cmdCard.Parameters.Add("@retValue", SqlDbType.Int);

					cmdCard.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
					cmdCard.CommandType = CommandType.StoredProcedure;
					cmdCard.ExecuteNonQuery();

					returnValue = (int)cmdCard.Parameters["@retValue"].Value;

					// If, say, the third of five cards returns 0, NotInsertedException is thrown
					// and the general catch rolls back the logger together with the two cards
					// already inserted.
					if (returnValue != 1)
					{
						throw new NotInsertedException("CartaoGrupo");
					}
				}


				dbTransaction.Commit();

				log.DebugFormat("DataLogger[{0}] InsertWithCards succeded", dtlgr.Designacao);

				#endregion
			}
			catch (SqlException e)
			{
				#region return error with database error message

				// Rollback runs before the SQL error is translated, so neither the logger nor any
				// card remains.
				if (dbTransaction != null)
					dbTransaction.Rollback();

				throw new DBMessage(e.Number);

				#endregion
			}
			catch (Exception)
			{
				// Also reached for NotInsertedException from the logger or a card, so those
				// failures roll back as well.
				if (dbTransaction != null)
					dbTransaction.Rollback();


				throw;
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

		//Get all DataLoggers not in Prova
		public ArrayList GetDataLoggerNotInProva(int provaID)
		{
			// int.MinValue tells the two-argument overload that no extra logger is to be included,
			// which selects its two-part query.
			return GetDataLoggerNotInProva(provaID, int.MinValue);
		}

		//Get all DataLoggers not in Prova whith ID specified in function parameter <provaID>, but return also the Datalogger associated
		//with the Participacão in prova
		public ArrayList GetDataLoggerNotInProva(int provaID, int DataLoggerID)
		{
			SqlConnection myConnection = null;

			ArrayList tmps = new ArrayList();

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
				#region select data loggers

				string queryString;
				SqlCommand cmdCalc;
				// int.MinValue is the sentinel from the one-argument overload; any other value,
				// even one matching no logger, adds the extra UNION branch.
				if (DataLoggerID == int.MinValue)
				{
					// isnull(DataLoggerID,-1) keeps NULLs out of the NOT IN list, since a single
					// NULL there would make NOT IN unknown for every row and return no free
					// loggers. The second branch adds the logger with dispositivoID 0 whenever it
					// exists, whether or not it is in use.
					queryString = "SELECT D.[dispositivoID], D.[designacao], D.[marcaID], D.[activo], S.[ProtocoloID] " +
					"FROM [DispositivoComunicacao] D, [DataLogger] S " +
					"WHERE D.dispositivoID = S.dispositivoID and S.dispositivoID NOT IN (select isnull(DataLoggerID,-1) from participacaoprova where ProvaID = @provaID) " +
					"union " +
					"(SELECT D.[dispositivoID], D.[designacao], D.[marcaID], D.[activo], S.[ProtocoloID] " +
					"FROM [DispositivoComunicacao] D, [DataLogger] S " +
					"WHERE D.dispositivoID = S.dispositivoID and S.dispositivoID = 0)";
					cmdCalc = new SqlCommand(queryString, myConnection);
					cmdCalc.Parameters.AddWithValue("@provaID", provaID);

				}
				else
				{
					// Example: provaID 5 and DataLoggerID 12 return loggers not used in prova 5,
					// plus logger 12 even if prova 5 uses it, plus logger 0. UNION removes
					// duplicates, so logger 12 appears once if it is also free.
					queryString = "SELECT D.[dispositivoID], D.[designacao], D.[marcaID], D.[activo], S.[ProtocoloID] " +
					"FROM [DispositivoComunicacao] D, [DataLogger] S " +
					"WHERE D.dispositivoID = S.dispositivoID and S.dispositivoID NOT IN (select isnull(DataLoggerID, -1) from participacaoprova where ProvaID = @provaID) " +
					"union" +
					"(SELECT D.[dispositivoID], D.[designacao], D.[marcaID], D.[activo], S.[ProtocoloID] " +
					"FROM [DispositivoComunicacao] D, [DataLogger] S " +
					"WHERE D.dispositivoID = S.dispositivoID and S.dispositivoID = @DataLoggerID) "+
					"union " +
					"(SELECT D.[dispositivoID], D.[designacao], D.[marcaID], D.[activo], S.[ProtocoloID] " +
					"FROM [DispositivoComunicacao] D, [DataLogger] S " +
					"WHERE D.dispositivoID = S.dispositivoID and S.dispositivoID = 0)";

					cmdCalc = new SqlCommand(queryString, myConnection);
					cmdCalc.Parameters.AddWithValue("@provaID", provaID);
					cmdCalc.Parameters.AddWithValue("@DataLoggerID", DataLoggerID);
				}

				SqlDataReader reader = cmdCalc.ExecuteReader();
				SmartDataReader smrCalc = new SmartDataReader(reader);
				IDataLogger dtl = null;
				while (smrCalc.Read())
				{
					dtl = new DataLogger();
					dtl.PK_ID = smrCalc.GetInt32(0);
					dtl.Designacao = smrCalc.GetString(1);
					dtl.MarcaID = smrCalc.GetInt32(2);
					dtl.Activo = smrCalc.GetBoolean(3);

					dtl.ProtocoloID = smrCalc.GetInt32(4);

					tmps.Add(dtl);
				}

				log.DebugFormat("Returning {0} DataLogger",tmps.Count);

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
			return tmps;
		}
	}
}
