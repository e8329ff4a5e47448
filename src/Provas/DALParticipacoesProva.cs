/*
 * Reads and writes rows of the ParticipacaoProva table, each linking a pilot, team, safety box,
 * vehicle, event and participation state, and maps them to IParticipacaoProva objects. Insert,
 * Delete and Update act on the participation passed to the constructor, while the query methods
 * ignore it and take their filters as arguments. Every method gets its connection from
 * DALConnectionManager, opens it if needed and closes it in a finally block. Connection failures
 * surface as CannotConnectException, SQL errors as DBMessage carrying the server error number, and
 * stored procedures must return exactly 1 to count as success.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using TELNELIO.ConnectionHelper;
using TELNELIO.Utils;
using SRODL.ClassDefinition.Provas;
using SRODL.Exceptions.DAL;
using SRODL.Interfaces.Provas;
using SafetyRally.Logger;
using SRODL.Enums;

namespace TELNELIO.Provas
{
    /// <summary>
    /// DAL for <see cref="IParticipacaoProva"/>.
    /// </summary>
    public class DALParticipacoesProva : IDALParticipacaoProva
    {
        #region Fields
        /// <summary>
        /// The participation that Insert, Delete and the parameterless Update write to the
        /// database; it is set only in the constructor and none of the query methods read it.
        /// </summary>
        private IParticipacaoProva pParticipacao;
        /// <summary>
        /// Instância de <see cref="ISRLog"/>  retirada do <see cref="SRLogManager"/>.
        /// </summary>
        private ISRLog log = SRLogManager.GetCommonLogger();
        #endregion Fields

        #region Constructor

        /// <summary>
        /// Criar uma nova instancia de <see cref="DALParticipacoesProva"/>.
        /// </summary>
        /// <param name="pPart"><see cref="IParticipacaoProva"/> para criar o DALParticipacoesProva.</param>
        public DALParticipacoesProva(IParticipacaoProva pPart)
        {
            // The constructor only logs and stores the reference; it does not touch the database,
            // so connection problems appear only when a method is called.
            log.Debug("creating object DALParticipacoesProva");
            pParticipacao = pPart;
        }
        #endregion Constructor

        #region Methods

        #region Methods Manipulation
        /// <summary>
        /// Adiciona a pParticipacao à BD
        /// </summary>
        public void Insert()
        {
            // Insert sends all six fields of pParticipacao to the InserirParticipacaoProva stored
            // procedure and treats any return value other than 1 as failure.
            log.Debug("Initializing DALParticipacoesProva Insert method");
            SqlConnection conn = null;
            try
            {
                // Any failure while getting or opening the connection, including a SqlException
                // from Open, is wrapped here as CannotConnectException, so the outer SqlException
                // handler never sees connection errors; they leave through the generic rethrow
                // instead.
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    // The connection may already be open when taken from the manager, so Open is
                    // called only when it is not, since opening an already open SqlConnection
                    // throws.
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                string sql = "[dbo].[InserirParticipacaoProva]";
                SqlCommand cmd = new SqlCommand(sql, conn);
                // Parameter names must match the stored procedure's own parameter names, because
                // CommandType.StoredProcedure binds them by name rather than by position.
                cmd.Parameters.AddWithValue("@pilotoID", DBNullValidator.DBNull(pParticipacao.PilotoID));
                cmd.Parameters.AddWithValue("@equipaID", DBNullValidator.DBNull(pParticipacao.EquipaID));
                cmd.Parameters.AddWithValue("@safetyBoxID", DBNullValidator.DBNull(pParticipacao.SafetyBoxID));
                cmd.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(pParticipacao.VeiculoID));
                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pParticipacao.ProvaID));
                cmd.Parameters.AddWithValue("@estadoParticipacaoID", DBNullValidator.DBNull(pParticipacao.EstadoParticiacaoID));

                // A ReturnValue parameter captures the procedure's RETURN status, which is the
                // only success signal checked here; the row count from ExecuteNonQuery is ignored.
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.ExecuteNonQuery();

                int funcret = -1;
                funcret = (int)cmd.Parameters["@retValue"].Value;
                // Success needs a return value of exactly 1; 0, -1 or any other status throws
                // NotInsertedException, which the generic catch then rethrows unchanged.
                if (funcret != 1)
                {
                    throw new NotInsertedException("Participacao Prova");
                }

                log.Debug("ParticipacaoProva insert succeded");
            }
            catch (SqlException sqle)
            {
                // The SqlException is replaced by a DBMessage holding only its error number, so
                // callers map server errors by number and the original message and stack are not
                // passed on.
                throw new DBMessage(sqle.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The connection is closed on every path, success or exception, but only if it was
                // obtained and is still open.
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        /// <summary>
        /// Apaga a equipa da prova.
        /// </summary>
        public void Delete()
        {
            // Delete identifies the row to remove by the event and vehicle of pParticipacao alone;
            // the pilot, team, safety box and state values are not sent.
            log.Debug("initializing DALParticipacoesProva delete method ");
            SqlConnection conn = null;
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                // ApagarParticipacaoProva receives only provaID and veiculoID, so the pair is
                // treated as the key of a participation; a return value other than 1 throws
                // NotDeletedException.
                string sql = "[dbo].[ApagarParticipacaoProva]";

                SqlCommand cmd = new SqlCommand(sql, conn);

                cmd.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(pParticipacao.VeiculoID));
                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pParticipacao.ProvaID));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.ExecuteNonQuery();

                int funcret = -1;
                funcret = (int)cmd.Parameters["@retValue"].Value;
                if (funcret != 1)
                {
                    throw new NotDeletedException("ParticipacaoProva");
                }

                log.Debug("ParticipacoesProva delete succedded");
            }
            catch (SqlException sqle)
            {
                throw new DBMessage(sqle.Number);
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
        /// Actualiza a pParticipacao na BD.
        /// </summary>
        public void Update()
        {
            // The parameterless overload runs the in-place update branch of
            // Update(IParticipacaoProva), which rewrites the row using the current values of
            // pParticipacao.
            Update(null);
        }

        #endregion Methods Manipulation

        #region Methods Consults

        /// <summary>
        /// Retorna todas as pParticipacao
        /// </summary>
        /// <returns>Retorna uma lista de pParticipacao.</returns>
        public ArrayList GetAllObjects()
        {
            // GetAllObjects returns every participation in the table with no filter; an empty
            // table yields an empty list, never null.
            SqlConnection conn = null;
            ArrayList objectsList = new ArrayList();
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                // SELECT * means the ordinals 0 to 5 below depend on the table's physical column
                // order matching pilot, team, safety box, vehicle, event and state.
                SqlCommand cmd = new SqlCommand("SELECT * FROM ParticipacaoProva", conn);

                SqlDataReader reader = cmd.ExecuteReader();

                SmartDataReader sdr = new SmartDataReader(reader);

                // Each row read becomes a new ParticipacaoProva; values are read by ordinal, so
                // the mapping order here must match the column order of the query.
                while (sdr.Read())
                {
                    IParticipacaoProva p = new ParticipacaoProva();
                    p.PilotoID = sdr.GetInt32(0);
                    p.EquipaID = sdr.GetInt32(1);
                    p.SafetyBoxID = sdr.GetInt32(2);
                    p.VeiculoID = sdr.GetInt32(3);
                    p.ProvaID = sdr.GetInt32(4);
                    p.EstadoParticiacaoID = sdr.GetInt32(5);
                    objectsList.Add(p);
                }
                log.Debug(String.Format("Returning {0} ParticipacoesProva", objectsList.Count));
            }
            catch (SqlException sqle)
            {
                throw new DBMessage(sqle.Number);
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
            return objectsList;
        }

        /// <summary>
        /// Retorna todas as ParticipacoesProva duma determinada prova.
        /// </summary>
        /// <param name="provaID">ID da prova que queremos consultar.</param>
        /// <returns>Retorna uma lista de ParticipacoesProva.</returns>
        public ArrayList GetParticipacaoProvaByProvaID(int provaID)
        {
            // Returns all participations of one event; an event with no participations gives an
            // empty list.
            SqlConnection conn = null;
            ArrayList objectsList = new ArrayList();
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                // Columns are named explicitly here, so the ordinal reads below follow this select
                // list rather than the table definition.
                SqlCommand cmd = new SqlCommand("SELECT pilotoid, equipaid, safetyboxid, veiculoid, provaid, estadoparticipacaoid FROM ParticipacaoProva where provaID = @ID", conn);
                // The event id is bound as a parameter, not concatenated into the SQL text.
                cmd.Parameters.AddWithValue("@ID", provaID);

                SqlDataReader reader = cmd.ExecuteReader();

                SmartDataReader sdr = new SmartDataReader(reader);

                while (sdr.Read())
                {
                    IParticipacaoProva p = new ParticipacaoProva();
                    p.PilotoID = sdr.GetInt32(0);
                    p.EquipaID = sdr.GetInt32(1);
                    p.SafetyBoxID = sdr.GetInt32(2);
                    p.VeiculoID = sdr.GetInt32(3);
                    p.ProvaID = sdr.GetInt32(4);
                    p.EstadoParticiacaoID = sdr.GetInt32(5);
                    objectsList.Add(p);
                }
                log.Debug(String.Format("Returning {0} ParticipacoesProva", objectsList.Count));
            }
            catch (SqlException sqle)
            {
                throw new DBMessage(sqle.Number);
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
            return objectsList;
        }

        /// <summary>
        /// Retorna todas as ParticipacoesProva dum determinado estado duma determinada prova.
        /// </summary>
        /// <param name="provaID">ID da prova que queremos consultar.</param>
        /// <param name="estadoID">ID do estado da participacao que queremos consultar.</param>
        /// <returns>Retorna uma lista de ParticipacoesProva.</returns>
        public ArrayList GetParticipacaoProvaByEstadoParticipacao(int provaID, EstadoParticipacaoEnum estadoID)
        {
            // Filters participations of one event by state; an event with no participations in
            // that state returns an empty list.
            SqlConnection conn = null;
            ArrayList objectsList = new ArrayList();
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                SqlCommand cmd = new SqlCommand("SELECT * FROM ParticipacaoProva where provaID = @ID and estadoparticipacaoID = @estadoID", conn);
                cmd.Parameters.AddWithValue("@ID", provaID);
                // The enum value is passed directly as the parameter and compared against
                // estadoparticipacaoID, so the enum's numeric values must match the ids stored in
                // that column.
                cmd.Parameters.AddWithValue("@estadoID", estadoID);

                SqlDataReader reader = cmd.ExecuteReader();

                SmartDataReader sdr = new SmartDataReader(reader);

                while (sdr.Read())
                {
                    IParticipacaoProva p = new ParticipacaoProva();
                    p.PilotoID = sdr.GetInt32(0);
                    p.EquipaID = sdr.GetInt32(1);
                    p.SafetyBoxID = sdr.GetInt32(2);
                    p.VeiculoID = sdr.GetInt32(3);
                    p.ProvaID = sdr.GetInt32(4);
                    p.EstadoParticiacaoID = sdr.GetInt32(5);
                    objectsList.Add(p);
                }
                log.Debug(String.Format("Returning {0} ParticipacoesProva", objectsList.Count));
            }
            catch (SqlException sqle)
            {
                throw new DBMessage(sqle.Number);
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
            return objectsList;
        }

        /// <summary>
        /// Retorna a participação de uma determinada prova com o veiculo pedido.
        /// </summary>
        /// <param name="provaID">ID da prova que queremos consultar.</param>
        /// <param name="veiculoID">ID do veiculo que queremos consultar.</param>
        /// <returns>Retorna a participação encontrada, ou null se não existir.</returns>
        public IParticipacaoProva GetParticipacaoProvaByVeiculoID(int provaID, int veiculoID)
        {
            // Looks up the single participation of one vehicle in one event; p stays null when
            // nothing matches, and the caller receives null in that case.
            SqlConnection conn = null;
            IParticipacaoProva p = null;
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                SqlCommand cmd = new SqlCommand("SELECT * FROM ParticipacaoProva where provaID = @ID and veiculoID = @veiculoID", conn);
                cmd.Parameters.AddWithValue("@ID", provaID);
                cmd.Parameters.AddWithValue("@veiculoID", veiculoID);
                SqlDataReader reader = cmd.ExecuteReader();

                SmartDataReader sdr = new SmartDataReader(reader);

                // Only the first row is read; if more than one row matched the event and vehicle,
                // the rest are ignored.
                if (sdr.Read())
                {
                    p = new ParticipacaoProva();
                    p.PilotoID = sdr.GetInt32(0);
                    p.EquipaID = sdr.GetInt32(1);
                    p.SafetyBoxID = sdr.GetInt32(2);
                    p.VeiculoID = sdr.GetInt32(3);
                    p.ProvaID = sdr.GetInt32(4);
                    p.EstadoParticiacaoID = sdr.GetInt32(5);
                    log.DebugFormat("Found ParticipacoesProva", p.EstadoParticiacaoID);
                }
                else
                {
                    log.Debug("ParticipacoesProva Not found ");
                }
            }
            catch (SqlException sqle)
            {
                throw new DBMessage(sqle.Number);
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
            return p;
        }

        #endregion Methods Consults

        /// <summary>
        /// With a null argument the row is updated in place from pParticipacao; with a non-null
        /// argument the old participation is deleted and the new one inserted, both inside one
        /// transaction so the pair succeeds or fails together.
        /// </summary>
        public void Update(IParticipacaoProva nova)
        {
            log.Debug("Initializing DALParticipacoesProva update method");
            SqlConnection conn = null;
            // Kept outside the try so the catch blocks can roll back; it stays null if opening the
            // connection or starting the transaction fails, and then no rollback is attempted.
            SqlTransaction tr = null;
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                    // BeginTransaction is inside the connection try, so a failure to start the
                    // transaction is also reported as CannotConnectException.
                    tr = conn.BeginTransaction();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }
                // A null argument selects the in-place update; any other value selects the replace
                // path.
                if (nova == null)
                {
                    // ActualizarParticipacaoProva receives all six fields of pParticipacao,
                    // including the event and vehicle ids that identify the row.
                    string sql = "[dbo].[ActualizarParticipacaoProva]";

                    SqlCommand cmd = new SqlCommand(sql, conn);

                    cmd.Parameters.AddWithValue("@pilotoID", DBNullValidator.DBNull(pParticipacao.PilotoID));
                    cmd.Parameters.AddWithValue("@equipaID", DBNullValidator.DBNull(pParticipacao.EquipaID));
                    cmd.Parameters.AddWithValue("@safetyBoxID", DBNullValidator.DBNull(pParticipacao.SafetyBoxID));
                    cmd.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(pParticipacao.VeiculoID));
                    cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pParticipacao.ProvaID));
                    cmd.Parameters.AddWithValue("@estadoParticipacaoID", DBNullValidator.DBNull(pParticipacao.EstadoParticiacaoID));

                    cmd.Parameters.Add("@retValue", SqlDbType.Int);
                    cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Each command must be enlisted in the pending transaction, because SqlClient
                    // refuses to run a command on a connection with an open local transaction
                    // unless its Transaction property is set.
                    cmd.Transaction = tr;
                    cmd.ExecuteNonQuery();
                    int funcret = -1;
                    funcret = (int)cmd.Parameters["@retValue"].Value;
                    // A return value other than 1 throws NotUpdatedException before Commit, so the
                    // catch below rolls the transaction back.
                    if (funcret != 1)
                    {
                        throw new NotUpdatedException("ParticipacaoProva");
                    }
                    tr.Commit();

                    log.Debug("ParticipacoesProva update succeded");
                }
                else
                {
                    // The replace path deletes by the old key taken from pParticipacao and inserts
                    // all fields from nova; for example, moving event 4 from vehicle 12 to vehicle
                    // 15 deletes (4, 12) and then inserts the new row with vehicle 15.
                    string sql = "[dbo].[ApagarParticipacaoProva]";

                    SqlCommand cmd = new SqlCommand(sql, conn);

                    cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pParticipacao.ProvaID));
                    cmd.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(pParticipacao.VeiculoID));

                    cmd.Parameters.Add("@retValue", SqlDbType.Int);
                    cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Transaction = tr;
                    cmd.ExecuteNonQuery();

                    int funcret = -1;
                    funcret = (int)cmd.Parameters["@retValue"].Value;
                    // If the delete does not report 1, the insert is never attempted and the
                    // transaction is rolled back.
                    if (funcret != 1)
                    {
                        throw new NotDeletedException("ParticipacaoProva");
                    }

                    sql = "[dbo].[InserirParticipacaoProva]";
                    // A new SqlCommand is built for the insert, so the delete's parameters are not
                    // reused and @retValue is declared again for this call.
                    cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@pilotoID", DBNullValidator.DBNull(nova.PilotoID));
                    cmd.Parameters.AddWithValue("@equipaID", DBNullValidator.DBNull(nova.EquipaID));
                    cmd.Parameters.AddWithValue("@safetyBoxID", DBNullValidator.DBNull(nova.SafetyBoxID));
                    cmd.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(nova.VeiculoID));
                    cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(nova.ProvaID));
                    cmd.Parameters.AddWithValue("@estadoParticipacaoID", DBNullValidator.DBNull(nova.EstadoParticiacaoID));

                    cmd.Parameters.Add("@retValue", SqlDbType.Int);
                    cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Transaction = tr;
                    cmd.ExecuteNonQuery();

                    // funcret is reused for the insert's status; a value other than 1 throws
                    // NotInsertedException, and the rollback in the catch also undoes the delete
                    // that already ran.
                    funcret = -1;
                    funcret = (int)cmd.Parameters["@retValue"].Value;
                    if (funcret != 1)
                    {
                        throw new NotInsertedException("Participacao Prova");
                    }
                    // The only commit on the replace path, reached only after both procedures have
                    // returned 1.
                    tr.Commit();
                }
            }
            catch (SqlException sqle)
            {
                // The transaction is rolled back before the error is translated into DBMessage, so
                // no partial delete or update remains.
                if (tr != null) tr.Rollback();
                throw new DBMessage(sqle.Number);
            }
            catch (Exception)
            {
                // Non-SQL failures, such as the NotUpdated, NotDeleted and NotInserted exceptions
                // thrown above, also roll back before being rethrown unchanged.
                if (tr != null) tr.Rollback();
                throw;
            }
            finally
            {
                // Closing happens after any rollback or commit, since the finally block runs after
                // the catch blocks.
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        /// <summary>
        /// Retorna as participações da prova em questão que não têm caução.
        /// </summary>
        /// <param name="ProvaID">ID da prova que queremos consultar.</param>
        /// <returns>Retorna uma lista de ParticipacoesProva.</returns>
        public ArrayList GetParticipacaoProvaWithoutCaucao(int ProvaID)
        {
            // Lists the participations of an event whose vehicle has no row in caucao for that
            // same event; an event where every vehicle has a caucao returns an empty list.
            SqlConnection conn = null;
            ArrayList objectsList = new ArrayList();
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                // The NOT IN subquery is limited to caucao rows of the same event, so a caucao
                // recorded for a vehicle in another event does not exclude it here; @ID is used in
                // both places and bound once.
                SqlCommand cmd = new SqlCommand("SELECT [PilotoID],[EquipaID],[SafetyBoxID],[VeiculoID],[ProvaID],[estadoParticipacaoID] " +
                    "from participacaoprova where provaid = @ID and veiculoid not in ( select veiculoid from caucao where provaid = @ID )", conn);
                cmd.Parameters.AddWithValue("@ID", ProvaID);

                SqlDataReader reader = cmd.ExecuteReader();

                SmartDataReader sdr = new SmartDataReader(reader);

                while (sdr.Read())
                {
                    IParticipacaoProva p = new ParticipacaoProva();
                    p.PilotoID = sdr.GetInt32(0);
                    p.EquipaID = sdr.GetInt32(1);
                    p.SafetyBoxID = sdr.GetInt32(2);
                    p.VeiculoID = sdr.GetInt32(3);
                    p.ProvaID = sdr.GetInt32(4);
                    p.EstadoParticiacaoID = sdr.GetInt32(5);
                    objectsList.Add(p);
                }
                log.Debug(String.Format("Returning {0} ParticipacoesProva", objectsList.Count));
            }
            catch (SqlException sqle)
            {
                throw new DBMessage(sqle.Number);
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
            return objectsList;
        }

        /// <summary>
        /// Retorna as participações da prova em questão que não têm caução, mais a do veiculo pedido.
        /// </summary>
        /// <param name="ProvaID">ID da prova que queremos consultar.</param>
        /// <param name="veiculoID">ID do veiculo que queremos consultar.</param>
        /// <returns>Retorna uma lista de ParticipacoesProva.</returns>
        public ArrayList GetParticipacaoProvaWithoutCaucao(int ProvaID, int veiculoID)
        {
            // Like the one-argument overload, but also includes the participation of the given
            // vehicle even when it already has a caucao.
            SqlConnection conn = null;
            ArrayList objectsList = new ArrayList();
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                // UNION removes duplicate rows, so if vehicle 7 has no caucao it appears once, not
                // twice; if it has one, it is still added by the second select. A vehicle not in
                // the event adds nothing.
                SqlCommand cmd = new SqlCommand("SELECT [PilotoID],[EquipaID],[SafetyBoxID],[VeiculoID],[ProvaID],[estadoParticipacaoID] " +
                    "from participacaoprova where provaid = @ID and veiculoid not in ( select veiculoid from caucao where provaid = @ID ) " +
                    "union " +
                    "( SELECT [PilotoID],[EquipaID],[SafetyBoxID],[VeiculoID],[ProvaID],[estadoParticipacaoID] " +
                    "from participacaoprova where provaid = @ID and veiculoid=@vID )", conn);
                cmd.Parameters.AddWithValue("@ID", ProvaID);
                // @vID only affects the second select of the union; the first select filters by
                // event alone.
                cmd.Parameters.AddWithValue("@vID", veiculoID);

                SqlDataReader reader = cmd.ExecuteReader();

                SmartDataReader sdr = new SmartDataReader(reader);

                while (sdr.Read())
                {
                    IParticipacaoProva p = new ParticipacaoProva();
                    p.PilotoID = sdr.GetInt32(0);
                    p.EquipaID = sdr.GetInt32(1);
                    p.SafetyBoxID = sdr.GetInt32(2);
                    p.VeiculoID = sdr.GetInt32(3);
                    p.ProvaID = sdr.GetInt32(4);
                    p.EstadoParticiacaoID = sdr.GetInt32(5);
                    objectsList.Add(p);
                }
                log.Debug(String.Format("Returning {0} ParticipacoesProva", objectsList.Count));
            }
            catch (SqlException sqle)
            {
                throw new DBMessage(sqle.Number);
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
            return objectsList;
        }

        /// <summary>
        /// Retorna as participações das infracções da prova em questão, etapa e zona pedida.
        /// </summary>
        /// <param name="ProvaID">ID da prova que queremos consultar.</param>
        /// <param name="EtapaID">ID da etapa que queremos consultar.</param>
        /// <param name="ZonaRadarID">ID da Zona que queremos consultar.</param>
        /// <returns>Retorna uma lista de ParticipacoesProva.</returns>
        public ArrayList GetParticipacaoProvaWithInfraccoes(int ProvaID, int EtapaID, int ZonaRadarID)
        {
            // Lists participations of an event whose vehicle has at least one infraction in the
            // given stage inside the position range of the given radar zone.
            SqlConnection conn = null;
            ArrayList objectsList = new ArrayList();
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                // An infraction counts when its zonaid lies between the zone's posicaoInicio and
                // posicaoFim, both ends included; for a zone spanning 3 to 7, infractions at
                // zonaid 3, 5 or 7 count, while 8 does not. The zone row is joined on the same
                // event and stage.
                SqlCommand cmd = new SqlCommand("SELECT [PilotoID],[EquipaID],[SafetyBoxID],[VeiculoID],[ProvaID],[estadoParticipacaoID] "+
                "from participacaoprova where provaid = @ID and veiculoid in ( "+
                "select distinct I.veiculoID " +
                "from infraccoes I, zonaradar ZR where I.ProvaID = ZR.ProvaID and I.EtapaID = ZR.EtapaID "+
                "and I.ProvaID = @ID and I.EtapaID = @EID and I.zonaid >= ZR.posicaoInicio and I.zonaid <= ZR.posicaoFim "+
                "and ZR.zonaID = @ZID )", conn);
                // @ID filters both the outer participation query and the infraction subquery, so
                // only infractions and participations of the same event are matched.
                cmd.Parameters.AddWithValue("@ID", ProvaID);
                cmd.Parameters.AddWithValue("@EID", EtapaID);
                cmd.Parameters.AddWithValue("@ZID", ZonaRadarID);

                SqlDataReader reader = cmd.ExecuteReader();

                SmartDataReader sdr = new SmartDataReader(reader);

                // DISTINCT in the subquery and the IN test mean a vehicle with several infractions
                // still yields one participation row.
                while (sdr.Read())
                {
                    IParticipacaoProva p = new ParticipacaoProva();
                    p.PilotoID = sdr.GetInt32(0);
                    p.EquipaID = sdr.GetInt32(1);
                    p.SafetyBoxID = sdr.GetInt32(2);
                    p.VeiculoID = sdr.GetInt32(3);
                    p.ProvaID = sdr.GetInt32(4);
                    p.EstadoParticiacaoID = sdr.GetInt32(5);
                    objectsList.Add(p);
                }
                log.Debug(String.Format("Returning {0} ParticipacoesProva", objectsList.Count));
            }
            catch (SqlException sqle)
            {
                throw new DBMessage(sqle.Number);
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
            return objectsList;
        }
        #endregion Methods

    }
}
