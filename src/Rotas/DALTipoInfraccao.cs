/*
 * Reads infraction types from the TipoInfraccao table. The write methods always throw
 * InvalidOperationException, so the class only lists all types or fetches one by id. Both queries
 * get the connection from DALConnectionManager, open it if needed and close it in finally. They
 * turn connection failures into CannotConnectException and SqlExceptions into DBMessage carrying
 * the server error number.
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
    /// DAL companion object created for the class TipoInfraccao.
    /// </summary>
    public class DALTipoInfraccao : IDALTipoInfraccao, IDALStructure
	{
        private ITipoInfraccao pTipoInfraccao;
        private ISRLog log = null;

		/// <summary>
        /// Initializes a new instance of the <see cref="DALTipoInfraccao" />
        /// class.  You must supply an initialized ModelBase object.
		/// </summary>
        /// <param name="pInfraccao">ModelBase The object</param>
        public DALTipoInfraccao(ITipoInfraccao pInfraccao)
        {
            log = SRLogManager.GetCommonLogger();

            log.Debug("creating object DALTipoInfraccao");

            this.pTipoInfraccao = pInfraccao;
		}


        /// <summary>
        /// Insert the object to the database
        /// </summary>
        public void Insert()
        {
            // Every call throws, so infraction types cannot be created through this class; Delete
            // and Update behave the same way.
            throw new InvalidOperationException("SafetyRally - Method could not be used");
        }


        /// <summary>
        /// Remove the object from the database
        /// </summary>
        public void Delete()
        {
            throw new InvalidOperationException("SafetyRally - Method could not be used");
        }


        /// <summary>
        /// Update the object to the database
        /// </summary>
		public void Update()
        {
            throw new InvalidOperationException("SafetyRally - Method could not be used");
        }

        /// <summary>
        /// GetAllTipoInfraccao
        /// </summary>
        /// <returns>
        /// ArrayList
        /// </returns>
        public ArrayList GetAllObjects()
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


                // Loads every type without a filter. Ordinal 0 is the id and ordinal 1 the tipo
                // text, passed in that order to the TipoInfraccao constructor.
                string strSql = "SELECT [tipoInfraccaoID],[tipo] "+
                                "FROM [SafetyRally].[dbo].[TipoInfraccao]";

                SqlCommand cmd = new SqlCommand(strSql, _cnn);

                SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.Default);
                
                SmartDataReader _reader = new SmartDataReader(rdr);

                while (_reader.Read())
                {
                    ITipoInfraccao tipoInfraccao = new TipoInfraccao(
						//TipoInfraccaoID
						_reader.GetInt32(0),
						//Nome
						_reader.GetString(1)
						);

                    list.Add(tipoInfraccao);
                }
                log.Debug(string.Format("Returning {0} TipoInfraccao", list.Count));
            }
            catch (SqlException SqlEx)
            {
                // Only the server error number is carried into DBMessage.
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
        /// GetTipoInfraccaoByID
        /// </summary>
        /// <returns>
        /// ITipoInfraccao
        /// </returns>
        public ITipoInfraccao GetTipoInfraccaoByID(int TipoInfraccaoID)
        {
            SqlConnection _cnn = null;
            // Stays null when no row matches, so callers must test for null; a missing id raises
            // no exception.
            ITipoInfraccao tI = null;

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


                string strSql = "SELECT [tipoInfraccaoID],[tipo] "+
                                "FROM [SafetyRally].[dbo].[TipoInfraccao] "+
                                "WHERE TipoInfraccaoID=@TipoInfraccaoID";

                SqlCommand cmd = new SqlCommand(strSql, _cnn);
                cmd.Parameters.AddWithValue("@TipoInfraccaoID", DBNullValidator.DBNull(TipoInfraccaoID));

                SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.Default);
                
                SmartDataReader _reader = new SmartDataReader(rdr);

                // Only the first row is read; any further matching rows are ignored.
                if (_reader.Read())
                {
                    tI = new TipoInfraccao(
						//TipoInfraccaoID
						_reader.GetInt32(0),
						//Nome
						_reader.GetString(1)
						);
                }
                else{
                    log.Debug("TipoInfraccao Not Found");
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

            // Returned after the finally block has closed the connection; the object is already
            // fully built from the row.
            return tI;
        }
    }
}
