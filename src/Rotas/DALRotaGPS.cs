/*
 * Reads and writes GPS route points of the RotaGPS table in SQL Server through ADO.NET. Insert,
 * Update and both Delete overloads act on the IRotaGPS held since construction. They call stored
 * procedures whose return value must be 1. The query methods ignore that field: they build
 * parameterized SELECTs from their arguments and turn each row into a RotaGPS by column position.
 * Every method takes its connection from DALConnectionManager.GetInstance(), opens it when needed,
 * turns connection failures into CannotConnectException and a SqlException into DBMessage with the
 * server error number, and closes the connection in finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

using TELNELIO.Utils;
using SRODL.ClassDefinition.Rotas;
using SRODL.Interfaces.Rotas;
using TELNELIO.ConnectionHelper;
using SRODL.Exceptions.DAL;

using SafetyRally.Logger;

namespace TELNELIO.Rotas
{

    /// <summary>
    /// The write methods all operate on pRota, so an instance is bound to the point given to the
    /// constructor. The read methods use only their arguments and give the same result on any
    /// instance.
    /// </summary>
    public class DALRotaGPS : IDALRotaGPS, IDALStructure
    {
        /// <summary>
        /// The point the write methods send. Insert and Update may overwrite its LogComunicacaoID
        /// in place, so the caller's object keeps that change.
        /// </summary>
        private IRotaGPS pRota;
        /// <summary>
        /// Common logger from SRLogManager, used here only for Debug traces; the catch blocks
        /// rethrow without logging anything.
        /// </summary>
        private ISRLog log;

        #region Constructor
        /// <summary>
        /// Stores the point as given, with no check. Read methods never touch it, while every write
        /// method dereferences it in its first log call.
        /// </summary>
        public DALRotaGPS(IRotaGPS pRota)
        {
            log = SRLogManager.GetCommonLogger();
            log.Debug("creating object DALRotaGPS");
            this.pRota = pRota;
        }
        #endregion

        #region DALStructure Implement

        /// <summary>
        /// Adds pRota as a new row through [dbo].[InserirRotaGPS]. It opens the connection, binds
        /// 18 input parameters plus a return-value slot, executes, and then requires the
        /// procedure's RETURN to be 1. PK_ID is neither sent nor filled in afterwards, so the new
        /// row's id is not known to pRota after this call.
        /// </summary>
        public void Insert()
        {
            // The trace labels ProvaID as Valor; the point's own id is not logged.
            log.DebugFormat("Initializing RotaGPS Insert method [Valor={0}]", pRota.ProvaID);

            SqlConnection openedConnection = null;

            try
            {
                // The inner try isolates getting and opening the connection. Any failure here, a
                // SqlException from Open included, becomes CannotConnectException, so it never
                // reaches the outer SqlException handler that would turn it into DBMessage.
                try
                {
                    openedConnection = DALConnectionManager.GetInstance().Connection;
                    // Opens only when not already Open. The finally block closes it in any case,
                    // so the connection is left closed after the call even if it was open on
                    // entry.
                    if (openedConnection.State != ConnectionState.Open)
                    {
                        openedConnection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                // A procedure name rather than SQL text; CommandType is switched to
                // StoredProcedure before ExecuteNonQuery, which is what makes the name run as a
                // procedure call.
                string cPRC_Str = "[dbo].[InserirRotaGPS]";

                SqlCommand sqlCmd = new SqlCommand(cPRC_Str, openedConnection);

                //Valores individuais de cada participante
                sqlCmd.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(pRota.VeiculoID));
                sqlCmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pRota.ProvaID));
                sqlCmd.Parameters.AddWithValue("@safetyboxID", DBNullValidator.DBNull(pRota.SafetyBoxID));
                sqlCmd.Parameters.AddWithValue("@etapaID", DBNullValidator.DBNull(pRota.EtapaID));

                // Each value is passed through DBNullValidator.DBNull before binding. AddWithValue
                // then infers the SQL type from the CLR type of whatever object comes back.
                sqlCmd.Parameters.AddWithValue("@data", DBNullValidator.DBNull(pRota.Data));
                sqlCmd.Parameters.AddWithValue("@latitude", DBNullValidator.DBNull(pRota.Latitude));
                sqlCmd.Parameters.AddWithValue("@longitude", DBNullValidator.DBNull(pRota.Longitude));
                sqlCmd.Parameters.AddWithValue("@velocidade", DBNullValidator.DBNull(pRota.Velocidade));
                sqlCmd.Parameters.AddWithValue("@rumo", DBNullValidator.DBNull(pRota.Rumo));
                sqlCmd.Parameters.AddWithValue("@altitude", DBNullValidator.DBNull(pRota.Altitude));
                sqlCmd.Parameters.AddWithValue("@satelites", DBNullValidator.DBNull(pRota.Satelites));
                sqlCmd.Parameters.AddWithValue("@inputs", DBNullValidator.DBNull(pRota.Inputs));
                sqlCmd.Parameters.AddWithValue("@outputs", DBNullValidator.DBNull(pRota.Outputs));
                sqlCmd.Parameters.AddWithValue("@customInput_1", DBNullValidator.DBNull(pRota.CustomInput_1));
                sqlCmd.Parameters.AddWithValue("@customInput_2", DBNullValidator.DBNull(pRota.CustomInput_2));
                sqlCmd.Parameters.AddWithValue("@sensores", DBNullValidator.DBNull(pRota.Sensores));
                sqlCmd.Parameters.AddWithValue("@cobertura", DBNullValidator.DBNull(pRota.Cobertura));

                //Valores individuais de cada participante
                if (pRota.LogComunicacaoID <= 0)
                    pRota.LogComunicacaoID = Int32.MinValue;
                // Every non-positive LogComunicacaoID, such as 0 or -5, is first rewritten to
                // Int32.MinValue on pRota itself, so DBNullValidator.DBNull sees one single value
                // for all of them. A positive ID such as 42 is passed unchanged.
                sqlCmd.Parameters.AddWithValue("@logComunicacaoID", DBNullValidator.DBNull(pRota.LogComunicacaoID));

                // Receives the integer from the procedure's RETURN. SQL Server yields 0 when a
                // procedure ends without an explicit RETURN, and the check below counts that as
                // failure.
                sqlCmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                sqlCmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                sqlCmd.CommandType = CommandType.StoredProcedure;

                // A ReturnValue parameter is filled only once the command has completed, so it is
                // read after this call.
                sqlCmd.ExecuteNonQuery();

                int res = -1;
                res = (int)sqlCmd.Parameters["@retValue"].Value;

                // Success means exactly 1. The NotInsertedException raised otherwise is not a
                // SqlException, so it skips the DBMessage handler and is rethrown unchanged by the
                // generic catch, after finally has closed the connection.
                if (res != 1)
                    throw new NotInsertedException("Rota");

                log.DebugFormat("RotaGPS[{0}] insert succeded", pRota.ProvaID);

            }
            catch (SqlException sqlEx)
            {
                //SQL 2000 Errors
                throw new DBMessage(sqlEx.Number);
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace. CannotConnectException,
                // NotInsertedException and any other non-SQL error leave the method unchanged
                // through this path.
                throw;
            }
            finally
            {
                // The null check covers a failure inside GetInstance().Connection before the
                // variable was assigned; the state check closes only a connection that is still
                // Open.
                if ((openedConnection != null) && (openedConnection.State == ConnectionState.Open))
                {
                    openedConnection.Close();
                }
            }
        }

        /// <summary>
        /// Removes a row through [dbo].[ApagarRotaGPS], naming it by pRota's PK_ID, VeiculoID and
        /// ProvaID only; no other field of pRota is sent. The return-value contract is the same as
        /// Insert's, and a result other than 1 also raises NotInsertedException("Rota").
        /// </summary>
        public void Delete()
        {
            log.DebugFormat("Initializing RotaGPS Delete method [Valor={0}]", pRota.ProvaID);

            SqlConnection openedConnection = null;

            try
            {
                try
                {
                    openedConnection = DALConnectionManager.GetInstance().Connection;
                    if (openedConnection.State != ConnectionState.Open)
                    {
                        openedConnection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                string cPRC_Str = "[dbo].[ApagarRotaGPS]";

                SqlCommand sqlCmd = new SqlCommand(cPRC_Str, openedConnection);

                //Valores individuais de cada participante
                sqlCmd.Parameters.AddWithValue("@id", DBNullValidator.DBNull(pRota.PK_ID));
                // AddWithValue binds by name, so these names must match the procedure's parameter
                // names; their order here does not matter.
                sqlCmd.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(pRota.VeiculoID));
                sqlCmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pRota.ProvaID));

                sqlCmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                sqlCmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                sqlCmd.CommandType = CommandType.StoredProcedure;

                sqlCmd.ExecuteNonQuery();

                int res = -1;
                res = (int)sqlCmd.Parameters["@retValue"].Value;

                // The same exception type and argument as in Insert, so a caller cannot tell from
                // the exception alone which operation returned a value other than 1.
                if (res != 1)
                    throw new NotInsertedException("Rota");

                log.DebugFormat("RotaGPS[{0}] deleted succeded", pRota.ProvaID);

            }
            catch (SqlException sqlEx)
            {
                //SQL 2000 Errors
                throw new DBMessage(sqlEx.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if ((openedConnection != null) && (openedConnection.State == ConnectionState.Open))
                {
                    openedConnection.Close();
                }
            }
        }

        public void Update()
        {
            log.DebugFormat("Initializing RotaGPS Update method [Valor={0}]", pRota.ProvaID);

            SqlConnection openedConnection = null;

            try
            {
                try
                {
                    openedConnection = DALConnectionManager.GetInstance().Connection;
                    if (openedConnection.State != ConnectionState.Open)
                    {
                        openedConnection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                string cPRC_Str = "[dbo].[ActualizarRotaGPS]";

                SqlCommand sqlCmd = new SqlCommand(cPRC_Str, openedConnection);

                //Valores individuais de cada participante
                sqlCmd.Parameters.AddWithValue("@id", DBNullValidator.DBNull(pRota.PK_ID));
                sqlCmd.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(pRota.VeiculoID));
                sqlCmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pRota.ProvaID));

                sqlCmd.Parameters.AddWithValue("@safetyboxID", DBNullValidator.DBNull(pRota.SafetyBoxID));
                sqlCmd.Parameters.AddWithValue("@etapaID", DBNullValidator.DBNull(pRota.EtapaID));
                sqlCmd.Parameters.AddWithValue("@data", DBNullValidator.DBNull(pRota.Data));
                sqlCmd.Parameters.AddWithValue("@latitude", DBNullValidator.DBNull(pRota.Latitude));
                sqlCmd.Parameters.AddWithValue("@longitude", DBNullValidator.DBNull(pRota.Longitude));
                sqlCmd.Parameters.AddWithValue("@velocidade", DBNullValidator.DBNull(pRota.Velocidade));
                sqlCmd.Parameters.AddWithValue("@rumo", DBNullValidator.DBNull(pRota.Rumo));
                sqlCmd.Parameters.AddWithValue("@altitude", DBNullValidator.DBNull(pRota.Altitude));
                sqlCmd.Parameters.AddWithValue("@satelites", DBNullValidator.DBNull(pRota.Satelites));
                sqlCmd.Parameters.AddWithValue("@inputs", DBNullValidator.DBNull(pRota.Inputs));
                sqlCmd.Parameters.AddWithValue("@outputs", DBNullValidator.DBNull(pRota.Outputs));
                sqlCmd.Parameters.AddWithValue("@customInput_1", DBNullValidator.DBNull(pRota.CustomInput_1));
                sqlCmd.Parameters.AddWithValue("@customInput_2", DBNullValidator.DBNull(pRota.CustomInput_2));
                sqlCmd.Parameters.AddWithValue("@sensores", DBNullValidator.DBNull(pRota.Sensores));
                sqlCmd.Parameters.AddWithValue("@cobertura", DBNullValidator.DBNull(pRota.Cobertura));

                //Valores individuais de cada participante
                if (pRota.LogComunicacaoID <= 0)
                    pRota.LogComunicacaoID = Int32.MinValue;
                // Same rewrite as in Insert: a non-positive ID on pRota becomes Int32.MinValue
                // before binding, and the caller's object keeps that value.
                sqlCmd.Parameters.AddWithValue("@logComunicacaoID", DBNullValidator.DBNull(pRota.LogComunicacaoID));

                sqlCmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                sqlCmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                sqlCmd.CommandType = CommandType.StoredProcedure;

                sqlCmd.ExecuteNonQuery();

                int res = -1;
                res = (int)sqlCmd.Parameters["@retValue"].Value;

                // The procedure must RETURN 1 for a successful update; any other value, 0
                // included, raises NotInsertedException("Rota").
                if (res != 1)
                    throw new NotInsertedException("Rota");

                log.DebugFormat("RotaGPS[{0}] update succeded", pRota.ProvaID);
            }
            catch (SqlException sqlEx)
            {
                //SQL 2000 Errors
                throw new DBMessage(sqlEx.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if ((openedConnection != null) && (openedConnection.State == ConnectionState.Open))
                {
                    openedConnection.Close();
                }
            }
        }

        /// <summary>
        /// Loads every row of RotaGPS with no filter and no ORDER BY, so the list order is whatever
        /// the server returns. Items are RotaGPS objects in a non-generic ArrayList, and callers
        /// cast each element to IRotaGPS. The data column is the stored time, with no GMT shift.
        /// </summary>
        public ArrayList GetAllObjects()
        {
            SqlConnection openedConnection = null;
            ArrayList res = new ArrayList();
            try
            {
                try
                {
                    openedConnection = DALConnectionManager.GetInstance().Connection;
                    if (openedConnection.State != ConnectionState.Open)
                    {
                        openedConnection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                // The column order in this SELECT matters: the loop reads by ordinal, so ordinals
                // 0-15 feed the RotaGPS constructor in this order and 16-18 fill LogComunicacaoID,
                // Sensores and Cobertura. Adding or moving a column shifts every later read.
                SqlCommand sqlCmd = new SqlCommand("SELECT id, veiculoID, safetyboxID, provaID, etapaID, data, latitude, longitude, velocidade, rumo, altitude, satelites, inputs, outputs, customInput_1, customInput_2, logComunicacaoID, sensores, cobertura FROM RotaGPS", openedConnection);

                SqlDataReader reader = sqlCmd.ExecuteReader();

                // All reads go through this wrapper by ordinal with typed getters.
                SmartDataReader smdr = new SmartDataReader(reader);

                while (smdr.Read())
                {
                    // Getters per ordinal: data (5) as DateTime; latitude, longitude and altitude
                    // (6, 7, 10) as double; velocidade and rumo (8, 9) as int; the rest as int.
                    // The other query methods repeat this exact mapping, so a schema change has to
                    // be applied to each copy.
                    IRotaGPS temp = new RotaGPS(smdr.GetInt32(0), smdr.GetInt32(1), smdr.GetInt32(2), smdr.GetInt32(3), smdr.GetInt32(4), smdr.GetDateTime(5), smdr.GetDouble(6), smdr.GetDouble(7), smdr.GetInt32(8), smdr.GetInt32(9),smdr.GetDouble(10), smdr.GetInt32(11), smdr.GetInt32(12), smdr.GetInt32(13), smdr.GetInt32(14),smdr.GetInt32(15));

                    //Valores soman: sensores, cobertura
                    temp.LogComunicacaoID = smdr.GetInt32(16);
                    temp.Sensores = smdr.GetInt32(17);
                    // Cobertura is read with GetBoolean, unlike the int columns around it.
                    temp.Cobertura = smdr.GetBoolean(18);

                    res.Add(temp);
                }

                log.Debug(String.Format("Returning {0} RotasGPS", res.Count));
            }
            catch (SqlException sqlEx)
            {
                //SQL 2000 Errors
                throw new DBMessage(sqlEx.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if ((openedConnection != null) && (openedConnection.State == ConnectionState.Open))
                {
                    openedConnection.Close();
                }
            }
            // Reached only when no exception escaped; on failure the partly filled list is dropped
            // and the exception propagates.
            return res;
        }

        /// <summary>
        /// Returns one vehicle's points within a stage between two instants, in time order.
        /// participanteID is matched against the veiculoID column. The range filter is inclusive at
        /// both ends.
        /// </summary>
        public ArrayList GetRotaGPSByDatas(int provaID, int etapaID, int participanteID, DateTime dataIni, DateTime dataFim)
        {
            SqlConnection openedConnection = null;
            ArrayList res = new ArrayList();
            try
            {
                try
                {
                    openedConnection = DALConnectionManager.GetInstance().Connection;
                    if (openedConnection.State != ConnectionState.Open)
                    {
                        openedConnection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }


                // DATEADD adds the Prova's GMT hours to each stored time: with GMT = 1, a stored
                // 10:00 comes back as 11:00. The WHERE clause, however, compares the unshifted
                // column with @dataInic and @dataFim, so the bounds are in stored time, not in the
                // shifted time the caller receives. The scalar subquery reuses @provaID.
                SqlCommand sqlCmd = new SqlCommand("SELECT id, veiculoID, safetyboxID, provaID, etapaID, DATEADD(hh, (SELECT GMT FROM Prova WHERE ProvaID = @provaID) ,data) as data, latitude, longitude, velocidade, rumo, altitude, satelites, inputs, outputs, customInput_1, customInput_2,logcomunicacaoID, sensores, cobertura FROM RotaGPS"
                                                    + " where provaID=@provaID and etapaID = @etapaID and veiculoID = @participanteID and data >= @dataInic and data <= @dataFim ORDER BY data asc", openedConnection);
                // @provaID appears twice in the text, in the subquery and in the filter, but is
                // added once; named parameters are resolved by name wherever they occur.
                sqlCmd.Parameters.AddWithValue("@provaID", provaID);
                sqlCmd.Parameters.AddWithValue("@etapaID", etapaID);
                sqlCmd.Parameters.AddWithValue("@participanteID", participanteID);
                sqlCmd.Parameters.AddWithValue("@dataInic", dataIni);
                sqlCmd.Parameters.AddWithValue("@dataFim", dataFim);
                SqlDataReader reader = sqlCmd.ExecuteReader();

                SmartDataReader smdr = new SmartDataReader(reader);

                while (smdr.Read())
                {
                    IRotaGPS temp = new RotaGPS(smdr.GetInt32(0), smdr.GetInt32(1), smdr.GetInt32(2), smdr.GetInt32(3), smdr.GetInt32(4), smdr.GetDateTime(5), smdr.GetDouble(6), smdr.GetDouble(7), smdr.GetInt32(8), smdr.GetInt32(9), smdr.GetDouble(10), smdr.GetInt32(11), smdr.GetInt32(12), smdr.GetInt32(13), smdr.GetInt32(14), smdr.GetInt32(15));

                    //Valores soman: sensores, cobertura
                    temp.LogComunicacaoID = smdr.GetInt32(16);
                    temp.Sensores = smdr.GetInt32(17);
                    temp.Cobertura = smdr.GetBoolean(18);

                    res.Add(temp);
                }

                log.Debug(String.Format("Returning {0} RotasGPS", res.Count));
            }
            catch (SqlException sqlEx)
            {
                //SQL 2000 Errors
                throw new DBMessage(sqlEx.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if ((openedConnection != null) && (openedConnection.State == ConnectionState.Open))
                {
                    openedConnection.Close();
                }
            }
            return res;
        }

        /// <summary>
        /// Returns a vehicle's points with velocidade strictly above velocidadeDisparo, minus every
        /// point whose time lies inside any LimitacaoHorasRota window [hini, hfim] recorded for the
        /// same prova and etapa. There is no ORDER BY, so unlike the other per-vehicle queries the
        /// order is not set; times are unshifted.
        /// </summary>
        public ArrayList GetRotaGPSByParticipanteForAnalysis(int ProvaID, int EtapaID, int VeiculoID, int velocidadeDisparo)
        {
            SqlConnection openedConnection = null;
            ArrayList res = new ArrayList();
            try
            {
                try
                {
                    openedConnection = DALConnectionManager.GetInstance().Connection;
                    if (openedConnection.State != ConnectionState.Open)
                    {
                        openedConnection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                // EXCEPT compares whole rows, so both branches must list the same 19 columns in
                // the same order. Since id is part of each row, only that exact point is removed.
                // EXCEPT also returns distinct rows. The second branch has no speed filter, which
                // changes nothing because it only subtracts. Example: with velDisp 100, a point at
                // 120 whose time falls between some window's hini and hfim is dropped, while a
                // point at 120 outside every window is kept.
                string selCmd = "SELECT id, veiculoID, safetyboxID, provaID, etapaID, data, latitude, longitude, velocidade, rumo, altitude, satelites, inputs, outputs, customInput_1, customInput_2,logcomunicacaoID, sensores, cobertura FROM RotaGPS where provaID = @provaID and etapaID = @etapaID and veiculoID = @participanteID and velocidade > @velDisp " +
                                " except " +
                                " select R.id, R.veiculoID, R.safetyboxID, R.provaID, R.etapaID, R.data, R.latitude, R.longitude, R.velocidade, R.rumo, R.altitude, R.satelites, R.inputs, R.outputs, R.customInput_1, R.customInput_2,R.logcomunicacaoID, R.sensores, R.cobertura  " +
                                " FROM RotaGPS as R inner join LimitacaoHorasRota as L on R.provaID = L.provaid and R.etapaid = L.etapaID " +
                                " where R.provaID = @provaID and R.etapaID = @etapaID and R.veiculoID = @participanteID and data >= hini and data <= hfim";

                SqlCommand sqlCmd = new SqlCommand(selCmd, openedConnection);
                sqlCmd.Parameters.AddWithValue("@provaID", ProvaID);
                sqlCmd.Parameters.AddWithValue("@etapaID", EtapaID);
                sqlCmd.Parameters.AddWithValue("@participanteID", VeiculoID);
                // The threshold is bound as int and compared with the int-read velocidade column.
                sqlCmd.Parameters.AddWithValue("@velDisp", velocidadeDisparo);

                SqlDataReader reader = sqlCmd.ExecuteReader();

                SmartDataReader smdr = new SmartDataReader(reader);

                while (smdr.Read())
                {
                    IRotaGPS temp = new RotaGPS(smdr.GetInt32(0), smdr.GetInt32(1), smdr.GetInt32(2), smdr.GetInt32(3), smdr.GetInt32(4), smdr.GetDateTime(5), smdr.GetDouble(6), smdr.GetDouble(7), smdr.GetInt32(8), smdr.GetInt32(9), smdr.GetDouble(10), smdr.GetInt32(11), smdr.GetInt32(12), smdr.GetInt32(13), smdr.GetInt32(14), smdr.GetInt32(15));

                    //Valores soman: sensores, cobertura
                    temp.LogComunicacaoID = smdr.GetInt32(16);
                    temp.Sensores = smdr.GetInt32(17);
                    temp.Cobertura = smdr.GetBoolean(18);

                    res.Add(temp);
                }

                log.Debug(String.Format("Returning {0} RotasGPS", res.Count));
            }
            catch (SqlException sqlEx)
            {
                //SQL 2000 Errors
                throw new DBMessage(sqlEx.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if ((openedConnection != null) && (openedConnection.State == ConnectionState.Open))
                {
                    openedConnection.Close();
                }
            }
            return res;
        }

        /// <summary>
        /// Returns all points of one vehicle in a stage, in time order. bUnitTime only picks the
        /// time basis of the returned data: true gives the stored value, false gives it shifted by
        /// the Prova's GMT hours. The row filter is the same either way.
        /// </summary>
        public ArrayList GetRotaGPSByParticipante(int provaID, int etapaID, int participanteID, bool bUnitTime)
        {
            SqlConnection openedConnection = null;
            ArrayList res = new ArrayList();
            try
            {
                try
                {
                    openedConnection = DALConnectionManager.GetInstance().Connection;
                    if (openedConnection.State != ConnectionState.Open)
                    {
                        openedConnection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                string selCmd = "SELECT id, veiculoID, safetyboxID, provaID, etapaID, data, latitude, longitude, velocidade, rumo, altitude, satelites, inputs, outputs, customInput_1, customInput_2,logcomunicacaoID, sensores, cobertura FROM RotaGPS where provaID=@provaID and etapaID = @etapaID and veiculoID = @participanteID ORDER BY data asc";

                // When bUnitTime is false the whole query text is replaced. Both texts must keep
                // the same column list, because the reader loop below serves both.
                if (!bUnitTime)
                {
                    selCmd = "SELECT id, veiculoID, safetyboxID, provaID, etapaID, DATEADD(hh, (SELECT GMT FROM Prova WHERE ProvaID = @provaID) ,data) AS data, latitude, longitude, velocidade, rumo, altitude, satelites, inputs, outputs, customInput_1, customInput_2,logcomunicacaoID, sensores, cobertura FROM RotaGPS where provaID=@provaID and etapaID = @etapaID and veiculoID = @participanteID ORDER BY data asc";
                }

                SqlCommand sqlCmd = new SqlCommand(selCmd, openedConnection);
                sqlCmd.Parameters.AddWithValue("@provaID", provaID);
                sqlCmd.Parameters.AddWithValue("@etapaID", etapaID);
                sqlCmd.Parameters.AddWithValue("@participanteID", participanteID);
                
                SqlDataReader reader = sqlCmd.ExecuteReader();
        
                SmartDataReader smdr = new SmartDataReader(reader);

                while (smdr.Read())
                {
                    IRotaGPS temp = new RotaGPS(smdr.GetInt32(0), smdr.GetInt32(1), smdr.GetInt32(2), smdr.GetInt32(3), smdr.GetInt32(4), smdr.GetDateTime(5), smdr.GetDouble(6), smdr.GetDouble(7), smdr.GetInt32(8), smdr.GetInt32(9), smdr.GetDouble(10), smdr.GetInt32(11), smdr.GetInt32(12), smdr.GetInt32(13), smdr.GetInt32(14), smdr.GetInt32(15));

                    //Valores soman: sensores, cobertura
                    temp.LogComunicacaoID = smdr.GetInt32(16);
                    temp.Sensores = smdr.GetInt32(17);
                    temp.Cobertura = smdr.GetBoolean(18);

                    res.Add(temp);

                }

                log.Debug(String.Format("Returning {0} RotasGPS", res.Count));
            } catch (SqlException sqlEx)
            {
                //SQL 2000 Errors
                throw new DBMessage(sqlEx.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if ((openedConnection != null) && (openedConnection.State == ConnectionState.Open))
                {
                    openedConnection.Close();
                }
            }
            return res;
        }

        /// <summary>
        /// Returns the newest stored time for a vehicle in a stage. If it has no points yet, it
        /// returns the stage's dataInicio from etapa instead. If the chosen query yields no row,
        /// the result stays DateTime.MinValue. Neither branch applies the GMT shift.
        /// </summary>
        public DateTime GetLastDataByParticipante(int provaID, int etapaID, int participanteID)
        {

            SqlConnection openedConnection = null;
            // The result when the chosen query returns no row at all.
            DateTime res = DateTime.MinValue;
            try
            {
                try
                {
                    openedConnection = DALConnectionManager.GetInstance().Connection;
                    if (openedConnection.State != ConnectionState.Open)
                    {
                        openedConnection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                // A separate COUNT decides which second query runs; the two are separate
                // statements, not one transaction.
                SqlCommand sqlCmd = new SqlCommand("select count(*) from rotagps where provaID=@provaID and etapaID = @etapaID and veiculoID = @participanteID"
                                        , openedConnection);
                sqlCmd.Parameters.AddWithValue("@provaID", provaID);
                sqlCmd.Parameters.AddWithValue("@etapaID", etapaID);
                sqlCmd.Parameters.AddWithValue("@participanteID", participanteID);                
                // COUNT(*) returns a non-null int in SQL Server, even for zero rows, so this
                // unboxing cast matches.
                int total = (int)sqlCmd.ExecuteScalar();

                // Example: with 250 points, the latest data comes from the descending order; with
                // 0 points, the Etapa start time is used instead.
                if(total > 0)
                {
                    sqlCmd = new SqlCommand("select top 1 data from rotagps where provaID=@provaID and etapaID = @etapaID and veiculoID = @participanteID order by data desc"
                                            , openedConnection);
                    sqlCmd.Parameters.AddWithValue("@provaID", provaID);
                    sqlCmd.Parameters.AddWithValue("@etapaID", etapaID);
                    sqlCmd.Parameters.AddWithValue("@participanteID", participanteID);
                } else
                {
                    // The fallback filters only on prova and etapa; participanteID plays no part
                    // in it.
                    sqlCmd = new SqlCommand("select dataInicio as data from etapa where provaid = @provaID and etapaid = @etapaID", openedConnection);
                    sqlCmd.Parameters.AddWithValue("@provaID", provaID);
                    sqlCmd.Parameters.AddWithValue("@etapaID", etapaID);
                }
                    
                
                SqlDataReader reader = sqlCmd.ExecuteReader();

                SmartDataReader smdr = new SmartDataReader(reader);

                // Read once: the first row if there is one, otherwise res keeps its default.
                if (smdr.Read())
                {
                    res = smdr.GetDateTime(0);
                }
            }
            catch (SqlException sqlEx)
            {
                //SQL 2000 Errors
                throw new DBMessage(sqlEx.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if ((openedConnection != null) && (openedConnection.State == ConnectionState.Open))
                {
                    openedConnection.Close();
                }
            }
            return res;
        }
        public int GetSafetyBoxIDFromUnit(int provaID, string unit)
        {
            SqlConnection openedConnection = null;
            // res has no initial value. The compiler accepts this because every path that reaches
            // the return passes through the assignment, and every other path throws.
            int res;

            try
            {
                try
                {
                    openedConnection = DALConnectionManager.GetInstance().Connection;
                    if (openedConnection.State != ConnectionState.Open)
                    {
                        openedConnection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                SqlCommand cmd = new SqlCommand("[dbo].[ObterSafetyBoxIDFromUnit]", openedConnection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@provaID", provaID);
                cmd.Parameters.AddWithValue("@unit", unit);
                // @aux is declared Int and marked Output, so the procedure fills it and the
                // command never sends a value for it.
                cmd.Parameters.Add("@aux", SqlDbType.Int);
                cmd.Parameters["@aux"].Direction = ParameterDirection.Output;
                cmd.ExecuteNonQuery();

                // Output values exist only after ExecuteNonQuery. If the procedure leaves @aux
                // NULL, Value is DBNull and this cast throws InvalidCastException, which the
                // generic catch rethrows as is.
                res = (int)cmd.Parameters["@aux"].Value;

                log.Debug(string.Format("Returning {0}", res));
            }
            catch (SqlException sqlEx)
            {
                //SQL 2000 Errors
                throw new DBMessage(sqlEx.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if ((openedConnection != null) && (openedConnection.State == ConnectionState.Open))
                {
                    openedConnection.Close();
                }
            }

            return res;
        }

        public int GetVeiculoIDFromSafetyBox(int provaID, int safety)
        {
            SqlConnection openedConnection = null;
            int res;

            try
            {
                try
                {
                    openedConnection = DALConnectionManager.GetInstance().Connection;
                    if (openedConnection.State != ConnectionState.Open)
                    {
                        openedConnection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                SqlCommand cmd = new SqlCommand("[dbo].[ObterVeiculoIDFromSafetybox]", openedConnection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@provaID", provaID);
                cmd.Parameters.AddWithValue("@safetyboxid", safety);
                cmd.Parameters.Add("@aux", SqlDbType.Int);
                cmd.Parameters["@aux"].Direction = ParameterDirection.Output;
                cmd.ExecuteNonQuery();

                // Same cast as in GetSafetyBoxIDFromUnit: a NULL output raises
                // InvalidCastException instead of returning a value.
                res = (int)cmd.Parameters["@aux"].Value;

                log.Debug(string.Format("Returning {0}", res));
            }
            catch (SqlException sqlEx)
            {
                //SQL 2000 Errors
                throw new DBMessage(sqlEx.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if ((openedConnection != null) && (openedConnection.State == ConnectionState.Open))
                {
                    openedConnection.Close();
                }
            }

            return res;
        }

        /// <summary>
        /// Overload picked by an int fourth argument instead of a bool. It returns the vehicle's
        /// points with velocidade strictly above velocidadeDisparo, in time order, with stored
        /// times unshifted. It has no time-window exclusion, unlike
        /// GetRotaGPSByParticipanteForAnalysis. The extra brace block only scopes the locals.
        /// </summary>
        public ArrayList GetRotaGPSByParticipante(int ProvaID, int EtapaID, int VeiculoID, int velocidadeDisparo)
        {
            {
                SqlConnection openedConnection = null;
                ArrayList res = new ArrayList();
                try
                {
                    try
                    {
                        openedConnection = DALConnectionManager.GetInstance().Connection;
                        if (openedConnection.State != ConnectionState.Open)
                        {
                            openedConnection.Open();
                        }
                    }
                    catch (Exception e)
                    {
                        throw new CannotConnectException(e);
                    }

                    // Example: with velDisp 80, a point at 81 is kept and one at exactly 80 is
                    // dropped.
                    SqlCommand sqlCmd = new SqlCommand("SELECT id, veiculoID, safetyboxID, provaID, etapaID, data, latitude, longitude, velocidade, rumo, altitude, satelites, inputs, outputs, customInput_1, customInput_2,logcomunicacaoID, sensores, cobertura FROM RotaGPS where provaID=@provaID and etapaID = @etapaID and veiculoID = @participanteID and velocidade > @velDisp ORDER BY data asc", openedConnection);
                    sqlCmd.Parameters.AddWithValue("@provaID", ProvaID);
                    sqlCmd.Parameters.AddWithValue("@etapaID", EtapaID);
                    sqlCmd.Parameters.AddWithValue("@participanteID", VeiculoID);
                    sqlCmd.Parameters.AddWithValue("@velDisp", velocidadeDisparo);
                    SqlDataReader reader = sqlCmd.ExecuteReader();

                    SmartDataReader smdr = new SmartDataReader(reader);

                    while (smdr.Read())
                    {
                        IRotaGPS temp = new RotaGPS(smdr.GetInt32(0), smdr.GetInt32(1), smdr.GetInt32(2), smdr.GetInt32(3), smdr.GetInt32(4), smdr.GetDateTime(5), smdr.GetDouble(6), smdr.GetDouble(7), smdr.GetInt32(8), smdr.GetInt32(9), smdr.GetDouble(10), smdr.GetInt32(11), smdr.GetInt32(12), smdr.GetInt32(13), smdr.GetInt32(14),smdr.GetInt32(15));

                        //Valores soman: sensores, cobertura
                        temp.LogComunicacaoID = smdr.GetInt32(16);
                        temp.Sensores = smdr.GetInt32(17);
                        temp.Cobertura = smdr.GetBoolean(18);

                        res.Add(temp);

                    }

                    log.Debug(String.Format("Returning {0} RotasGPS", res.Count));
                }
                catch (SqlException sqlEx)
                {
                    //SQL 2000 Errors
                    throw new DBMessage(sqlEx.Number);
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    if ((openedConnection != null) && (openedConnection.State == ConnectionState.Open))
                    {
                        openedConnection.Close();
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// Fetches a single point by id and also requires prova and etapa to match, so an id from
        /// another stage gives null. null is the only not-found signal, so callers must check for
        /// it.
        /// </summary>
        public IRotaGPS GetRotaGPSByID(int ProvaID, int EtapaID, int RotaGPSID)
        {
            {
                SqlConnection openedConnection = null;
                IRotaGPS res = null;
                try
                {
                    try
                    {
                        openedConnection = DALConnectionManager.GetInstance().Connection;
                        if (openedConnection.State != ConnectionState.Open)
                        {
                            openedConnection.Open();
                        }
                    }
                    catch (Exception e)
                    {
                        throw new CannotConnectException(e);
                    }

                    SqlCommand sqlCmd = new SqlCommand("SELECT id, veiculoID, safetyboxID, provaID, etapaID, data, latitude, longitude, velocidade, rumo, altitude, satelites, inputs, outputs, customInput_1, customInput_2,logcomunicacaoID, sensores, cobertura FROM RotaGPS where provaID=@provaID and etapaID = @etapaID and id = @rotaid ORDER BY data asc", openedConnection);
                    sqlCmd.Parameters.AddWithValue("@provaID", ProvaID);
                    sqlCmd.Parameters.AddWithValue("@etapaID", EtapaID);
                    sqlCmd.Parameters.AddWithValue("@rotaid", RotaGPSID);
                    SqlDataReader reader = sqlCmd.ExecuteReader();

                    SmartDataReader smdr = new SmartDataReader(reader);

                    // if rather than while: only the first matching row is mapped, and res stays
                    // null when there is none.
                    if (smdr.Read())
                    {
                        res = new RotaGPS(smdr.GetInt32(0), smdr.GetInt32(1), smdr.GetInt32(2), smdr.GetInt32(3), smdr.GetInt32(4), smdr.GetDateTime(5), smdr.GetDouble(6), smdr.GetDouble(7), smdr.GetInt32(8), smdr.GetInt32(9), smdr.GetDouble(10), smdr.GetInt32(11), smdr.GetInt32(12), smdr.GetInt32(13), smdr.GetInt32(14), smdr.GetInt32(15));

                        //Valores soman: sensores, cobertura
                        res.LogComunicacaoID = smdr.GetInt32(16);
                        res.Sensores = smdr.GetInt32(17);
                        res.Cobertura = smdr.GetBoolean(18);
                    }
                  
                }
                catch (SqlException sqlEx)
                {
                    //SQL 2000 Errors
                    throw new DBMessage(sqlEx.Number);
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    if ((openedConnection != null) && (openedConnection.State == ConnectionState.Open))
                    {
                        openedConnection.Close();
                    }
                }
                return res;
            }
        }

        public void Delete(DateTime dataTrigger)
        {
            log.DebugFormat("Initializing RotaGPS Delete method [Valor={0}]", pRota.ProvaID);

            SqlConnection openedConnection = null;

            try
            {
                try
                {
                    openedConnection = DALConnectionManager.GetInstance().Connection;
                    if (openedConnection.State != ConnectionState.Open)
                    {
                        openedConnection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                string cPRC_Str = "[dbo].[ApagarRotaGPSData]";

                SqlCommand sqlCmd = new SqlCommand(cPRC_Str, openedConnection);

                //Valores individuais de cada participante
                sqlCmd.Parameters.AddWithValue("@id", DBNullValidator.DBNull(pRota.PK_ID));
                sqlCmd.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(pRota.VeiculoID));
                sqlCmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pRota.ProvaID));
                // dataTrigger is a non-nullable DateTime but still goes through
                // DBNullValidator.DBNull, like the pRota fields.
                sqlCmd.Parameters.AddWithValue("@data", DBNullValidator.DBNull(dataTrigger));

                sqlCmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                sqlCmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                sqlCmd.CommandType = CommandType.StoredProcedure;

                sqlCmd.ExecuteNonQuery();

                int res = -1;
                res = (int)sqlCmd.Parameters["@retValue"].Value;

                // Again the procedure must RETURN exactly 1, and any other value raises
                // NotInsertedException("Rota").
                if (res != 1)
                    throw new NotInsertedException("Rota");

                log.DebugFormat("RotaGPS[{0}] deleted succeded", pRota.ProvaID);

            }
            catch (SqlException sqlEx)
            {
                //SQL 2000 Errors
                throw new DBMessage(sqlEx.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if ((openedConnection != null) && (openedConnection.State == ConnectionState.Open))
                {
                    openedConnection.Close();
                }
            }
        }

        /// <summary>
        /// Returns the points whose ids appear in the table-valued function dbo.Limpa_Rotas for the
        /// given prova, etapa, vehicle and date range, with data shifted by the Prova's GMT hours.
        /// Unlike the other queries it returns a typed List&lt;IRotaGPS&gt; and writes no debug
        /// trace; it has no ORDER BY.
        /// </summary>
        public List<IRotaGPS> GetErrosAoRepararRota(int provaID, int etapaID, int VeiculoID, DateTime dataInicio, DateTime dataFim)
        {
            SqlConnection openedConnection = null;
            List<IRotaGPS> res = new List<IRotaGPS>();
            try
            {
                try
                {
                    openedConnection = DALConnectionManager.GetInstance().Connection;
                    if (openedConnection.State != ConnectionState.Open)
                    {
                        openedConnection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                // Only the id column of the function's result is used. The points themselves are
                // read again from RotaGPS, so they carry the table's current values. The function
                // itself decides whether @DIni and @DFim are compared in stored or shifted time.
                SqlCommand sqlCmd = new SqlCommand("SELECT id, veiculoID, safetyboxID, provaID, etapaID, DATEADD(hh, (SELECT GMT FROM Prova WHERE ProvaID = @provaID) ,data) AS data, latitude, longitude, velocidade, rumo, altitude, satelites, inputs, outputs, customInput_1, customInput_2,logcomunicacaoID, sensores, cobertura FROM RotaGPS"
                                                    + " where id in ( select id from dbo.Limpa_Rotas(@provaID ,@etapaID, @VeiculoID, @DIni, @DFim))", openedConnection);
                sqlCmd.Parameters.AddWithValue("@provaID", provaID);
                sqlCmd.Parameters.AddWithValue("@etapaID", etapaID);
                sqlCmd.Parameters.AddWithValue("@VeiculoID", VeiculoID);
                sqlCmd.Parameters.AddWithValue("@DIni", dataInicio);
                sqlCmd.Parameters.AddWithValue("@DFim", dataFim);
                
                SqlDataReader reader = sqlCmd.ExecuteReader();

                SmartDataReader smdr = new SmartDataReader(reader);

                while (smdr.Read())
                {
                    IRotaGPS temp = new RotaGPS(smdr.GetInt32(0), smdr.GetInt32(1), smdr.GetInt32(2), smdr.GetInt32(3), smdr.GetInt32(4), smdr.GetDateTime(5), smdr.GetDouble(6), smdr.GetDouble(7), smdr.GetInt32(8), smdr.GetInt32(9), smdr.GetDouble(10), smdr.GetInt32(11), smdr.GetInt32(12), smdr.GetInt32(13), smdr.GetInt32(14), smdr.GetInt32(15));

                    //Valores soman: sensores, cobertura
                    temp.LogComunicacaoID = smdr.GetInt32(16);
                    temp.Sensores = smdr.GetInt32(17);
                    temp.Cobertura = smdr.GetBoolean(18);

                    res.Add(temp);
                }

            }
            catch (SqlException sqlEx)
            {
                //SQL 2000 Errors
                throw new DBMessage(sqlEx.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if ((openedConnection != null) && (openedConnection.State == ConnectionState.Open))
                {
                    openedConnection.Close();
                }
            }
            return res;
        }

        /// <summary>
        /// Returns every point of every vehicle in one stage, unordered and with unshifted times.
        /// </summary>
        public ArrayList GetRotaGPSByProvaEtapaID(int provaID, int etapaID)
        {
            SqlConnection openedConnection = null;
            ArrayList res = new ArrayList();
            try
            {
                try
                {
                    openedConnection = DALConnectionManager.GetInstance().Connection;
                    if (openedConnection.State != ConnectionState.Open)
                    {
                        openedConnection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                // Same 19-column list and ordinal mapping as GetAllObjects, with only a prova and
                // etapa filter added.
                SqlCommand sqlCmd = new SqlCommand("SELECT id, veiculoID, safetyboxID, provaID, etapaID, data, latitude, longitude, velocidade, rumo, altitude, satelites, inputs, outputs, customInput_1, customInput_2, logComunicacaoID, sensores, cobertura FROM RotaGPS WHERE ProvaID = @ProvaID AND EtapaID = @EtapaID", openedConnection);
                // Unlike the other query methods, these int arguments go through
                // DBNullValidator.DBNull before binding.
                sqlCmd.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(provaID));
                sqlCmd.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(etapaID));
                SqlDataReader reader = sqlCmd.ExecuteReader();

                SmartDataReader smdr = new SmartDataReader(reader);

                while (smdr.Read())
                {
                    IRotaGPS temp = new RotaGPS(smdr.GetInt32(0), smdr.GetInt32(1), smdr.GetInt32(2), smdr.GetInt32(3), smdr.GetInt32(4), smdr.GetDateTime(5), smdr.GetDouble(6), smdr.GetDouble(7), smdr.GetInt32(8), smdr.GetInt32(9), smdr.GetDouble(10), smdr.GetInt32(11), smdr.GetInt32(12), smdr.GetInt32(13), smdr.GetInt32(14), smdr.GetInt32(15));

                    //Valores soman: sensores, cobertura
                    temp.LogComunicacaoID = smdr.GetInt32(16);
                    temp.Sensores = smdr.GetInt32(17);
                    temp.Cobertura = smdr.GetBoolean(18);

                    res.Add(temp);
                }

                // The count is logged after the loop, so it reflects every row actually mapped.
                log.Debug(String.Format("Returning {0} RotasGPS", res.Count));
            }
            catch (SqlException sqlEx)
            {
                //SQL 2000 Errors
                throw new DBMessage(sqlEx.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if ((openedConnection != null) && (openedConnection.State == ConnectionState.Open))
                {
                    openedConnection.Close();
                }
            }
            return res;
        }

        #endregion
    }
}
