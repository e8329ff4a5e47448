/*
 * Reads and writes Marco rows in SQL Server for a prova and etapa, and finds the recorded rotagps
 * point nearest to a coordinate. Insert, Update and Delete act on the IMarco given to the
 * constructor and call stored procedures that must return 1. The query methods run parameterized
 * SELECTs and map each row through one shared column-to-constructor order. Every method takes its
 * SqlConnection from DALConnectionManager, opens it if needed and closes it in finally.
 * SqlException becomes DBMessage carrying the server error number, while other exceptions,
 * CannotConnectException included, pass through unchanged.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Data; 
using TELNELIO.Utils; 
using TELNELIO.ConnectionHelper;
using SRODL.ClassDefinition.Rotas; 
using SRODL.Exceptions.DAL; 
using SafetyRally.Logger;

namespace TELNELIO.Rotas
{
	/// <summary>
	/// Summary description for DALMarco.
	/// </summary>
	public class DALMarco : SRODL.Interfaces.Rotas.IDALMarco  
	{
		/// <summary>
		/// Source of the parameter values for Insert, Update and Delete; the query methods and
		/// BulkInsert ignore it and use only their arguments.
		/// </summary>
		private IMarco pMarco;
		/// <summary>
		/// Set once in the constructor and used by every method that logs, so the constructor must
		/// run before any other call.
		/// </summary>
		private SafetyRally.Logger.ISRLog log;

		public DALMarco(IMarco pMarco)
		{			
			// Assigned before the debug call below, which would otherwise dereference a null
			// logger.
			log = SRLogManager.GetCommonLogger();
			log.Debug("creating object DALMarco"); 
			this.pMarco = pMarco;
		}

		#region IDALStructure Members

		public void Insert()
		{
			log.DebugFormat("Initializing Marco Insert method [Valor={0}]",pMarco.Label);
			SqlConnection cn = null;             
			try
			{
				// Get and open the connection
				try
				{
					// Any failure while getting or opening the connection, an SqlException from
					// Open included, is wrapped in CannotConnectException here. The outer
					// SqlException handler therefore never sees connection errors.
					cn = TELNELIO.ConnectionHelper.DALConnectionManager.GetInstance().Connection;
					// The connection is opened only when it is not already open, because calling
					// Open on an open SqlConnection throws InvalidOperationException.
					if(cn.State != ConnectionState.Open)
						cn.Open();
				}catch(Exception ex)
				{
					throw new CannotConnectException(ex);
				}
			
				// Cria o nome da store procedure com BD default da string de ligacao				
				string sql = "[dbo].[InserirMarco]"; 
			
				// Cria um novo objecto command - efectua o Insert
				SqlCommand cmd = new SqlCommand(sql, cn); 
				// Parameter names must match those the procedure declares. Each value passes
				// through DBNullValidator.DBNull before it is bound.
				cmd.Parameters.AddWithValue("@provaID",DBNullValidator.DBNull(pMarco.ProvaID));
				cmd.Parameters.AddWithValue("@etapaID",DBNullValidator.DBNull(pMarco.EtapaID)); 
				cmd.Parameters.AddWithValue("@longitude",DBNullValidator.DBNull(pMarco.Longitude)); 
				cmd.Parameters.AddWithValue("@latitude",DBNullValidator.DBNull(pMarco.Latitude));
				cmd.Parameters.AddWithValue("@label",DBNullValidator.DBNull(pMarco.Label));
				cmd.Parameters.AddWithValue("@grupoimagemid",DBNullValidator.DBNull(pMarco.GrupoImagemID));
				cmd.Parameters.AddWithValue("@zonaexcepcao",DBNullValidator.DBNull(pMarco.ZonaExcepcao));
				cmd.Parameters.AddWithValue("@chk",DBNullValidator.DBNull(pMarco.Checkpoint));
				cmd.Parameters.AddWithValue("@raio",DBNullValidator.DBNull(pMarco.Raio));
				// A ReturnValue parameter is not sent as a procedure argument, so its name is
				// local to this command. Its Value is filled only after ExecuteNonQuery completes.
				cmd.Parameters.Add("@retValue", SqlDbType.Int);
				cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue; 
				// StoredProcedure makes the bracketed name run as a procedure call, with the
				// parameters above bound to it and its return value captured.
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.ExecuteNonQuery();
				
				int retValue = -1 ;
				// The -1 is overwritten at once, and the cast needs the procedure to have produced
				// an int. For example, a return of 0 or 2 raises NotInsertedException.
				retValue = (int)cmd.Parameters["@retValue"].Value;
				if (retValue!=1)
					throw new NotInsertedException("Marco"); 

				log.DebugFormat("Marco[{0}] insert succeded",pMarco.Label);
			} 
			catch(SqlException e)
			{
				// Only the SQL error number reaches DBMessage; the message and stack of e are not
				// passed on.
				throw new DBMessage(e.Number); 
			}
			catch(Exception)
			{
				// A bare throw keeps the original stack trace, so NotInsertedException and
				// CannotConnectException reach the caller as thrown.
				throw; 
			}
			
			finally
			{
				// Runs on success and on every exception. The state check skips Close when the
				// connection was never obtained or never opened.
				if(cn!=null && cn.State==ConnectionState.Open)
					cn.Close(); 
			}
		}
		
		/// <summary>
		/// Deletes one Marco by provaid, etapaID and marcoid through ApagarMarco. A return other
		/// than 1 raises NotInsertedException, the same type Insert uses, so callers cannot tell
		/// the two operations apart by exception type.
		/// </summary>
		public void Delete()
		{
			log.DebugFormat("Initializing Marco delete method [Valor={0}]",pMarco.Label);
			SqlConnection cn = null;             
			try
			{
				// Get and open the connection
				try
				{
					cn = TELNELIO.ConnectionHelper.DALConnectionManager.GetInstance().Connection;
					if(cn.State != ConnectionState.Open)
						cn.Open();
				}catch(Exception ex)
				{
					throw new CannotConnectException(ex);
				}
			
				// Cria o nome da store procedure com BD default da string de ligacao
				string sql = "[dbo].[ApagarMarco]";
			
				// Cria um novo objecto command - efectua o Delete
				SqlCommand cmd = new SqlCommand(sql, cn); 
				// Only these three keys are read from pMarco; its other fields play no part in the
				// delete.
				cmd.Parameters.AddWithValue("@provaid",DBNullValidator.DBNull(pMarco.ProvaID));
				cmd.Parameters.AddWithValue("@etapaID",DBNullValidator.DBNull(pMarco.EtapaID)); 
				cmd.Parameters.AddWithValue("@marcoid",DBNullValidator.DBNull(pMarco.MarcoID));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
				cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue; 
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.ExecuteNonQuery();
				
				int retValue = -1 ;
                retValue = (int)cmd.Parameters["@retValue"].Value;
                if (retValue != 1)
                    throw new NotInsertedException("Marco");

				// Logs MarcoID rather than Label, unlike the other write methods.
				log.DebugFormat("Marco[{0}] delete succeded",pMarco.MarcoID);
			} 
			catch(SqlException e)
			{
				throw new DBMessage(e.Number); 
			}
			catch(Exception)
			{
				throw; 
			}
			
			finally
			{
				if(cn!=null && cn.State==ConnectionState.Open)
					cn.Close(); 
			}
		}
		
		public void Update()
		{
			log.DebugFormat("Initializing Marco update method [Valor={0}]",pMarco.Label);
			SqlConnection cn = null;             
			try
			{
				// Get and open the connection
				try
				{
					cn = TELNELIO.ConnectionHelper.DALConnectionManager.GetInstance().Connection;
					if(cn.State != ConnectionState.Open)
						cn.Open();
				}catch(Exception ex)
				{
					throw new CannotConnectException(ex);
				}
			
				// Cria o nome da store procedure com BD default da string de ligacao
				string sql = "[dbo].[ActualizarMarco]";
			
				// Cria um novo objecto command - efectua o Update
				SqlCommand cmd = new SqlCommand(sql, cn); 
                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pMarco.ProvaID));
				cmd.Parameters.AddWithValue("@etapaid", DBNullValidator.DBNull(pMarco.EtapaID)); 
                // MarcoID is sent here, unlike in Insert, so the procedure receives the key of the
                // row to change along with the new values.
                cmd.Parameters.AddWithValue("@marcoID", DBNullValidator.DBNull(pMarco.MarcoID)); 
				cmd.Parameters.AddWithValue("@longitude",DBNullValidator.DBNull(pMarco.Longitude)); 
				cmd.Parameters.AddWithValue("@latitude",DBNullValidator.DBNull(pMarco.Latitude));
				cmd.Parameters.AddWithValue("@label",DBNullValidator.DBNull(pMarco.Label));
                cmd.Parameters.AddWithValue("@grupoimagemid", DBNullValidator.DBNull(pMarco.GrupoImagemID)); 
                cmd.Parameters.AddWithValue("@zonaexcepcao", DBNullValidator.DBNull(pMarco.ZonaExcepcao));
                cmd.Parameters.AddWithValue("@chk", DBNullValidator.DBNull(pMarco.Checkpoint));
                cmd.Parameters.AddWithValue("@raio", DBNullValidator.DBNull(pMarco.Raio));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
				cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue; 
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.ExecuteNonQuery();
				
				int retValue = -1 ;
                retValue = (int)cmd.Parameters["@retValue"].Value;
                // Any return other than 1 is reported as NotInsertedException, even though this is
                // an update.
                if (retValue != 1)
                    throw new NotInsertedException("Marco");

				log.DebugFormat("Marco[{0}] update succeded",pMarco.Label);
			} 
			catch(SqlException e)
			{
				throw new DBMessage(e.Number); 
			}
			catch(Exception)
			{
				throw; 
			}
			
			finally
			{
				if(cn!=null && cn.State==ConnectionState.Open)
					cn.Close(); 
			}
		}
		#endregion

		#region Implementation methods of interface IDALStructure 

		/// <summary>
		/// Returns every Marco row, whatever its prova or etapa. An empty table gives an empty
		/// list, never null.
		/// </summary>
		public ArrayList GetAllObjects()
		{
			SqlConnection cn = null;

			ArrayList structs = new ArrayList(); 

			try
			{		
				// Get and open the connection
				try
				{	
					cn = TELNELIO.ConnectionHelper.DALConnectionManager.GetInstance().Connection;
					if(cn.State != ConnectionState.Open)
						cn.Open();
				}catch(Exception ex)
				{
					throw new CannotConnectException(ex);
				}
					
				// The explicit column list fixes the ordinals read below: 0 provaid, 1 marcoid, 2
				// longitude, 3 latitude, 4 label, 5 grupoimagemid, 6 etapaid, 7 zonaexcepcao, 8
				// raio, 9 chk.
				SqlCommand cmd =  new SqlCommand(
                                " SELECT provaid, marcoid, longitude, " +
								" latitude, label, grupoimagemid, etapaid, zonaexcepcao, raio, chk " +   
								" FROM Marco", cn);
				SqlDataReader dr = cmd.ExecuteReader(); 
				SmartDataReader sdr = new SmartDataReader(dr); 

				while (sdr.Read()) 
				{
				    // Arguments are not in column order: etapaid (ordinal 6) is passed third,
				    // ahead of longitude and latitude. The same mapping repeats in every query
				    // method below, so a change to the select list or to the constructor must be
				    // made in all of them.
				    IMarco valor = new Marco(sdr.GetInt32(0),
                                             sdr.GetInt32(1),
                                             sdr.GetInt32(6),
                                             sdr.GetDouble(2),
                                             sdr.GetDouble(3),
                                             sdr.GetString(4),
                                             sdr.GetInt32(5),
                                             sdr.GetBoolean(7),
                                             sdr.GetInt32(8),
                                             sdr.GetBoolean(9)); 
                     
                    structs.Add(valor);
				}

				// Logs the row count; zero is normal when the table is empty.
				log.Debug("Returning "+structs.Count+" Marco");
			}
			catch(SqlException e)
			{
				throw new DBMessage(e.Number); 
			}
			catch(Exception)
			{
				throw; 
			}
			
			finally
			{
				if(cn!=null && cn.State==ConnectionState.Open)
					cn.Close(); 
			}
			return structs; 
		}

	  /// <summary>
	  /// Filters on both prova and etapa. Both values are bound as parameters rather than
	  /// concatenated into the SQL text.
	  /// </summary>
	  public ArrayList GetMarcosByProvaID(int ProvaID, int EtapaID)
	  {
	       SqlConnection cn = null;

			ArrayList structs = new ArrayList(); 

			try
			{		
				// Get and open the connection
				try
				{	
					cn = TELNELIO.ConnectionHelper.DALConnectionManager.GetInstance().Connection;
					if(cn.State != ConnectionState.Open)
						cn.Open();
				}catch(Exception ex)
				{
					throw new CannotConnectException(ex);
				}
					
				// Uses the same column order as GetAllObjects, which the constructor mapping below
				// depends on.
				SqlCommand cmd =  new SqlCommand(
								" SELECT provaID, MarcoID, longitude, latitude, label, grupoimagemid, etapaid, zonaexcepcao, raio, chk " +   
								" FROM Marco where provaid = @provaID and etapaid = @etapaID",cn);
				cmd.Parameters.AddWithValue("@provaID",ProvaID);
		        cmd.Parameters.AddWithValue("@etapaID", EtapaID);
				
				SqlDataReader dr = cmd.ExecuteReader(); 
				SmartDataReader sdr = new SmartDataReader(dr); 

				while (sdr.Read()) 
				{
                    IMarco marco = new Marco(sdr.GetInt32(0),
                                             sdr.GetInt32(1),
                                             sdr.GetInt32(6),
                                             sdr.GetDouble(2),
                                             sdr.GetDouble(3),
                                             sdr.GetString(4),
                                             sdr.GetInt32(5),
                                             sdr.GetBoolean(7),
                                             sdr.GetInt32(8),
                                             sdr.GetBoolean(9));
                     
                    structs.Add(marco);
				}

				// Logs how many rows matched; zero when the prova and etapa pair has no Marcos.
				log.Debug("Returning "+structs.Count+" Marco");
			}
			catch(SqlException e)
			{
				throw new DBMessage(e.Number); 
			}
			catch(Exception)
			{
				throw; 
			}
			
			finally
			{
				if(cn!=null && cn.State==ConnectionState.Open)
					cn.Close(); 
			}
			return structs; 
	  }

      /// <summary>
      /// Return the list of Marcos that are included in the Exclude Zone
      /// </summary>
      public ArrayList GetExcludeMarcosByProvaID(int ProvaID, int EtapaID)
      {
        SqlConnection cn = null;

        ArrayList structs = new ArrayList();

        try
        {
          // Get and open the connection
          try
          {
            cn = TELNELIO.ConnectionHelper.DALConnectionManager.GetInstance().Connection;
            if (cn.State != ConnectionState.Open)
              cn.Open();
          }
          catch (Exception ex)
          {
            throw new CannotConnectException(ex);
          }

          // Same query as GetMarcosByProvaID with zonaexcepcao = 1 added, so only rows with that
          // bit set come back.
          SqlCommand cmd = new SqlCommand(
              " SELECT provaID, MarcoID, longitude, latitude, label, grupoimagemid, etapaid, zonaexcepcao, raio, chk " +
              " FROM Marco where provaid = @provaID and etapaid = @etapaID and zonaexcepcao = 1", cn);
          cmd.Parameters.AddWithValue("@provaID", ProvaID);
          cmd.Parameters.AddWithValue("@etapaID", EtapaID);

          SqlDataReader dr = cmd.ExecuteReader();
          SmartDataReader sdr = new SmartDataReader(dr);

          while (sdr.Read())
          {
            // Uses the same ordinal mapping as the other queries, so ordinal 7 (zonaexcepcao)
            // reads true for every row returned here.
            IMarco marco = new Marco(sdr.GetInt32(0),
                                     sdr.GetInt32(1),
                                     sdr.GetInt32(6),
                                     sdr.GetDouble(2),
                                     sdr.GetDouble(3),
                                     sdr.GetString(4),
                                     sdr.GetInt32(5),
                                     sdr.GetBoolean(7),
                                     sdr.GetInt32(8),
                                     sdr.GetBoolean(9));

            structs.Add(marco);
          }

          // Logs the count of matching exclusion-zone Marcos.
          log.Debug("Returning " + structs.Count + " Marco");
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
          if (cn != null && cn.State == ConnectionState.Open)
            cn.Close();
        }
        return structs;
      }

      /// <summary>
      /// Return the list of Marcos that are checkpoints
      /// </summary>
      public ArrayList GetCheckpointMarcosByProvaID(int ProvaID, int EtapaID)
      {
        SqlConnection cn = null;

        ArrayList structs = new ArrayList();

        try
        {
          // Get and open the connection
          try
          {
            cn = TELNELIO.ConnectionHelper.DALConnectionManager.GetInstance().Connection;
            if (cn.State != ConnectionState.Open)
              cn.Open();
          }
          catch (Exception ex)
          {
            throw new CannotConnectException(ex);
          }

          // Same query as GetMarcosByProvaID with chk = 1 added, so only checkpoint rows are
          // returned.
          SqlCommand cmd = new SqlCommand(
              " SELECT provaID, MarcoID, longitude, latitude, label, grupoimagemid, etapaid, zonaexcepcao, raio, chk " +
              " FROM Marco where provaid = @provaID and etapaid = @etapaID and chk = 1", cn);
          cmd.Parameters.AddWithValue("@provaID", ProvaID);
          cmd.Parameters.AddWithValue("@etapaID", EtapaID);

          SqlDataReader dr = cmd.ExecuteReader();
          SmartDataReader sdr = new SmartDataReader(dr);

          while (sdr.Read())
          {
            // Uses the same mapping as the other queries; ordinal 9 (chk) reads true for every row
            // returned here.
            IMarco marco = new Marco(sdr.GetInt32(0),
                                     sdr.GetInt32(1),
                                     sdr.GetInt32(6),
                                     sdr.GetDouble(2),
                                     sdr.GetDouble(3),
                                     sdr.GetString(4),
                                     sdr.GetInt32(5),
                                     sdr.GetBoolean(7),
                                     sdr.GetInt32(8),
                                     sdr.GetBoolean(9));

            structs.Add(marco);
          }

          log.Debug("Returning " + structs.Count + " Marco");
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
          if (cn != null && cn.State == ConnectionState.Open)
            cn.Close();
        }
        return structs;
      }

      /// <summary>
      /// Returns null when no row matches the three keys; otherwise it returns the mapped Marco.
      /// </summary>
      public IMarco GetMarcosByProvaIDAndMarcoID(int ProvaID, int EtapaID, int marcoID)
      {
          IMarco marco = null;
          SqlConnection cn = null;

          try
          {
              // Get and open the connection
              try
              {
                  cn = TELNELIO.ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                  if (cn.State != ConnectionState.Open)
                      cn.Open();
              }
              catch (Exception ex)
              {
                  throw new CannotConnectException(ex);
              }

              // All three keys appear in the WHERE clause, so a Marco with the same marcoID in
              // another prova or etapa is not returned.
              SqlCommand cmd = new SqlCommand(
                          " SELECT provaID, MarcoID, longitude, latitude, label, grupoimagemID, etapaID, zonaexcepcao, raio, chk " +
                          " FROM Marco where provaid = @provaID and marcoID = @MarcoID and etapaid = @etapaID", cn);
              cmd.Parameters.AddWithValue("@provaID", ProvaID);
              cmd.Parameters.AddWithValue("@etapaID", EtapaID);
              cmd.Parameters.AddWithValue("@MarcoID", marcoID);

              SqlDataReader dr = cmd.ExecuteReader();
              SmartDataReader sdr = new SmartDataReader(dr);

              // Uses if rather than while, so only the first row read is mapped and any further
              // rows are ignored.
              if (sdr.Read())
              {
                  marco = new Marco(sdr.GetInt32(0),
                                          sdr.GetInt32(1),
                                          sdr.GetInt32(6),
                                          sdr.GetDouble(2),
                                          sdr.GetDouble(3),
                                          sdr.GetString(4),
                                          sdr.GetInt32(5),
                                          sdr.GetBoolean(7),
                                          sdr.GetInt32(8),
                                          sdr.GetBoolean(9));
                  // Logged only on a hit; the else branch logs the miss, and marco stays null.
                  log.DebugFormat("Returning Marco {0} ", marco.Label);
              }
              else
                  log.Debug("Marco not found");     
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
              if (cn != null && cn.State == ConnectionState.Open)
                  cn.Close();
          }
          return marco;
      }

      /// <summary>
      /// Replaces all Marco rows of the given prova and etapa with objs in one transaction, so the
      /// delete and every insert commit together or are all rolled back. An empty objs clears the
      /// stage and commits.
      /// </summary>
      public void BulkInsert(int ProvaID, int EtapaID, ArrayList objs)
      {
          SqlConnection cn = null;
          SqlTransaction tran = null;

          // Cria o nome da store procedure com BD default da string de ligacao				
          string sql = "[dbo].[InserirMarco]";

          try
          {
              // Get and open the connection
              try
              {
                  cn = TELNELIO.ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                  if (cn.State != ConnectionState.Open)
                      cn.Open();
              }
              catch (Exception ex)
              {
                  throw new CannotConnectException(ex);
              }

              // Started only after the connection is open. Every command below must have
              // Transaction set to it, because SqlCommand will not execute on a connection that
              // has a pending local transaction otherwise.
              tran = cn.BeginTransaction();

              // Delete all checkpoints and exclusion zone
              string deleteSql = "DELETE FROM Marco WHERE [ProvaID]=@ProvaID AND [EtapaID]=@EtapaID";

              SqlCommand deleteCmd = new SqlCommand(deleteSql, cn);
              deleteCmd.Parameters.AddWithValue("@ProvaID", ProvaID);
              deleteCmd.Parameters.AddWithValue("@EtapaID", EtapaID);
              deleteCmd.Transaction = tran;
              // The delete runs first so the inserts below form the complete new set. It stays
              // uncommitted until Commit.
              deleteCmd.ExecuteNonQuery();

              // foreach casts each element to IMarco. An element of another type throws
              // InvalidCastException, which the general handler answers with a rollback.
              foreach (IMarco marco in objs)
              {
                  // Cria um novo objecto command - efectua o Insert
                  SqlCommand cmd = new SqlCommand(sql, cn);
                  cmd.Transaction = tran;
                  // Prova and etapa come from the method arguments, not from each marco, so every
                  // row lands in the target stage whatever the objects hold.
                  cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(ProvaID));
                  cmd.Parameters.AddWithValue("@etapaID", DBNullValidator.DBNull(EtapaID));
                  cmd.Parameters.AddWithValue("@longitude", DBNullValidator.DBNull(marco.Longitude));
                  cmd.Parameters.AddWithValue("@latitude", DBNullValidator.DBNull(marco.Latitude));
                  cmd.Parameters.AddWithValue("@label", DBNullValidator.DBNull(marco.Label));
                  cmd.Parameters.AddWithValue("@grupoimagemid", DBNullValidator.DBNull(marco.GrupoImagemID));
                  cmd.Parameters.AddWithValue("@zonaexcepcao", DBNullValidator.DBNull(marco.ZonaExcepcao));
                  cmd.Parameters.AddWithValue("@chk", DBNullValidator.DBNull(marco.Checkpoint));
                  cmd.Parameters.AddWithValue("@raio", DBNullValidator.DBNull(marco.Raio));
                  cmd.Parameters.Add("@retValue", SqlDbType.Int);
                  cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                  cmd.CommandType = CommandType.StoredProcedure;
                  cmd.ExecuteNonQuery();

                  int retValue = -1;
                  retValue = (int)cmd.Parameters["@retValue"].Value;
                  // One failed insert ends the loop. The rollback in the handler then undoes the
                  // delete as well, so the stage keeps its previous rows.
                  if (retValue != 1)
                      throw new NotInsertedException("Marco");
              }

              // Nothing, the delete included, becomes visible to other connections until this
              // commit succeeds.
              tran.Commit();
          }
          catch (SqlException e)
          {
              // tran is null when BeginTransaction itself threw, in which case there is nothing to
              // roll back.
              if (tran != null)
                  tran.Rollback();

              throw new DBMessage(e.Number);
          }
          catch (Exception)
          {
              // Also reached for CannotConnectException, where tran is still null, and for
              // NotInsertedException or InvalidCastException from the loop, where the open
              // transaction is rolled back.
              if (tran != null)
                  tran.Rollback();
              throw;
          }

          finally
          {
              // Runs after Commit or Rollback has finished with the transaction, then closes the
              // connection.
              if (cn != null && cn.State == ConnectionState.Open)
                  cn.Close();
          }

      }

      /// <summary>
      /// Returns the recorded route point of the given event and stage that is nearest to the
      /// given coordinates. Only PK_ID is filled on the returned object.
      /// </summary>
      public IRotaGPS  GetApproxRotaID(int ProvaID, int EtapaID, double latitude, double longitude)
      {
          SqlConnection cn = null;
          // Created up front so a route with no points still returns an object, with PK_ID left at
          // whatever RotaGPS sets by default.
          IRotaGPS iRotaGPS = new RotaGPS();

          try
          {
              // Get and open the connection
              try
              {
                  cn = TELNELIO.ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                  if (cn.State != ConnectionState.Open)
                      cn.Open();
              }
              catch (Exception ex)
              {
                  throw new CannotConnectException(ex);
              }

              // Rows are sorted by the sum of the squared longitude and latitude differences. For a
              // target at latitude 1, longitude 2, a row at (1, 2.2) (sum 0.04) comes before a row
              // at (5, 2.1) (sum 16.01).
              string approxSql = @" select ID,  " +
                "(longitude - (@long)) * (longitude - (@long))  as dif1,  " +
                "(latitude - @lat) * ( latitude - @lat ) as dif2, " +
                "latitude, longitude " +
                " from rotagps " +
                " where provaid = @provaID and etapaid = @etapaID " +
                " order by (longitude - (@long)) * (longitude - (@long)) + (latitude - @lat) * ( latitude - @lat ) ";

              // Only ID (ordinal 0) is read below. dif1, dif2, latitude and longitude are selected
              // but this method does not use them.
              SqlCommand cmd = new SqlCommand(approxSql, cn);
              cmd.Parameters.AddWithValue("@provaID", ProvaID);
              cmd.Parameters.AddWithValue("@etapaID", EtapaID);
              // The coordinates are bound as parameters, so the ORDER BY expression is computed by
              // the server for each rotagps row of the stage.
              cmd.Parameters.AddWithValue("@lat", latitude);
              cmd.Parameters.AddWithValue("@long", longitude);

              SqlDataReader dr = cmd.ExecuteReader();
              SmartDataReader sdr = new SmartDataReader(dr);
              // Only the first row, the one with the smallest squared distance, is used. Rows that
              // tie on distance come in an order SQL does not define.
              if (sdr.Read())
              {
                  // PK_ID is the only property set from the database; the other RotaGPS properties
                  // keep their defaults.
                  iRotaGPS.PK_ID = sdr.GetInt32(0);
              }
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
              if (cn != null && cn.State == ConnectionState.Open)
                  cn.Close();
          }
          return iRotaGPS;
      }


		#endregion
	}
}
