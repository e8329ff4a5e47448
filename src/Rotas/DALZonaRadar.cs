/*
 * Stores and loads radar speed zones for one stage, identified by ProvaID and EtapaID, in SQL
 * Server through ADO.NET. Insert, Update and Delete take their values from the IZonaRadar given to
 * the constructor and call stored procedures whose return value must be 1. The read methods run
 * SELECT text and build a ZonaRadar from each row. BulkInsert replaces every zone of a stage
 * inside one transaction. Every method gets its connection from DALConnectionManager, opens it
 * only when it is not already open, and closes it in finally. SQL errors reach the caller as
 * DBMessage carrying the server error number, and connection failures arrive as
 * CannotConnectException.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using SafetyRally.Logger;
using SRODL.Exceptions.DAL;
using TELNELIO.ConnectionHelper;
using TELNELIO.Utils;
using TELNELIO;
using SRODL.Interfaces.Rotas;
using SRODL.ClassDefinition.Rotas;

namespace TELNELIO.Rotas
{
	/// <summary>
	/// The two read methods, GetZonaRadarByPosicaoID and BulkInsert never read pObj, so they behave
	/// the same whatever zone was passed to the constructor.
	/// </summary>
	public class DALZonaRadar : IDALZonaRadar, IDALStructure
	{
        /// <summary>
        /// The zone whose fields feed Insert, Update and Delete. It is read without a null check,
        /// so those three methods fail with NullReferenceException if the constructor received
        /// null, and catch(Exception) rethrows that exception unchanged.
        /// </summary>
        private IZonaRadar pObj;
        private ISRLog log;

        public DALZonaRadar(IZonaRadar obj)
        {
            // The logger is fetched once per instance and is used only for debug tracing.
            log = SRLogManager.GetCommonLogger();
            log.Debug("creating object DALZonaRadar");

            this.pObj = obj;
        }

        #region IDALZonaRadar Members

        public void Insert()
        {
            log.Debug("Initializing ZonaRadar Insert method");

            SqlConnection conn = null;

            try
            {
                #region connect to DB

                // The inner try turns any failure while getting or opening the connection into
                // CannotConnectException, a SqlException from Open included. That exception then
                // leaves through the outer catch(Exception) rethrow, not as DBMessage.
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;

                    // The connection is opened only when it is not already open, because calling
                    // Open on an open SqlConnection throws InvalidOperationException.
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                #endregion

                string _pSQL = "[dbo].[InserirZonaRadar]";
                SqlCommand _pSQLCommand = new SqlCommand(_pSQL, conn);

                // Each property goes through DBNullValidator.DBNull before binding, and the
                // parameter names must match those declared by InserirZonaRadar. ZonaID is not
                // sent, so the procedure supplies the new zone's id.
                _pSQLCommand.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(pObj.ProvaID));
                _pSQLCommand.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(pObj.EtapaID));
                _pSQLCommand.Parameters.AddWithValue("@ZonaNome", DBNullValidator.DBNull(pObj.ZonaNome));
                _pSQLCommand.Parameters.AddWithValue("@PosicaoInicio", DBNullValidator.DBNull(pObj.PosicaoInicio));
                _pSQLCommand.Parameters.AddWithValue("@PosicaoFim", DBNullValidator.DBNull(pObj.PosicaoFim));
                _pSQLCommand.Parameters.AddWithValue("@VelocidadeZona", DBNullValidator.DBNull(pObj.VelocidadeZona));

                // The ReturnValue parameter receives the procedure's RETURN value, so its name
                // does not need to exist in the procedure.
                _pSQLCommand.Parameters.Add("@retValue", SqlDbType.Int);
                _pSQLCommand.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                _pSQLCommand.CommandType = CommandType.StoredProcedure;
                _pSQLCommand.ExecuteNonQuery();

                int nRetValue = -1;
                // This value is read after ExecuteNonQuery because return values are filled in
                // only once the command has run. The cast to int expects the procedure to have
                // returned a value.
                nRetValue = (int)_pSQLCommand.Parameters["@retValue"].Value;

                // Only 1 counts as success. For example, a procedure that returns 0 or -1 ends in
                // NotInsertedException, which catch(Exception) rethrows unchanged.
                if (nRetValue != 1)
                {
                    throw new NotInsertedException("ZonaRadar");
                }

                log.Debug("ZonaRadar insert succeded");
            }
            catch (SqlException e)
            {
                // Only e.Number is handed to DBMessage, so callers see the server error number
                // rather than the SqlException itself.
                throw new DBMessage(e.Number);
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack for CannotConnectException,
                // NotInsertedException and any other failure.
                throw;
            }
            finally
            {
                // This block runs on success and on failure, so the method always leaves the
                // connection closed. The null check covers a failure before conn was assigned.
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        public void Delete()
        {
            log.Debug("Initializing ZonaRadar delete method");

            SqlConnection conn = null;

            try
            {
                #region connect to DB

                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;

                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                #endregion

                // The row to remove is identified by the ProvaID, EtapaID and ZonaID of pObj.
                string pSQL = "[dbo].[ApagarZonaRadar]";
                SqlCommand pSQLCommand = new SqlCommand(pSQL, conn);

                pSQLCommand.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(pObj.ProvaID));
                pSQLCommand.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(pObj.EtapaID));
                pSQLCommand.Parameters.AddWithValue("@ZonaID", DBNullValidator.DBNull(pObj.ZonaID));

                pSQLCommand.Parameters.Add("@retValue", SqlDbType.Int);
                pSQLCommand.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                pSQLCommand.CommandType = CommandType.StoredProcedure;
                pSQLCommand.ExecuteNonQuery();

                int nRetValue = -1;
                nRetValue = (int)pSQLCommand.Parameters["@retValue"].Value;

                // The success rule is the same as in Insert: any value other than 1 throws, and
                // the exception type is NotInsertedException even for a delete.
                if (nRetValue != 1)
                {
                    throw new NotInsertedException("ZonaRadar");
                }

                log.Debug("ZonaRadar delete succeded");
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
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        public void Update()
        {
            log.Debug("Initializing ZonaRadar update method ");

            SqlConnection conn = null;

            try
            {
                #region connect to DB

                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;

                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                #endregion

                // The procedure receives the same fields as Insert plus ZonaID, which selects the
                // row to change.
                string pSQL = "[dbo].[ActualizarZonaRadar]";
                SqlCommand pSQLCommand = new SqlCommand(pSQL, conn);

                pSQLCommand.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(pObj.ProvaID));
                pSQLCommand.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(pObj.EtapaID));
                pSQLCommand.Parameters.AddWithValue("@ZonaNome", DBNullValidator.DBNull(pObj.ZonaNome));
                pSQLCommand.Parameters.AddWithValue("@PosicaoInicio", DBNullValidator.DBNull(pObj.PosicaoInicio));
                pSQLCommand.Parameters.AddWithValue("@PosicaoFim", DBNullValidator.DBNull(pObj.PosicaoFim));
                pSQLCommand.Parameters.AddWithValue("@VelocidadeZona", DBNullValidator.DBNull(pObj.VelocidadeZona));
                pSQLCommand.Parameters.AddWithValue("@ZonaiD", DBNullValidator.DBNull(pObj.ZonaID));

                pSQLCommand.Parameters.Add("@retValue", SqlDbType.Int);
                pSQLCommand.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                pSQLCommand.CommandType = CommandType.StoredProcedure;
                pSQLCommand.ExecuteNonQuery();

                int nRetValue = -1;
                nRetValue = (int)pSQLCommand.Parameters["@retValue"].Value;

                // Any return value other than 1 throws NotInsertedException, as it does in Insert
                // and Delete.
                if (nRetValue != 1)
                {
                    throw new NotInsertedException("ZonaRadar");
                }

                log.Debug("ZonaRadar update succeded");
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
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        public ArrayList GetAllObjects()
        {
            SqlConnection conn = null;
            ArrayList _pObjLst = new ArrayList();

            try
            {
                #region connect to DB

                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;

                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                #endregion

                // This reads every zone of every stage with no filter. The three-part name ties
                // the query to the SafetyRally database.
                SqlCommand _pSQLCommand = new SqlCommand(@"SELECT [ZonaID],[ProvaID],[EtapaID],[zonaNome],[posicaoInicio],[posicaoFim],[velocidadeZona] FROM [SafetyRally].[dbo].[ZonaRadar]", conn);
               
                SqlDataReader _pSQLReader = _pSQLCommand.ExecuteReader();
                // Rows are read through SmartDataReader, a wrapper around the SqlDataReader, and
                // the ordinals below refer to its columns.
                SmartDataReader _pSmartReader = new SmartDataReader(_pSQLReader);

                while (_pSmartReader.Read())
                {
                    // Constructor arguments are positional. Ordinals 0 to 6 follow the SELECT list
                    // (ZonaID, ProvaID, EtapaID, zonaNome, posicaoInicio, posicaoFim,
                    // velocidadeZona), so reordering the SELECT changes which value reaches which
                    // argument.
                    IZonaRadar _p = new ZonaRadar(
                                        _pSmartReader.GetInt32(0),
                                        _pSmartReader.GetInt32(1),
                                        _pSmartReader.GetInt32(2),
                                        _pSmartReader.GetString(3),
                                        _pSmartReader.GetInt32(4),
                                        _pSmartReader.GetInt32(5),
                                        _pSmartReader.GetInt32(6)
                                    );
                    _pObjLst.Add(_p);
                }

                // An empty table yields an empty list, not null.
                log.Debug(string.Format("Returning {0} ZonaRadar", _pObjLst.Count));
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
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }

            return _pObjLst;
        }


        /// <summary>
        /// Returns the zones of one stage. A pair with no rows yields an empty list.
        /// </summary>
        public ArrayList GetZonasRadar(int ProvaID,int EtapaID)
        {
            SqlConnection conn = null;
            ArrayList _pObjLst = new ArrayList();

            try
            {
                #region connect to DB

                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;

                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                #endregion

                SqlCommand _pSQLCommand = new SqlCommand(@"SELECT [ZonaID],[ProvaID],[EtapaID],[zonaNome],[posicaoInicio],[posicaoFim],[velocidadeZona] FROM [SafetyRally].[dbo].[ZonaRadar] WHERE ProvaID=@ProvaID AND EtapaID=@EtapaID", conn);
                // Both ids are bound as parameters instead of being written into the SQL text.
                _pSQLCommand.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(ProvaID));
                _pSQLCommand.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(EtapaID));
               
                SqlDataReader _pSQLReader = _pSQLCommand.ExecuteReader();
                SmartDataReader _pSmartReader = new SmartDataReader(_pSQLReader);

                while (_pSmartReader.Read())
                {
                    IZonaRadar _p = new ZonaRadar(
                                        _pSmartReader.GetInt32(0),
                                        _pSmartReader.GetInt32(1),
                                        _pSmartReader.GetInt32(2),
                                        _pSmartReader.GetString(3),
                                        _pSmartReader.GetInt32(4),
                                        _pSmartReader.GetInt32(5),
                                        _pSmartReader.GetInt32(6)
                                    );
                    _pObjLst.Add(_p);
                }

                log.Debug(string.Format("Returning {0} ZonaRadar", _pObjLst.Count));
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
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }

            return _pObjLst;
        }

        /// <summary>
        /// Replaces the whole zone set of one stage by deleting and then inserting, all in one
        /// transaction, so a failing row leaves the previous set in place. For example, with three
        /// zones where the second insert returns 0, the rollback undoes the first insert and
        /// restores the deleted rows. An empty objs list runs only the delete and commits, leaving
        /// the stage with no zones.
        /// </summary>
        public void BulkInsert(int ProvaID, int EtapaID , ArrayList objs)
        {

            SqlConnection conn = null;
            SqlTransaction trans = null;
            SqlCommand _pSQLCommand = null;

            try
            {
                #region connect to DB

                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;

                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                #endregion

                // From here on every command on this connection must carry trans, because
                // SqlClient refuses to execute a command that lacks the connection's pending local
                // transaction.
                trans = conn.BeginTransaction();

                string pSQL = @"DELETE FROM ZonaRadar WHERE [ProvaID]=@ProvaID AND [EtapaID]=@EtapaID";
                SqlCommand pSQLCommand = new SqlCommand(pSQL, conn);

                // The delete binds the ids directly, without DBNullValidator.
                pSQLCommand.Parameters.AddWithValue("@ProvaID", ProvaID);
                pSQLCommand.Parameters.AddWithValue("@EtapaID", EtapaID);

                pSQLCommand.Transaction = trans;
                pSQLCommand.ExecuteNonQuery();

                // foreach casts each element to IZonaRadar, so an element of any other type throws
                // InvalidCastException and the transaction rolls back.
                foreach (IZonaRadar obj in objs)
                {
                    string _pSQL = "[dbo].[InserirZonaRadar]";
                    _pSQLCommand = new SqlCommand(_pSQL, conn);
                    _pSQLCommand.Transaction = trans;

                    // ProvaID and EtapaID come from the method arguments, not from each object, so
                    // every row lands in the target stage whatever ids the objects hold.
                    _pSQLCommand.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(ProvaID));
                    _pSQLCommand.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(EtapaID));
                    _pSQLCommand.Parameters.AddWithValue("@ZonaNome", DBNullValidator.DBNull(obj.ZonaNome));
                    _pSQLCommand.Parameters.AddWithValue("@PosicaoInicio", DBNullValidator.DBNull(obj.PosicaoInicio));
                    _pSQLCommand.Parameters.AddWithValue("@PosicaoFim", DBNullValidator.DBNull(obj.PosicaoFim));
                    _pSQLCommand.Parameters.AddWithValue("@VelocidadeZona", DBNullValidator.DBNull(obj.VelocidadeZona));

                    _pSQLCommand.Parameters.Add("@retValue", SqlDbType.Int);
                    _pSQLCommand.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                    _pSQLCommand.CommandType = CommandType.StoredProcedure;
                    _pSQLCommand.ExecuteNonQuery();

                    int nRetValue = -1;
                    nRetValue = (int)_pSQLCommand.Parameters["@retValue"].Value;

                    if (nRetValue != 1)
                    {
                        throw new NotInsertedException("ZonaRadar");
                    }
                }

                // The commit is reached only after the delete and every insert succeeded with a
                // return value of 1.
                trans.Commit();
            }
            catch (SqlException e)
            {
                // trans is still null when the connection step failed, so there is nothing to roll
                // back.
                if (trans != null)
                {
                    trans.Rollback();
                }

                throw new DBMessage(e.Number);
            }
            catch (Exception)
            {
                // Any other failure, such as NotInsertedException or CannotConnectException, also
                // rolls back before being rethrown.
                if (trans != null)
                {
                    trans.Rollback();
                }

                throw;
            }
            finally
            {
                // The connection is closed only after the transaction has been committed or rolled
                // back.
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        /// <summary>
        /// Returns the zone of the stage whose inclusive range from posicaoInicio to posicaoFim
        /// contains Posicao, or null when none does. For a zone spanning 100 to 200, the positions
        /// 100 and 200 match and 201 does not.
        /// </summary>
        public IZonaRadar GetZonaRadarByPosicaoID(int ProvaID, int EtapaID, int Posicao)
        {
            SqlConnection conn = null;
            ArrayList _pObjLst = new ArrayList();

            try
            {
                #region connect to DB

                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;

                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                #endregion

                // Both range bounds are inclusive, so a position equal to a zone's start or end
                // matches that zone.
                SqlCommand _pSQLCommand = new SqlCommand(@"SELECT [ZonaID],[ProvaID],[EtapaID],[zonaNome],[posicaoInicio],[posicaoFim],[velocidadeZona] FROM [SafetyRally].[dbo].[ZonaRadar] WHERE ProvaID=@ProvaID AND EtapaID=@EtapaID AND @pos >= posicaoinicio AND @pos <= posicaoFim", conn);
                _pSQLCommand.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(ProvaID));
                _pSQLCommand.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(EtapaID));
                _pSQLCommand.Parameters.AddWithValue("@Pos", DBNullValidator.DBNull(Posicao));
               
                SqlDataReader _pSQLReader = _pSQLCommand.ExecuteReader();
                SmartDataReader _pSmartReader = new SmartDataReader(_pSQLReader);

                // Every matching row is read into the list, but only the first one is returned.
                while (_pSmartReader.Read())
                {
                    IZonaRadar _p = new ZonaRadar(
                                        _pSmartReader.GetInt32(0),
                                        _pSmartReader.GetInt32(1),
                                        _pSmartReader.GetInt32(2),
                                        _pSmartReader.GetString(3),
                                        _pSmartReader.GetInt32(4),
                                        _pSmartReader.GetInt32(5),
                                        _pSmartReader.GetInt32(6)
                                    );
                    _pObjLst.Add(_p);
                }

                log.Debug(string.Format("Returning {0} ZonaRadar", _pObjLst.Count));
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
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }

            // When ranges overlap, more than one row can match, and with no ORDER BY the query
            // does not fix which row comes first.
            if (_pObjLst.Count > 0)
            {
                return (IZonaRadar)_pObjLst[0];
            }
            else
            {
                return null;
            }
        }

        #endregion

    }
}
