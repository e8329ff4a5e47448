/*
 * Stores and queries infraction records in SQL Server. Insert, Update and Delete send the fields
 * of the IInfraccao given to the constructor to stored procedures. The query methods run SQL text
 * and add one new object per result row to an ArrayList. Every method gets its connection from
 * DALConnectionManager, opens it if it is not already open, and closes it in a finally block.
 * Failures while getting or opening the connection become CannotConnectException, SqlExceptions
 * from commands become DBMessage carrying the server error number, and other exceptions propagate
 * unchanged. Only BulkInsert uses a transaction, so its delete and inserts commit or roll back
 * together.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

using SRODL.ClassDefinition.Rotas;
using SRODL.Interfaces.Rotas;
using SRODL.Exceptions.DAL;

using TELNELIO.Utils;
using TELNELIO.ConnectionHelper;

using SafetyRally.Logger;

namespace TELNELIO.Rotas
{
    /// <summary>
    /// DAL companion object created for the class Infraccao.
    /// </summary>
    public class DALInfraccao : IDALInfraccao, IDALStructure
	{
        /// <summary>
        /// The record that Insert, Update and Delete take their parameter values from; the query
        /// methods declare their own local objects and do not touch it.
        /// </summary>
        private IInfraccao pInfraccao;
        private ISRLog log = null;

		/// <summary>
        /// Initializes a new instance of the <see cref="DALInfraccao" />
        /// class.  You must supply an initialized ModelBase object.
		/// </summary>
        /// <param name="pInfraccao">ModelBase The object</param>
        public DALInfraccao(IInfraccao pInfraccao)
        {
            log = SRLogManager.GetCommonLogger();

            log.Debug("creating object DALInfraccao");

            // Stored without a null check, so a null record only fails later, when Insert, Update
            // or Delete read its properties.
            this.pInfraccao = pInfraccao;
		}


        /// <summary>
        /// Insert the object to the database
        /// </summary>
        public void Insert()
        {
            log.Debug("Initializing Infraccao Insert method");

            // Declared outside the try so the finally block can reach it; it stays null if getting
            // the connection throws.
            SqlConnection _cnn = null;

            try
            {
                // The inner try wraps any failure to get or open the connection in
                // CannotConnectException. SqlException is sealed, so that wrapper never matches
                // the SqlException handler below and reaches the caller unchanged through the
                // general catch.
                try
                {
                    _cnn = DALConnectionManager.GetInstance().Connection;
                    // Opening a SqlConnection that is already open throws, hence the state check
                    // before Open.
                    if (_cnn.State!=ConnectionState.Open)_cnn.Open();
                }
                catch(Exception ex){
                    throw new CannotConnectException(ex);
                }

                string strSql = "[dbo].[InserirInfraccao]";
                SqlCommand cmd = new SqlCommand(strSql, _cnn);

                // Each property passes through DBNullValidator.DBNull before it is bound. With a
                // stored procedure, parameters bind by name to the procedure's declared
                // parameters, so the names must match but their order here does not matter.
                cmd.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(pInfraccao.ProvaID));

                cmd.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(pInfraccao.EtapaID));

                cmd.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(pInfraccao.VeiculoID));

                cmd.Parameters.AddWithValue("@tipoinfraccao", DBNullValidator.DBNull(pInfraccao.TipoInfraccao));

                cmd.Parameters.AddWithValue("@zonaiD", DBNullValidator.DBNull(pInfraccao.ZonaID));

                cmd.Parameters.AddWithValue("@velocidade", DBNullValidator.DBNull(pInfraccao.Velocidade));

                cmd.Parameters.AddWithValue("@rotaiD", DBNullValidator.DBNull(pInfraccao.RotaID));

                cmd.Parameters.AddWithValue("@distancia", DBNullValidator.DBNull(pInfraccao.Distancia));


                cmd.Parameters.AddWithValue("@penalizacao", DBNullValidator.DBNull(pInfraccao.Penalizacao));

                // A ReturnValue parameter captures the procedure's RETURN value, which is read
                // after execution as the success indicator.
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;


                // The command text is only a procedure name, so the type must be StoredProcedure
                // for the procedure to be called with the bound parameters and to fill the return
                // value.
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.ExecuteNonQuery();
                int _rowCount =-1;
				// The procedure must return exactly 1. Any other value raises
				// NotInsertedException, including 0, which SQL Server returns when a procedure has
				// no RETURN statement. The check runs after the procedure has executed, and
				// nothing here undoes its work.
				_rowCount = (int)(cmd.Parameters["@retValue"].Value);
            	if (_rowCount != 1){
                    throw new NotInsertedException("Infraccao");
                }
				
                log.Debug("Infraccao insert succeded");
            }
            catch (SqlException SqlEx)
            {
                // Only the server error number goes into DBMessage; the SqlException itself and
                // its message text are not passed on.
                throw new DBMessage(SqlEx.Number);
            }
            catch (Exception E)
            {
                // A bare throw keeps the original stack trace of NotInsertedException,
                // CannotConnectException or any other non-SQL error.
                throw;
            }
            finally
            {
                // Runs on success and on failure. The null check covers a failure before the
                // connection was obtained.
                if (_cnn != null)
                    if (_cnn.State == ConnectionState.Open)
                        _cnn.Close();
            }
        }


        /// <summary>
        /// Remove the object from the database
        /// </summary>
        public void Delete()
        {
            log.Debug("Initializing Infraccao delete method");
			
            SqlConnection _cnn = null;

            try
            {
                try
                {
                    _cnn = DALConnectionManager.GetInstance().Connection;
                    if (_cnn.State!=ConnectionState.Open)_cnn.Open();
                }
                catch(Exception ex){
                    throw new CannotConnectException(ex);
                }

                // The row is identified by ProvaID, EtapaID and InfraccaoID from the held record;
                // no other field is sent.
                string strSql = "[dbo].[ApagarInfraccao]";
                SqlCommand cmd = new SqlCommand(strSql, _cnn);

                cmd.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(pInfraccao.ProvaID));
                
                cmd.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(pInfraccao.EtapaID));
                
                cmd.Parameters.AddWithValue("@InfraccaoID", DBNullValidator.DBNull(pInfraccao.InfraccaoID));
                
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                
                cmd.CommandType = CommandType.StoredProcedure;
                
                cmd.ExecuteNonQuery();
                int _rowCount =-1;
				_rowCount = (int)(cmd.Parameters["@retValue"].Value);
            	// A return value other than 1 is reported with the same NotInsertedException that
            	// Insert uses.
            	if (_rowCount != 1){
                    throw new NotInsertedException("Infraccao");
                }
				
                log.Debug("Infraccao delete succeded");
            }
            catch (SqlException SqlEx)
            {
                throw new DBMessage(SqlEx.Number);
            }
            catch (Exception E)
            {
                throw;
            }
            finally
            {
                if (_cnn != null)
                    if (_cnn.State == ConnectionState.Open)
                        _cnn.Close();
            }
        }


        /// <summary>
        /// Update the object to the database
        /// </summary>
		public void Update()
        {
            log.Debug("Initializing Infraccao update method ");

            SqlConnection _cnn = null;

            try
            {
                try
                {
                    _cnn = DALConnectionManager.GetInstance().Connection;
                    if (_cnn.State != ConnectionState.Open) _cnn.Open();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                string strSql = "[dbo].[ActualizarInfraccao]";
                SqlCommand cmd = new SqlCommand(strSql, _cnn);

                cmd.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(pInfraccao.ProvaID));

                cmd.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(pInfraccao.EtapaID));

                // Unlike Insert, InfraccaoID is sent here, together with the two other keys and
                // every other field, so the procedure receives all values even for fields that did
                // not change.
                cmd.Parameters.AddWithValue("@InfraccaoID", DBNullValidator.DBNull(pInfraccao.InfraccaoID));
                
                cmd.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(pInfraccao.VeiculoID));

                cmd.Parameters.AddWithValue("@tipoinfraccao", DBNullValidator.DBNull(pInfraccao.TipoInfraccao));

                cmd.Parameters.AddWithValue("@zonaiD", DBNullValidator.DBNull(pInfraccao.ZonaID));

                cmd.Parameters.AddWithValue("@velocidade", DBNullValidator.DBNull(pInfraccao.Velocidade));

                cmd.Parameters.AddWithValue("@rotaiD", DBNullValidator.DBNull(pInfraccao.RotaID));

                cmd.Parameters.AddWithValue("@distancia", DBNullValidator.DBNull(pInfraccao.Distancia));


                cmd.Parameters.AddWithValue("@penalizacao", DBNullValidator.DBNull(pInfraccao.Penalizacao));


                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.ExecuteNonQuery();
                int _rowCount = -1;
                // Same success rule as Insert: the procedure must return exactly 1, or
                // NotInsertedException is raised.
                _rowCount = (int)(cmd.Parameters["@retValue"].Value);
                if (_rowCount != 1)
                {
                    throw new NotInsertedException("Infraccao");
                }

                log.Debug("Infraccao update succeded");
            }
            catch (SqlException SqlEx)
            {
                throw new DBMessage(SqlEx.Number);
            }
            catch (Exception E)
            {
                throw;
            }
            finally
            {
                if (_cnn != null)
                    if (_cnn.State == ConnectionState.Open)
                        _cnn.Close();
            }
        }

        /// <summary>
        /// GetAllInfraccao
        /// </summary>
        /// <returns>
        /// ArrayList
        /// </returns>
        public ArrayList GetAllObjects()
        {

            SqlConnection _cnn = null;
            // Created before the try, so a table with no rows yields an empty list rather than
            // null.
            ArrayList list = new ArrayList();

            try
            {

                try
                {
                    _cnn = DALConnectionManager.GetInstance().Connection;
                    if (_cnn.State != ConnectionState.Open) _cnn.Open();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }


                // There is no WHERE clause, so every infraction of every event and stage is
                // loaded. The column order here must match the ordinals 0 to 9 read below.
                string strSql = "SELECT [ProvaID],[EtapaID],[InfraccaoID],[VeiculoID],[TipoInfraccao],[ZonaID], [Velocidade], [RotaID], [Distancia], [Penalizacao] "+
                                "FROM [SafetyRally].[dbo].[Infraccoes]";

                SqlCommand cmd = new SqlCommand(strSql, _cnn);

                SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.Default);
                
                SmartDataReader _reader = new SmartDataReader(rdr);

                while (_reader.Read())
                {
                    // Columns map by position onto the Infraccao constructor. Distancia, at
                    // ordinal 8, is read as a double and all the others as Int32, so a change to a
                    // column's type or position needs the matching Get call changed too.
                    IInfraccao pInfraccao = new Infraccao(
						//ProvaID
						_reader.GetInt32(0),
						//EtapaID
						_reader.GetInt32(1),
						//InfraccaoID
						_reader.GetInt32(2),
						//VeiculoID
						_reader.GetInt32(3),
						//TipoInfraccao
						_reader.GetInt32(4),
						//ZonaID
						_reader.GetInt32(5),
						//Velocidade
						_reader.GetInt32(6),
						//RotaID
						_reader.GetInt32(7),
						//Distancia
						_reader.GetDouble(8),
						//Penalizacao
						_reader.GetInt32(9)
						);
                    

                    list.Add(pInfraccao);
                }
                log.Debug(string.Format("Returning {0} Infraccao", list.Count));
            }
            catch (SqlException SqlEx)
            {
                throw new DBMessage(SqlEx.Number);
            }
            catch (Exception E)
            {
                throw;
            }
            finally
            {
                if (_cnn != null)
                    if (_cnn.State == ConnectionState.Open)
                        _cnn.Close();
            }

            // The list holds fully built objects, so it stays usable after the connection is
            // closed in finally.
            return list;
        }


        /// <summary>
        /// GetInfraccaoByProvaID
        /// </summary>
        /// <returns>
        /// ArrayList
        /// </returns>
        public ArrayList GetInfraccaoByProvaID(int ProvaID, int EtapaID)
        {

            SqlConnection _cnn = null;
            ArrayList list = new ArrayList();

            try
            {

                try
                {
                    _cnn = DALConnectionManager.GetInstance().Connection;
                    if (_cnn.State != ConnectionState.Open) _cnn.Open();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }


                // The inner join keeps only infractions whose RotaID matches a rotagps id in the
                // same event and stage. It sorts by vehicle and then by G.data ascending. For
                // example, all rows of vehicle 3 come before those of vehicle 5, each group
                // ordered by its route row's data value.
                string strSql = "SELECT I.[ProvaID],I.[EtapaID],I.[InfraccaoID],I.[VeiculoID],I.[TipoInfraccao],I.[ZonaID], I.[Velocidade], I.[RotaID], I.[Distancia], I.[Penalizacao] "+
								"FROM [SafetyRally].[dbo].[Infraccoes] as I, rotagps as G "+
								"WHERE I.ProvaID=@ProvaID AND I.EtapaID=@EtapaID "+
								"AND I.provaid = G.provaid and I.etapaid = G.etapaid and i.rotaid = G.id "+
								"order by I.veiculoid, G.data asc";

                SqlCommand cmd = new SqlCommand(strSql, _cnn);
                // The int arguments also pass through DBNullValidator.DBNull, as the record fields
                // do in the write methods.
                cmd.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(ProvaID));
                cmd.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(EtapaID));

                SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.Default);
                
                SmartDataReader _reader = new SmartDataReader(rdr);

                while (_reader.Read())
                {
                    IInfraccao pInfraccao = new Infraccao(
						//ProvaID
						_reader.GetInt32(0),
						//EtapaID
						_reader.GetInt32(1),
						//InfraccaoID
						_reader.GetInt32(2),
						//VeiculoID
						_reader.GetInt32(3),
						//TipoInfraccao
						_reader.GetInt32(4),
						//ZonaID
						_reader.GetInt32(5),
						//Velocidade
						_reader.GetInt32(6),
						//RotaID
						_reader.GetInt32(7),
						//Distancia
						_reader.GetDouble(8),
						//Penalizacao
						_reader.GetInt32(9)
						);
                    

                    list.Add(pInfraccao);
                }
            }
            catch (SqlException SqlEx)
            {
                throw new DBMessage(SqlEx.Number);
            }
            catch (Exception E)
            {
                throw;
            }
            finally
            {
                if (_cnn != null)
                    if (_cnn.State == ConnectionState.Open)
                        _cnn.Close();
            }

            return list;
        }
		
		/// <summary>
        /// BulkInsert do array de infraccoes
        /// </summary>
        /// <param name="ListaInfraccoes"></param>
        public void BulkInsert(int ProvaID, int EtapaID, int VeiculoID, int TipoInfraccaoID, ArrayList ListaInfraccoes)
        {

            SqlConnection _cnn = null;
            // Stays null until BeginTransaction succeeds; the catch blocks test it so a connection
            // failure does not attempt a rollback.
            SqlTransaction _transaction = null;

            try
            {

				try
                {
                    _cnn = DALConnectionManager.GetInstance().Connection;
                    if (_cnn.State != ConnectionState.Open) _cnn.Open();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

				// Begun only after the connection is open. SqlClient refuses to run a command on a
				// connection that has a pending local transaction unless the command is enlisted
				// in it, so each command below sets Transaction.
				_transaction = _cnn.BeginTransaction();
				
				//1- Primeiro Apagar as Infraccoes
				String strDel = "DELETE FROM Infraccoes WHERE [ProvaID]=@ProvaID AND [EtapaID]=@EtapaID AND [VeiculoID]=@VeiculoID AND [TipoInfraccao]=@TipoInfraccaoID";
				
				// Clears every existing infraction for this event, stage, vehicle and type before
				// the list is written, so calling again with the same keys replaces the rows
				// instead of adding duplicates.
				SqlCommand cmdDel = new SqlCommand(strDel, _cnn);
                // The delete uses the method arguments, while each insert uses the item's own
                // ProvaID, EtapaID, VeiculoID and TipoInfraccao. The two match only when the items
                // carry the same keys as the arguments.
                cmdDel.Parameters.AddWithValue("@ProvaID", ProvaID);
				cmdDel.Parameters.AddWithValue("@EtapaID", EtapaID);
				cmdDel.Parameters.AddWithValue("@VeiculoID", VeiculoID);
				cmdDel.Parameters.AddWithValue("@TipoInfraccaoID", TipoInfraccaoID);
				
				cmdDel.Transaction = _transaction;
				
				cmdDel.ExecuteNonQuery();

				//2- Depois Guardar as infraccoes

                foreach (IInfraccao pInfraccao in ListaInfraccoes)
                {
					// foreach casts each item to IInfraccao, so an item of another type throws
					// InvalidCastException and rolls the whole batch back. An empty list leaves
					// only the delete, which is still committed.
					String strSql = "[dbo].[InserirInfraccao]";
					SqlCommand cmd = new SqlCommand(strSql, _cnn);
					
					cmd.Transaction = _transaction;
					
                    cmd.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(pInfraccao.ProvaID));

                    cmd.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(pInfraccao.EtapaID));
                    
                    cmd.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(pInfraccao.VeiculoID));
                    
                    cmd.Parameters.AddWithValue("@tipoinfraccao", DBNullValidator.DBNull(pInfraccao.TipoInfraccao));
                    
                    cmd.Parameters.AddWithValue("@zonaiD", DBNullValidator.DBNull(pInfraccao.ZonaID));
                    
                    cmd.Parameters.AddWithValue("@velocidade", DBNullValidator.DBNull(pInfraccao.Velocidade));
                    
                    cmd.Parameters.AddWithValue("@rotaiD", DBNullValidator.DBNull(pInfraccao.RotaID));
                    
                    cmd.Parameters.AddWithValue("@distancia", DBNullValidator.DBNull(pInfraccao.Distancia));
                    
                    cmd.Parameters.AddWithValue("@penalizacao", DBNullValidator.DBNull(pInfraccao.Penalizacao));
                    
					
					cmd.Parameters.Add("@retValue", SqlDbType.Int);
					cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
					
					
					cmd.CommandType = CommandType.StoredProcedure;
					
					cmd.ExecuteNonQuery();
					int _rowCount =-1;
					_rowCount = (int)(cmd.Parameters["@retValue"].Value);
					// A return value other than 1 for any item stops the loop. Through the general
					// catch, it rolls back the delete and every earlier insert.
					if (_rowCount != 1){
						throw new NotInsertedException("Infraccao");
					}
                }
				
                // Reached only after the delete and every insert have succeeded.
                _transaction.Commit();
            }
            catch (SqlException SqlEx)
            {
                // The rollback undoes the delete as well as the inserts. The exception is then
                // translated or rethrown like in the other methods.
                if (_transaction!=null)
                    _transaction.Rollback();
                    
                throw new DBMessage(SqlEx.Number);
            }
            catch (Exception E)
            {
                if (_transaction!=null)
                    _transaction.Rollback();
                    
                throw;
            }
            finally
            {
                if (_cnn != null)
                    if (_cnn.State == ConnectionState.Open)
                        _cnn.Close();
            }

        }




        /// <summary>
        /// GetInfraccoesByZonaParticipante
        /// </summary>
        /// <returns>
        /// ArrayList
        /// </returns>
        public ArrayList GetInfraccoesByZonaParticipante(int ProvaID, int EtapaID, int ZonaID, int VeiculoID, int tipoInfraccao)
        {

            SqlConnection _cnn = null;
            ArrayList list = new ArrayList();

            try
            {

                try
                {
                    _cnn = DALConnectionManager.GetInstance().Connection;
                    if (_cnn.State != ConnectionState.Open) _cnn.Open();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

				// First query: the zone's start and end positions in this event and stage, which
				// become the ZonaID bounds of the second query.
				String strSqlPos = "select posicaoinicio, posicaofim "
									+"from zonaradar "
									+"where provaid = @ProvaID "
									+"and etapaid = @EtapaID "
									+"and zonaID = @ZonaID ";
									
				SqlCommand cmdPos = new SqlCommand(strSqlPos, _cnn);
                cmdPos.Parameters.AddWithValue("@ProvaID", ProvaID);
                cmdPos.Parameters.AddWithValue("@EtapaID", EtapaID);
                cmdPos.Parameters.AddWithValue("@ZonaID", ZonaID);

                SqlDataReader rdrPos = cmdPos.ExecuteReader(CommandBehavior.Default);
                
                SmartDataReader rPos = new SmartDataReader(rdrPos);
                
                // The -1 values are never used: they are either overwritten by the zone row or the
                // method throws first.
                int prZonaInicio = -1;
                int prZonaFim = -1;
                
                // Only the first zone row is used. With no matching zone, a plain Exception is
                // thrown, which the general catch rethrows unchanged instead of turning it into
                // DBMessage.
                if (rPos.Read()){
                	prZonaInicio = rPos.GetInt32(0);
					prZonaFim = rPos.GetInt32(1);
                }else{
                	throw new Exception("Erro ao obter posições");
                }
                
                // The first reader must be closed before the second command runs on the same
                // connection. SqlClient allows one open reader per connection unless multiple
                // active result sets are enabled.
                rdrPos.Close();

                // Both bounds are inclusive. With posicaoinicio 10 and posicaofim 14, the
                // vehicle's infractions of the given type with ZonaID 10, 11, 12, 13 or 14 are
                // returned.
                String strSql = "SELECT [ProvaID],[EtapaID],[InfraccaoID],[VeiculoID],[TipoInfraccao],[ZonaID], [Velocidade], [RotaID], [Distancia], [Penalizacao] "+
                                "FROM [SafetyRally].[dbo].[Infraccoes] "+
								"WHERE [ProvaID]=@ProvaID "+
								"AND [ZonaID]>=@ZonaInicio "+
								"AND [ZonaID]<=@ZonaFim "+
								"AND [EtapaID]=@EtapaID "+
								"AND [VeiculoID]=@VeiculoID "+
								"and TipoInfraccao = @tipoInfr";

                SqlCommand cmd = new SqlCommand(strSql, _cnn);
                cmd.Parameters.AddWithValue("@ProvaID", ProvaID);
                cmd.Parameters.AddWithValue("@EtapaID", EtapaID);
                cmd.Parameters.AddWithValue("@VeiculoID", VeiculoID);
                cmd.Parameters.AddWithValue("@ZonaInicio", prZonaInicio);
                cmd.Parameters.AddWithValue("@ZonaFim", prZonaFim);
                
                cmd.Parameters.AddWithValue("@tipoInfr", tipoInfraccao);

                SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.Default);
                
                SmartDataReader _reader = new SmartDataReader(rdr);

                while (_reader.Read())
                {
                    IInfraccao pInfraccao = new Infraccao(
						//ProvaID
						_reader.GetInt32(0),
						//EtapaID
						_reader.GetInt32(1),
						//InfraccaoID
						_reader.GetInt32(2),
						//VeiculoID
						_reader.GetInt32(3),
						//TipoInfraccao
						_reader.GetInt32(4),
						//ZonaID
						_reader.GetInt32(5),
						//Velocidade
						_reader.GetInt32(6),
						//RotaID
						_reader.GetInt32(7),
						//Distancia
						_reader.GetDouble(8),
						//Penalizacao
						_reader.GetInt32(9)
						);
                    

                    list.Add(pInfraccao);
                }
                log.Debug(string.Format("Returning {0} Infraccao", list.Count));
            }
            catch (SqlException SqlEx)
            {
                throw new DBMessage(SqlEx.Number);
            }
            catch (Exception E)
            {
                throw;
            }
            finally
            {
                if (_cnn != null)
                    if (_cnn.State == ConnectionState.Open)
                        _cnn.Close();
            }

            return list;
        }




        /// <summary>
        /// GetParticipacaoProvaComInfraccoes
        /// </summary>
        /// <returns>
        /// ArrayList
        /// </returns>
        public ArrayList GetParticipacaoProvaComInfraccoes(int ProvaID, int EtapaID, int ZonaID)
        {

            SqlConnection _cnn = null;
            ArrayList list = new ArrayList();

            try
            {

                try
                {
                    _cnn = DALConnectionManager.GetInstance().Connection;
                    if (_cnn.State != ConnectionState.Open) _cnn.Open();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }


                // The subquery collects the distinct vehicles that have an infraction in the stage
                // with a ZonaID inside the zone's position range. The outer query returns the
                // participation rows for those vehicles in the event. The zone is looked up in the
                // same event and stage.
                String strSql = "select pilotoid, equipaid, safetyboxid, veiculoid, provaid, estadoparticipacaoid "
								+"from participacaoprova "
								+"where provaid = @ProvaID and veiculoID in ( select distinct I.veiculoid "
								+"from infraccoes I, "
								+"( select posicaoinicio as Ini, posicaofim as Fim from zonaradar where zonaid = @ZonaID and provaid = @ProvaID and etapaid = @EtapaID ) R "
								+"where I.provaid = @ProvaID "
								+"and i.etapaid = @EtapaID "
								+"and I.zonaid >= R.Ini "
								+"and I.zonaid <= R.Fim )";

                SqlCommand cmd = new SqlCommand(strSql, _cnn);
                // @ProvaID appears three times in the text and @EtapaID twice. Each named
                // parameter is bound once, and SQL Server uses that value at every occurrence.
                cmd.Parameters.AddWithValue("@ProvaID", ProvaID);
                cmd.Parameters.AddWithValue("@EtapaID", EtapaID);
                cmd.Parameters.AddWithValue("@ZonaID", ZonaID);

                SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.Default);
                
                SmartDataReader _reader = new SmartDataReader(rdr);

                while (_reader.Read())
                {
                    // Each row becomes a new ParticipacaoProva with properties set from ordinals 0
                    // to 5 in select-list order, so reordering the selected columns requires
                    // reordering these assignments.
                    SRODL.ClassDefinition.Provas.IParticipacaoProva prP = new SRODL.ClassDefinition.Provas.ParticipacaoProva();
                    
                    prP.PilotoID = _reader.GetInt32(0);
					prP.EquipaID = _reader.GetInt32(1);
					prP.SafetyBoxID = _reader.GetInt32(2);
					prP.VeiculoID = _reader.GetInt32(3);
					prP.ProvaID = _reader.GetInt32(4);
					prP.EstadoParticiacaoID = _reader.GetInt32(5);
					
                    list.Add(prP);
                }
                log.Debug(string.Format("Returning {0} Infraccao", list.Count));
            }
            catch (SqlException SqlEx)
            {
                throw new DBMessage(SqlEx.Number);
            }
            catch (Exception E)
            {
                throw;
            }
            finally
            {
                if (_cnn != null)
                    if (_cnn.State == ConnectionState.Open)
                        _cnn.Close();
            }

            return list;
        }
		
		
		
        /// <summary>
        /// GetInfraccaoByProvaIDAndTipoInfraccaoID
        /// </summary>
        /// <returns>
        /// ArrayList
        /// </returns>
        public ArrayList GetInfraccaoByProvaIDAndTipoInfraccaoID(int ProvaID, int EtapaID, int TipoInfraccaoID)
        {

            SqlConnection _cnn = null;
            ArrayList list = new ArrayList();

            try
            {

                try
                {
                    _cnn = DALConnectionManager.GetInstance().Connection;
                    if (_cnn.State != ConnectionState.Open) _cnn.Open();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }


                // Same join and ordering as GetInfraccaoByProvaID, plus a filter on TipoInfraccao.
                // Infractions with no matching rotagps row are likewise left out.
                string strSql = "SELECT I.[ProvaID],I.[EtapaID],I.[InfraccaoID],I.[VeiculoID],I.[TipoInfraccao],I.[ZonaID], I.[Velocidade], I.[RotaID], I.[Distancia], I.[Penalizacao] "+
								"FROM [SafetyRally].[dbo].[Infraccoes] as I, rotagps as G "+
								"WHERE I.ProvaID=@ProvaID AND I.EtapaID=@EtapaID "+
								"AND I.provaid = G.provaid and I.etapaid = G.etapaid and i.rotaid = G.id "+
								"AND I.TipoInfraccao = @TipoID "+
								"order by I.veiculoid, G.data asc";

                SqlCommand cmd = new SqlCommand(strSql, _cnn);
                cmd.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(ProvaID));
                cmd.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(EtapaID));
                cmd.Parameters.AddWithValue("@TipoID", DBNullValidator.DBNull(TipoInfraccaoID));

                SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.Default);
                
                SmartDataReader _reader = new SmartDataReader(rdr);

                while (_reader.Read())
                {
                    IInfraccao pInfraccao = new Infraccao(
						//ProvaID
						_reader.GetInt32(0),
						//EtapaID
						_reader.GetInt32(1),
						//InfraccaoID
						_reader.GetInt32(2),
						//VeiculoID
						_reader.GetInt32(3),
						//TipoInfraccao
						_reader.GetInt32(4),
						//ZonaID
						_reader.GetInt32(5),
						//Velocidade
						_reader.GetInt32(6),
						//RotaID
						_reader.GetInt32(7),
						//Distancia
						_reader.GetDouble(8),
						//Penalizacao
						_reader.GetInt32(9)
						);
                    
                    
                    
                    list.Add(pInfraccao);
                }
            }
            catch (SqlException SqlEx)
            {
                throw new DBMessage(SqlEx.Number);
            }
            catch (Exception E)
            {
                throw;
            }
            finally
            {
                if (_cnn != null)
                    if (_cnn.State == ConnectionState.Open)
                        _cnn.Close();
            }

            return list;
        }
		
		
		/// <summary>
        /// deleteByProvaAndEtapaAndVeiculoAndTipoInfraccao
        /// </summary>
        public void deleteByProvaAndEtapaAndVeiculoAndTipoInfraccao(int ProvaID, int EtapaID, int VeiculoID, int tipoInfraccao)
        {
            log.Debug("Initializing Infraccao delete method");
			
            SqlConnection _cnn = null;

            try
            {
                try
                {
                    _cnn = DALConnectionManager.GetInstance().Connection;
                    if (_cnn.State!=ConnectionState.Open)_cnn.Open();
                }
                catch(Exception ex){
                    throw new CannotConnectException(ex);
                }

                // Deletes through a stored procedure keyed by event, stage, vehicle and type. It
                // runs outside any transaction, unlike the equivalent delete inside BulkInsert.
                string strSql = "[dbo].[ApagarInfraccaoTipoInfraccao]";
                SqlCommand cmd = new SqlCommand(strSql, _cnn);

                cmd.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(ProvaID));
                
                cmd.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(EtapaID));
                
                cmd.Parameters.AddWithValue("@VeiculoID", DBNullValidator.DBNull(VeiculoID));
                
                cmd.Parameters.AddWithValue("@TipoInfraccao", DBNullValidator.DBNull(tipoInfraccao));
                
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                
                cmd.CommandType = CommandType.StoredProcedure;
                
                cmd.ExecuteNonQuery();
                int _rowCount =-1;
				_rowCount = (int)(cmd.Parameters["@retValue"].Value);
            	// Succeeds only when the procedure returns exactly 1; any other value raises
            	// NotInsertedException. The check runs after the procedure has executed, and
            	// nothing here undoes its work.
            	if (_rowCount != 1){
                    throw new NotInsertedException("Infraccao");
                }
				
                log.Debug("Infraccao delete succeded");
            }
            catch (SqlException SqlEx)
            {
                throw new DBMessage(SqlEx.Number);
            }
            catch (Exception E)
            {
                throw;
            }
            finally
            {
                if (_cnn != null)
                    if (_cnn.State == ConnectionState.Open)
                        _cnn.Close();
            }
        }
    }
}
