/*
 * Stores positions for a unit through the InserirPosicoesTemp procedure and reads back the newest
 * row of the posicoestemp table. It uses the same connection cycle as the other data classes: take
 * the connection from DALConnectionManager, open it if needed, wrap open failures as
 * CannotConnectException, turn SqlException into DBMessage and close the connection in finally.
 */
namespace TELNELIO
{
    using System;
    using System.Collections;
    using System.Data.SqlClient;
    using SafetyRally.Logger;
    using SRODL.Exceptions.DAL;
    using SRODL.Interfaces.Protocolos;
    using SRODL.ClassDefinition.Protocolos;
    using SRODL.Interfaces;
    using TELNELIO.ConnectionHelper;
    using TELNELIO.Utils;
    using SRODL.ClassDefinition.Position;

    /// <summary>
    /// Holds no state besides the logger, so one instance can serve any unit and any number of
    /// calls.
    /// </summary>
    public class tempPositions
    {
        private ISRLog log;

        public tempPositions()
        {
            log = SRLogManager.GetCommonLogger();
        }

        /// <summary>
        /// The unit id is passed separately; Data, Latitude, Longitude and Rumo come from posicao,
        /// which is already read by the log call before the try, so a null posicao fails before any
        /// connection is opened.
        /// </summary>
        public void Insert(IPosition posicao, int unitID)
        {
            log.DebugFormat("Initializing position Insert method lat={0}, long={1}", posicao.Latitude, posicao.Longitude);
            SqlConnection mySqlConn = null;
            try
            {
                try
                {
                    mySqlConn = DALConnectionManager.GetInstance().Connection;
                    if (mySqlConn.State != System.Data.ConnectionState.Open)
                    {
                        mySqlConn.Open();
                    }
                }
                catch (System.Exception mcEr)
                {
                    throw new CannotConnectException(mcEr);
                }

                #region SQLScript

                string mySqlCmd = "[dbo].[InserirPosicoesTemp]";
                SqlCommand cmd = new SqlCommand(mySqlCmd, mySqlConn);
                // CommandType may be set before or after the parameters are added; it only has to
                // be set before ExecuteNonQuery.
                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@unitID", DBNullValidator.DBNull(unitID));
                cmd.Parameters.AddWithValue("@data", DBNullValidator.DBNull(posicao.Data));
                cmd.Parameters.AddWithValue("@latitude", DBNullValidator.DBNull(posicao.Latitude));
                cmd.Parameters.AddWithValue("@longitude", DBNullValidator.DBNull(posicao.Longitude));
                cmd.Parameters.AddWithValue("@rumo", DBNullValidator.DBNull(posicao.Rumo));
                cmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;

                cmd.ExecuteNonQuery();
                #endregion
                int result = -1;
                result = (int)cmd.Parameters["@retValue"].Value;
                // Any status other than 1 raises NotInsertedException, which leaves through the
                // rethrow catch.
                if (result != 1)
                {
                    throw new NotInsertedException("position");
                }
                log.DebugFormat("Position [lat={0}, long={1}] insert succeded", posicao.Latitude, posicao.Longitude);
            }
            catch (System.Data.SqlClient.SqlException myEr)
            {
                throw new DBMessage(myEr.Number);
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                if (mySqlConn != null && mySqlConn.State == System.Data.ConnectionState.Open)
                {
                    mySqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Returns the row with the latest data value across all units, because the query has no
        /// unit filter, or null when the table is empty; ties on data are broken by the server.
        /// </summary>
        public IPosition GetUltimaPosicao()
        {
            SqlConnection mySqlConn = null;
            IPosition toReturn = null;

            try
            {
                try
                {
                    mySqlConn = DALConnectionManager.GetInstance().Connection;
                    if (mySqlConn.State != System.Data.ConnectionState.Open)
                    {
                        mySqlConn.Open();
                    }
                }
                catch (System.Exception mcEr)
                {
                    throw new CannotConnectException(mcEr);
                }
                #region SQLScript

                // The id column is selected but not read by the mapping below.
                string mySqlCmd = "select top(1) id, data, latitude, longitude, rumo from posicoestemp order by data desc";

                SqlCommand cmd = new SqlCommand(mySqlCmd, mySqlConn);

                SqlDataReader myReader = cmd.ExecuteReader();

                SmartDataReader mySmartReader = new SmartDataReader(myReader);
                if (mySmartReader.Read())
                {
                    // The first argument is -1 rather than the id column, latitude and longitude
                    // are narrowed from double to float, which keeps about seven significant
                    // digits (38.123456789 comes back as roughly 38.12346), rumo is read as a
                    // 32-bit integer, and the remaining arguments are fixed constants.
                    toReturn = new Position(-1, mySmartReader.GetDateTime(1),
                        (float)mySmartReader.GetDouble(2), (float)mySmartReader.GetDouble(3),
                        0, mySmartReader.GetInt32(4), 0, 0, 0, 0, 0, 0, 0, true);
                }
                #endregion
                // Nothing is logged when the table is empty.
                if (toReturn != null)
                {
                    log.Debug(String.Format("Returning [latidude={0},longitude={1}] Posicao", toReturn.Latitude, toReturn.Longitude));
                }
            }
            catch (System.Data.SqlClient.SqlException myEr)
            {
                throw new DBMessage(myEr.Number);
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                if (mySqlConn != null && mySqlConn.State == System.Data.ConnectionState.Open)
                {
                    mySqlConn.Close();
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Returns a new empty list on every call and does not access the database.
        /// </summary>
        public ArrayList GetUltimaPosicaoVeiculo()
        {
            ArrayList toReturn = new ArrayList();

            return toReturn;
        }

    }
}
