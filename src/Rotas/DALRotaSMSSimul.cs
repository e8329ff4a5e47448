/*
 * Handles data access for route position records around the IRotaSMS object given to the
 * constructor. Insert, Update and Delete pass that record's fields to stored procedures and
 * require a return value of 1. GetAllObjects reads the RotaSMS table. ObterUltimasPosicoes reads
 * the oldest rows of rotasmssimul, keeps the first row for each vehicle and deletes each kept row
 * through a new DALRotaSMSSimul. Two lookup methods read an id from an output parameter: a
 * safetybox id from a sender, and a vehicle id from a safetybox. A further method clears both
 * tables for one prova. Every method uses the shared DALConnectionManager connection, opens it
 * only when needed, closes it in finally and translates exceptions in the same way.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using TELNELIO.Utils;

using SRODL.ClassDefinition;
using SRODL.ClassDefinition.Rotas;
using SRODL.Interfaces;
using SRODL.Interfaces.Rotas;
using SRODL.Exceptions.DAL;

using log4net;
using SafetyRally.Logger;

namespace TELNELIO.Rotas{
    /// <summary>
    /// Insert, Update and Delete act on the stored pRota. The other methods take their input as
    /// arguments and ignore that field.
    /// </summary>
    public class DALRotaSMSSimul:IDALRotaSMSSimul, IDALStructure{
        #region "Variables"
        /// <summary>
        /// The record whose fields feed the three stored-procedure calls. It is read at call time,
        /// not copied at construction.
        /// </summary>
        private IRotaSMS pRota;
        private ISRLog log;
        #endregion

        #region "Construtor"
        public DALRotaSMSSimul(IRotaSMS pRota){
            log = SRLogManager.GetCommonLogger();
            log.Debug("creating object DALRotaSMSSimul");
            this.pRota = pRota;
        }
        #endregion

        #region "Public Methods"

        public void Insert(){
            SqlConnection conn = null;
            try{
                try{
                    // If opening the shared connection fails, including a failure inside the
                    // manager, the error surfaces as CannotConnectException, not DBMessage.
                    conn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e){
                    throw new CannotConnectException(e);
                }

                string spname = "[dbo].[InserirRotaSMSSimul]";

                SqlCommand cmd = new SqlCommand(spname, conn);

                // Insert sends all sixteen fields except PK_ID. Update sends the same list with
                // @id added in front.
                cmd.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(pRota.VeiculoID));
                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pRota.ProvaID));
                cmd.Parameters.AddWithValue("@safetyboxID", DBNullValidator.DBNull(pRota.SafetyBoxID));
                cmd.Parameters.AddWithValue("@etapaID", DBNullValidator.DBNull(pRota.EtapaID));
                cmd.Parameters.AddWithValue("@data", DBNullValidator.DBNull(pRota.Data));
                cmd.Parameters.AddWithValue("@latitude", DBNullValidator.DBNull(pRota.Latitude));
                cmd.Parameters.AddWithValue("@longitude", DBNullValidator.DBNull(pRota.Longitude));
                cmd.Parameters.AddWithValue("@velocidade", DBNullValidator.DBNull(pRota.Velocidade));
                cmd.Parameters.AddWithValue("@rumo", DBNullValidator.DBNull(pRota.Rumo));
                cmd.Parameters.AddWithValue("@altitude", DBNullValidator.DBNull(pRota.Altitude));
                cmd.Parameters.AddWithValue("@satelites", DBNullValidator.DBNull(pRota.Satelites));
                cmd.Parameters.AddWithValue("@inputs", DBNullValidator.DBNull(pRota.Inputs));
                cmd.Parameters.AddWithValue("@outputs", DBNullValidator.DBNull(pRota.Outputs));
                cmd.Parameters.AddWithValue("@customInput_1", DBNullValidator.DBNull(pRota.CustomInput_1));
                cmd.Parameters.AddWithValue("@customInput_2", DBNullValidator.DBNull(pRota.CustomInput_2));
                cmd.Parameters.AddWithValue("@razaoSMSID", DBNullValidator.DBNull(pRota.RazaoSMSID));
                
                //output parameters
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                // The procedure's RETURN code is collected here. It is a separate channel from the
                // output parameters used by the lookup methods below.
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();

                int retValue = -1;
                retValue = (int)cmd.Parameters["@retValue"].Value;

                // Any return other than 1 raises NotInsertedException. Insert writes no debug log
                // on success, unlike Delete and Update.
                if (retValue != 1){
                    throw new NotInsertedException("RotaSMSSimul");
                }
            }
            catch (SqlException e){
                // Only the SQL error number reaches the caller, through DBMessage.
                throw new DBMessage(e.Number);
            }
            catch (Exception){
                throw;
            }
            finally{
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        public void Delete()
        {
            // The log shows ProvaID, not the row id, so several different deletions can produce
            // the same log line.
            log.DebugFormat("Initializing RotaSMSSimul delete method [Valor={0}]", pRota.ProvaID);

            SqlConnection conn = null;
            try
            {
                try
                {
                    conn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;

                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                string spname = "[dbo].[ApagarRotaSMSSimul]";

                SqlCommand cmd = new SqlCommand(spname, conn);
                // Three values go to the delete procedure: the row id, the vehicle and the prova.
                // ObterUltimasPosicoes relies on this when it deletes each row it keeps.
                cmd.Parameters.AddWithValue("@id", DBNullValidator.DBNull(pRota.PK_ID));
                cmd.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(pRota.VeiculoID));
                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pRota.ProvaID));

                //output parameters
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();

                int retValue = -1;
                retValue = (int)cmd.Parameters["@retValue"].Value;

                // The same rule as Insert applies: the procedure must return exactly 1, otherwise
                // an exception is thrown and the caller's flow ends.
                if (retValue != 1)
                {
                    throw new NotInsertedException("RotaSMS");
                }

                log.DebugFormat("RotaSMSSimul[{0}] delete succeded", pRota.ProvaID);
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
            log.DebugFormat("Initializing RotaSMSSimul update method [Valor={0}]", pRota.ProvaID);

            SqlConnection conn = null;

            try
            {
                try
                {
                    conn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;

                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                string spname = "[dbo].[ActualizarRotaSMSSimul]";

                SqlCommand cmd = new SqlCommand(spname, conn);
                // PK_ID comes first, followed by the same sixteen values that Insert sends, in the
                // same order.
                cmd.Parameters.AddWithValue("@id", DBNullValidator.DBNull(pRota.PK_ID));
                cmd.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(pRota.VeiculoID));
                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pRota.ProvaID));
                cmd.Parameters.AddWithValue("@safetyboxID", DBNullValidator.DBNull(pRota.SafetyBoxID));
                cmd.Parameters.AddWithValue("@etapaID", DBNullValidator.DBNull(pRota.EtapaID));
                cmd.Parameters.AddWithValue("@data", DBNullValidator.DBNull(pRota.Data));
                cmd.Parameters.AddWithValue("@latitude", DBNullValidator.DBNull(pRota.Latitude));
                cmd.Parameters.AddWithValue("@longitude", DBNullValidator.DBNull(pRota.Longitude));
                cmd.Parameters.AddWithValue("@velocidade", DBNullValidator.DBNull(pRota.Velocidade));
                cmd.Parameters.AddWithValue("@rumo", DBNullValidator.DBNull(pRota.Rumo));
                cmd.Parameters.AddWithValue("@altitude", DBNullValidator.DBNull(pRota.Altitude));
                cmd.Parameters.AddWithValue("@satelites", DBNullValidator.DBNull(pRota.Satelites));
                cmd.Parameters.AddWithValue("@inputs", DBNullValidator.DBNull(pRota.Inputs));
                cmd.Parameters.AddWithValue("@outputs", DBNullValidator.DBNull(pRota.Outputs));
                cmd.Parameters.AddWithValue("@customInput_1", DBNullValidator.DBNull(pRota.CustomInput_1));
                cmd.Parameters.AddWithValue("@customInput_2", DBNullValidator.DBNull(pRota.CustomInput_2));
                cmd.Parameters.AddWithValue("@razaoSMSID", DBNullValidator.DBNull(pRota.RazaoSMSID));

                //output parameters
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();

                int retValue = -1;
                retValue = (int)cmd.Parameters["@retValue"].Value;

                // A return other than 1 throws. Because the parameter is ReturnValue, the
                // procedure's own RETURN statement decides the result, not the affected-row count.
                if (retValue != 1)
                {
                    throw new NotInsertedException("RotaSMS");
                }

                log.DebugFormat("RotaSMS[{0}] update succeded", pRota.ProvaID);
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

        /// <summary>
        /// Reads the RotaSMS table, not rotasmssimul. The ordering is unspecified and an empty
        /// table gives an empty list.
        /// </summary>
        public ArrayList GetAllObjects(){
            SqlConnection conn = null;
            ArrayList objList = new ArrayList();

            try{
                try{
                    conn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;

                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e){
                    throw new CannotConnectException(e);
                }

                // The column order fixes the constructor arguments below: index 2 is safetyboxID
                // and index 3 is provaID, the reverse of the parameter order in Insert.
                String sqlQuery = "SELECT id, veiculoID, safetyboxID, provaID, etapaID, data, latitude, longitude, velocidade, rumo, altitude, satelites, inputs, outputs, customInput_1, customInput_2, razaoSMSID FROM RotaSMS";

                SqlCommand cmd = new SqlCommand(sqlQuery, conn);
                SqlDataReader reader = cmd.ExecuteReader();
                SmartDataReader smartReader = new SmartDataReader(reader);

                while (smartReader.Read()){
                    // Each getter follows its column type: data (5) is read as DateTime; latitude,
                    // longitude and altitude (6, 7, 10) as double; every other column as Int32.
                    // Changing a column's type in the table means changing the matching getter
                    // here.
                    IRotaSMS pRota = new RotaSMS(
                        smartReader.GetInt32(0)
                        , smartReader.GetInt32(1)
                        , smartReader.GetInt32(2)
                        , smartReader.GetInt32(3)
                        , smartReader.GetInt32(4)
                        , smartReader.GetDateTime(5)
                        , smartReader.GetDouble(6)
                        , smartReader.GetDouble(7)
                        , smartReader.GetInt32(8)
                        , smartReader.GetInt32(9)
                        , smartReader.GetDouble(10)
                        , smartReader.GetInt32(11)
                        , smartReader.GetInt32(12)
                        , smartReader.GetInt32(13)
                        , smartReader.GetInt32(14)
                        , smartReader.GetInt32(15)
                        , smartReader.GetInt32(16));

                    objList.Add(pRota);
                }

                log.Debug(String.Format("Returning {0} RotasSMS", objList.Count));
            }
            catch (SqlException e){
                throw new DBMessage(e.Number);
            }
            catch (Exception){
                throw;
            }
            finally{
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }

            return objList;
        }

        /// <summary>
        /// Returns at most one position per vehicle, keyed by veiculoID, taken from the numRows
        /// oldest rows of rotasmssimul. For example, with numRows = 5 and rows in date order for
        /// vehicles 7, 7, 9, 7 and 3, the result holds vehicle 7's earliest row plus the rows for 9
        /// and 3. The other two rows for 7 are only logged.
        /// </summary>
        public Dictionary<int, IRotaSMS> ObterUltimasPosicoes(int numRows){
            SqlConnection conn = null;
            Dictionary<int, IRotaSMS> objList = new Dictionary<int,IRotaSMS>();

            try{
                try{
                    conn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;

                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e){
                    throw new CannotConnectException(e);
                }

                // numRows is an int, so the formatted TOP clause holds only digits. TOP 0 gives an
                // empty dictionary, and a negative value raises a SQL error that surfaces as
                // DBMessage. ORDER BY data ASC makes TOP take the earliest rows.
                String sqlQuery = string.Format("SELECT top {0} id, veiculoid, safetyboxID, provaID, etapaID, data, latitude, longitude, velocidade, rumo, altitude, satelites, inputs, outputs, customInput_1, customInput_2, razaoSMSID FROM rotasmssimul order by data asc",numRows);

                SqlCommand cmd = new SqlCommand(sqlQuery, conn);
                SqlDataReader reader = cmd.ExecuteReader();
                SmartDataReader smartReader = new SmartDataReader(reader);

                while (smartReader.Read()){
                    int veiculoID = smartReader.GetInt32(1);
                    // Because rows arrive in ascending date order, the first row seen for a
                    // vehicle is its earliest one, and later rows never replace it.
                    if (!objList.ContainsKey(veiculoID))
                    {
                        IRotaSMS pRota = new RotaSMS(
                            smartReader.GetInt32(0)
                            , smartReader.GetInt32(1)
                            , smartReader.GetInt32(2)
                            , smartReader.GetInt32(3)
                            , smartReader.GetInt32(4)
                            , smartReader.GetDateTime(5)
                            , smartReader.GetDouble(6)
                            , smartReader.GetDouble(7)
                            , smartReader.GetInt32(8)
                            , smartReader.GetInt32(9)
                            , smartReader.GetDouble(10)
                            , smartReader.GetInt32(11)
                            , smartReader.GetInt32(12)
                            , smartReader.GetInt32(13)
                            , smartReader.GetInt32(14)
                            , smartReader.GetInt32(15)
                            , smartReader.GetInt32(16));

                        // The key is column 1 again, the same veiculoID checked above, so the
                        // dictionary holds only one entry per vehicle.
                        objList.Add(smartReader.GetInt32(1), pRota);
                        /// Delete from rotassmssimul
                        DALRotaSMSSimul dalSimul = new DALRotaSMSSimul(pRota);
                        dalSimul.Delete();
                    }
                    else
                    {
                        // Later rows for a vehicle already in the dictionary are neither returned
                        // nor deleted by this method.
                        log.InfoFormat("RotaSMSSimual has returned two or more positions to the same participant");
                    }

                }

                log.Debug(String.Format("Returning {0} RotasSMS", objList.Count));
            }
            catch (SqlException e){
                throw new DBMessage(e.Number);
            }
            catch (Exception){
                throw;
            }
            finally{
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }

            return objList;
        }


        public int GetSafetyBoxIDFromSender(int provaID, string sender){
            SqlConnection conn = null;
            int safetybox;

            try{
                try{
                    conn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;

                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e){
                    throw new CannotConnectException(e);
                }

                string sqlQuery = "[dbo].[ObterSafetyBoxIDFromSender]";

                SqlCommand cmd = new SqlCommand(sqlQuery, conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@provaID", provaID);
                cmd.Parameters.AddWithValue("@sender", sender);
               
                //output parameters
                cmd.Parameters.Add("@aux", SqlDbType.Int);
                // Output direction, not ReturnValue, so the procedure's return code is not read
                // here. Only @aux is used.
                cmd.Parameters["@aux"].Direction = ParameterDirection.Output;

                cmd.ExecuteNonQuery();

                // If the procedure leaves @aux unset, Value is DBNull and this cast throws
                // InvalidCastException, which the generic catch rethrows.
                safetybox = (int)cmd.Parameters["@aux"].Value;
                log.Debug(String.Format("Returning {0}",safetybox));
            }
            catch (SqlException e){
                throw new DBMessage(e.Number);
            }
            catch (Exception){
                throw;
            }
            finally{
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }

            return safetybox;
        }

        public int GetVeiculoIDFromSafetyBox(int provaID, int safetyBox){
            SqlConnection conn = null;
            int veiculoID;

            try{
                try{
                    conn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;

                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e){
                    throw new CannotConnectException(e);
                }

                string sqlQuery = "[dbo].[ObterVeiculoIDFromSafetybox]";

                SqlCommand cmd = new SqlCommand(sqlQuery, conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@provaID", provaID);
                cmd.Parameters.AddWithValue("@safetyboxid", safetyBox);

                //output parameters
                cmd.Parameters.Add("@aux", SqlDbType.Int);
                cmd.Parameters["@aux"].Direction = ParameterDirection.Output;

                cmd.ExecuteNonQuery();
                // A DBNull in @aux makes this cast throw, so no default id is ever returned.
                veiculoID = (int)cmd.Parameters["@aux"].Value;
                log.Debug(String.Format("Returning {0}", veiculoID));
            }
            catch (SqlException e){
                throw new DBMessage(e.Number);
            }
            catch (Exception){
                throw;
            }
            finally{
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }

            return veiculoID;
        }

        /// <summary>
        /// Removes every row for one prova, first from RotaSMS and then from RotaSMSSimul, using
        /// two separate commands on the same connection with no transaction.
        /// </summary>
        public void DeleteFromRotaSMSandRotaSMSSimul(int prova){
            log.Debug("Initializing RotaSMS and RotaSMSSimul delete ALL method");

            SqlConnection conn = null;
            try
            {
                #region Open Connection
                try
                {
                    conn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;

                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                #endregion

                //Como não temos a certeza de que a prova é a ultima, devemos sempre apagar apenas o ultimo.
                String sqlQuery = "DELETE FROM ROTASMS where provaid = @provaID";

                SqlCommand cmd = new SqlCommand(sqlQuery, conn);
                cmd.Parameters.AddWithValue("@provaID", prova);
                // The affected-row count is not checked, so a prova with no rows completes without
                // error.
                cmd.ExecuteNonQuery();
              
                sqlQuery = "DELETE FROM ROTASMSSimul where provaID = @provaID";

                // A new command is needed for the second statement. If this statement fails, the
                // RotaSMS rows removed above stay deleted.
                cmd = new SqlCommand(sqlQuery, conn);
                cmd.Parameters.AddWithValue("@provaID", prova);
                cmd.ExecuteNonQuery();

                log.Debug("RotaSMS and RotaSMSSimul delete succeded");
            }
            catch (SqlException e){
                throw new DBMessage(e.Number);
            }
            catch (Exception){
                throw;
            }
            finally
            {
                
                // The shared connection is closed whether or not either delete failed.
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }
        #endregion
    }
}
