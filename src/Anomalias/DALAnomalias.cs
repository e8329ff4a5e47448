/*
 * Reads, for one event and stage, the vehicles still taking part that show an anomaly: too long
 * without a position, zero speed, or a last position without GPS. Each method follows the same
 * sequence. It gets the connection from the DALConnectionManager singleton and opens it if needed,
 * then runs one parameterised SQL Server query under READ UNCOMMITTED and maps the rows into a
 * dictionary keyed by vehicle id, or into a count. It closes the connection in a finally block.
 * Connection failures surface as CannotConnectException, SQL errors as DBMessage carrying the
 * server error number, and anything else passes through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using TELNELIO.ConnectionHelper;

using TELNELIO.Utils;
using SRODL.ClassDefinition.Engine.Anomalias;
using SRODL.Interfaces.Engine.Anomalias;
using SRODL.Exceptions.DAL;

namespace TELNELIO.Anomalias
{
    /// <summary>
    /// Implements IDALAnomalias and keeps no state of its own, so every call opens and closes the
    /// connection itself.
    /// </summary>
    public class DALAnomalias : IDALAnomalias
    {
        public DALAnomalias()
        { }

        /// <summary>
        /// Returns vehicle id mapped to minutes without a position, for vehicles whose inactivity
        /// reaches triggerTime minutes. The filter is the same as GetVeiculosByInactividadeCount,
        /// so the count equals this dictionary's size when both run against the same data.
        /// </summary>
        public Dictionary<int, int> GetVeiculosByInactividade(int provaid, int etapaid, int triggerTime)
        {
            SqlConnection conn = null;
            Dictionary<int, int> lstVeiculosCausaInactividade = new Dictionary<int, int>();

            try
            {

                try
                {
                    //Obter ligação à base de dados
                    conn = DALConnectionManager.GetInstance().Connection;

                    // The connection is opened only when it is not already open, so a connection
                    // the manager returns already open is reused rather than opened twice.
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception ex)
                {
                    // Any failure while obtaining or opening the connection is wrapped here.
                    // Because SqlException is sealed, this wrapper is not caught by the
                    // SqlException handler below, and reaches the caller through the plain
                    // rethrow.
                    throw new CannotConnectException(ex);
                }

                // READ UNCOMMITTED lets the read skip waiting on writers' locks, at the cost of
                // possibly seeing uncommitted rows. Rows with a null stage also match any stage,
                // and negative minutes always match. For example, with triggerTime 10, rows with
                // 12 and -1 minutes are returned, and a row with 5 is not.
                SqlCommand cmd = new SqlCommand(

                    "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED; " +
                    "SELECT veiculoid, minutos FROM TempoSemPosicao WHERE " +
                    "[provaID] = @provaID AND (etapaID = @etapaID OR etapaid IS NULL) " +
                    "AND (minutos >= @minutos OR minutos < 0) " +
                    "AND estadoparticipacaoid = @estado"

                    , conn);

                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(provaid));
                cmd.Parameters.AddWithValue("@etapaID", DBNullValidator.DBNull(etapaid));
                cmd.Parameters.AddWithValue("@minutos", DBNullValidator.DBNull(triggerTime));
                // Limits the query to vehicles whose participation state is NaProva, passed as the
                // enum's integer value.
                cmd.Parameters.AddWithValue("@estado", DBNullValidator.DBNull((int)SRODL.ClassDefinition.Enumeradores.EstadoParticipacao.NaProva));

                SqlDataReader dataReader = cmd.ExecuteReader();
                SmartDataReader reader = new SmartDataReader(dataReader);
                while (reader.Read())
                {
                    int veiculoId = reader.GetInt32(0);
                    int minutos = reader.GetInt32(1);
                    // Dictionary.Add throws ArgumentException if the view yields the same
                    // veiculoid twice, and that exception leaves through the general rethrow, not
                    // as a DBMessage.
                    lstVeiculosCausaInactividade.Add(veiculoId, minutos);
                }
            }
            catch (SqlException ex)
            {
                // Only the SQL Server error number is kept, and the original exception is not
                // passed to DBMessage.
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                // Rethrowing with a bare throw keeps the original stack trace, so
                // CannotConnectException and other errors reach the caller as they were raised.
                throw;
            }
            finally
            {
                // Closing in finally runs on success and on every exception path. The null check
                // covers a failure before the connection was obtained.
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }

            return lstVeiculosCausaInactividade;
        }

        /// <summary>
        /// Returns zero-speed anomalies keyed by vehicle id for one exact stage. Unlike the
        /// inactivity query, rows with a null stage are not matched here.
        /// </summary>
        public Dictionary<int, IAnomaliaVelocidadeZero> GetVeiculosByVelocidadeZero(int provaid, int etapaid)
        {
            SqlConnection conn = null;
            Dictionary<int, IAnomaliaVelocidadeZero> lstVeiculosVelocidade = new Dictionary<int, IAnomaliaVelocidadeZero>();

            try
            {

                try
                {
                    //Obter ligação à base de dados
                    conn = DALConnectionManager.GetInstance().Connection;

                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                SqlCommand cmd = new SqlCommand(

                    "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED; " +
                    "SELECT provaID, etapaid, veiculoid, dataultimaposicao, paragensconsecutivos FROM velocidadeZero WHERE " +
                    "[provaID] = @provaID AND etapaID = @etapaID " +
                    "AND estadoparticipacaoid = @estado"

                    , conn);

                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(provaid));
                cmd.Parameters.AddWithValue("@etapaID", DBNullValidator.DBNull(etapaid));
                cmd.Parameters.AddWithValue("@estado", DBNullValidator.DBNull((int)SRODL.ClassDefinition.Enumeradores.EstadoParticipacao.NaProva));

                SqlDataReader dataReader = cmd.ExecuteReader();
                SmartDataReader reader = new SmartDataReader(dataReader);
                while (reader.Read())
                {
                    // Only columns 2 to 4 are mapped: vehicle id, time of last position and count
                    // of consecutive stops. The ordinals must stay in step with the SELECT column
                    // order.
                    IAnomaliaVelocidadeZero anomalia = new AnomaliaVelocidadeZero();
                    anomalia.VeiculoID = reader.GetInt32(2);
                    anomalia.UltimaPosicao = reader.GetDateTime(3);
                    anomalia.ParagensConsecutivas = reader.GetInt32(4);

                    // The key is the same vehicle id stored in the object, so a duplicate vehicle
                    // row throws ArgumentException from Add.
                    lstVeiculosVelocidade.Add(anomalia.VeiculoID, anomalia);
                }
            }
            catch (SqlException ex)
            {
                throw new DBMessage(ex.Number);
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

            return lstVeiculosVelocidade;
        }

        /// <summary>
        /// Returns each vehicle's id mapped to the time of its last position without GPS, for one
        /// exact stage and only for vehicles in the NaProva state.
        /// </summary>
        public Dictionary<int, DateTime> GetVeiculosWithouGPS(int provaid, int etapaid)
        {
            SqlConnection conn = null;
            Dictionary<int, DateTime> veiculos = new Dictionary<int, DateTime>();

            try
            {

                try
                {
                    //Obter ligação à base de dados
                    conn = DALConnectionManager.GetInstance().Connection;

                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                // ORDER BY veiculoid sorts the rows, but a Dictionary does not promise to
                // enumerate in insertion order, so callers should not rely on that order.
                SqlCommand cmd = new SqlCommand(

                    "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED; " +
                    "select veiculoid, data from ultimasPosicoesSemGPS where provaid = @provaID and etapaid = @etapaID and estadoparticipacaoid = @estado order by veiculoid"
                    , conn);

                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(provaid));
                cmd.Parameters.AddWithValue("@etapaID", DBNullValidator.DBNull(etapaid));
                cmd.Parameters.AddWithValue("@estado", DBNullValidator.DBNull((int)SRODL.ClassDefinition.Enumeradores.EstadoParticipacao.NaProva));

                SqlDataReader dataReader = cmd.ExecuteReader();
                SmartDataReader reader = new SmartDataReader(dataReader);
                while (reader.Read())
                {
                    // Column 0 is read as the key and column 1 as the DateTime, and a repeated
                    // veiculoid throws from Add.
                    veiculos.Add(reader.GetInt32(0), reader.GetDateTime(1));
                }
            }
            catch (SqlException ex)
            {
                throw new DBMessage(ex.Number);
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

            return veiculos;
        }

        /// <summary>
        /// Counts the rows the inactivity query would return, using the same null-stage and
        /// negative-minutes rules, without transferring them.
        /// </summary>
        public int GetVeiculosByInactividadeCount(int provaid, int etapaid, int triggerTime)
        {
            SqlConnection conn = null;
            int count = 0;

            try
            {

                try
                {
                    //Obter ligação à base de dados
                    conn = DALConnectionManager.GetInstance().Connection;

                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                SqlCommand cmd = new SqlCommand(

                    "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED; " +
                    "SELECT COUNT(*) FROM TempoSemPosicao WHERE " +
                    "[provaID] = @provaID AND (etapaID = @etapaID OR etapaid IS NULL) " +
                    "AND (minutos >= @minutos OR minutos < 0) " +
                    "AND estadoparticipacaoid = @estado"

                    , conn);

                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(provaid));
                cmd.Parameters.AddWithValue("@etapaID", DBNullValidator.DBNull(etapaid));
                cmd.Parameters.AddWithValue("@minutos", DBNullValidator.DBNull(triggerTime));
                cmd.Parameters.AddWithValue("@estado", DBNullValidator.DBNull((int)SRODL.ClassDefinition.Enumeradores.EstadoParticipacao.NaProva));

                // COUNT(*) comes back from SQL Server as int, so the cast unboxes directly. An
                // empty match yields 0, not null.
                count = (int)cmd.ExecuteScalar();
            }
            catch (SqlException ex)
            {
                throw new DBMessage(ex.Number);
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

            return count;
        }

        /// <summary>
        /// Counts zero-speed rows for the exact stage and the NaProva state, matching the filter of
        /// GetVeiculosByVelocidadeZero.
        /// </summary>
        public int GetVeiculosByVelocidadeZeroCount(int provaid, int etapaid)
        {
            SqlConnection conn = null;
            int count=0;

            try
            {

                try
                {
                    //Obter ligação à base de dados
                    conn = DALConnectionManager.GetInstance().Connection;

                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                SqlCommand cmd = new SqlCommand(

                    "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED; " +
                    "SELECT COUNT(*) FROM velocidadeZero WHERE " +
                    "[provaID] = @provaID AND etapaID = @etapaID " +
                    "AND estadoparticipacaoid = @estado"

                    , conn);

                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(provaid));
                cmd.Parameters.AddWithValue("@etapaID", DBNullValidator.DBNull(etapaid));
                cmd.Parameters.AddWithValue("@estado", DBNullValidator.DBNull((int)SRODL.ClassDefinition.Enumeradores.EstadoParticipacao.NaProva));

                // As in the other count, the scalar is an int and is 0 when no vehicle matches.
                count= (int)cmd.ExecuteScalar();
            }
            catch (SqlException ex)
            {
                throw new DBMessage(ex.Number);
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

            return count;
        }
    }
}
