/*
 * Stores and reads communication log rows in the LogComunicacao SQL Server table. Insert, Update
 * and Delete act on the one record handed to the constructor: each calls a stored procedure and
 * treats a procedure return value of 1 as success, and Insert writes the new key back onto that
 * record. The query methods ignore that record. They run inline parameterized SELECTs and build a
 * fresh LogComunicacao for each row from a fixed column order. Every method takes its connection
 * from DALConnectionManager, opens it if needed and closes it in finally. Connection failures
 * become CannotConnectException and SqlExceptions become DBMessage carrying the server error
 * number. The two GetLastID methods return the highest ID for a prova and etapa, and that number
 * can be passed back as actualID to the matching paged reads.
 */
using System;
using System.Text;
using System.Collections;

using SRODL.Interfaces;
using System.Data.SqlClient;
using SRODL.ClassDefinition;
using TELNELIO.ConnectionHelper;
using SRODL.Exceptions.DAL;
using TELNELIO.Utils;
using SRODL.Enums;

namespace TELNELIO.Logs
{
    public class DALLogComunicacao : IDALLogComunicacao
    {

        /// <summary>
        /// Record that Insert, Update and Delete send to the database. Only the constructor sets
        /// it, and Insert also writes the generated PK_ID back into it, so the caller's object sees
        /// the new key.
        /// </summary>
        private SRODL.ClassDefinition.Logs.ILogComunicacao logCom;

        /// <summary>
        /// Logger taken from SRLogManager in the constructor; every method writes its Debug traces
        /// through it.
        /// </summary>
        private SafetyRally.Logger.ISRLog log;

        public DALLogComunicacao(SRODL.ClassDefinition.Logs.ILogComunicacao logC)
        {

            log = SafetyRally.Logger.SRLogManager.GetCommonLogger();

            log.Debug("Creating object DALAnomaliaParagem");



            // The reference is stored as given, with no null check. A null logC only fails later,
            // when a write method reads its properties.
            logCom = logC;

        }

        /// <summary>
        /// Inserts logCom through InserirLogComunicacao and copies the generated key into
        /// logCom.PK_ID. A return value other than 1 raises NotInsertedException and leaves PK_ID
        /// as it was.
        /// </summary>
        public void Insert()
        {

            log.Debug("Initializing LogComunicacao insert method");

            SqlConnection connection = null;

            try
            {



                // The inner try keeps connection setup apart from the rest. Any failure there, a
                // SqlException included, is wrapped as CannotConnectException and so reaches the
                // caller without passing through the outer SqlException handler.
                try
                {

                    connection = DALConnectionManager.GetInstance().Connection;

                    // The connection from DALConnectionManager may already be open. Opening only
                    // when it is not Open avoids the InvalidOperationException that
                    // SqlConnection.Open throws on an open connection.
                    if (connection.State != System.Data.ConnectionState.Open)
                    {
                        connection.Open();
                    }

                    log.Debug("Database Connection established");
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                string storedProc = "[dbo].[InserirLogComunicacao]";



                SqlCommand cmd = new SqlCommand(storedProc, connection);

                // Each property passes through DBNullValidator.DBNull before binding. These
                // parameter names must match the ones InserirLogComunicacao declares, because
                // binding is by name and not by position.
                cmd.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(logCom.ProvaID));
                cmd.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(logCom.EtapaID));
                cmd.Parameters.AddWithValue("@datai", DBNullValidator.DBNull(logCom.DataInicio));
                cmd.Parameters.AddWithValue("@dataf", DBNullValidator.DBNull(logCom.DataFim));
                cmd.Parameters.AddWithValue("@numTelefone", DBNullValidator.DBNull(logCom.NumTelefone));
                cmd.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(logCom.VeiculoID));
                cmd.Parameters.AddWithValue("@tipocomandoid", DBNullValidator.DBNull(logCom.TipoComandoID));
                cmd.Parameters.AddWithValue("@comandoenviado", DBNullValidator.DBNull(logCom.ComandoEnviado));
                cmd.Parameters.AddWithValue("@tipocomunicacaoid", DBNullValidator.DBNull(logCom.TipoComunicacaoID));
                cmd.Parameters.AddWithValue("@comandorecebido", DBNullValidator.DBNull(logCom.ComandoRecebido));
                cmd.Parameters.AddWithValue("@sucesso", DBNullValidator.DBNull(logCom.Sucesso));

                // Receives the procedure's RETURN value. Insert, Update and Delete all treat
                // exactly 1 as success and every other value as failure.
                cmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;

                // Output parameter that the procedure fills with the new row's key. Its value is
                // available only after ExecuteNonQuery has returned, which is why it is read
                // further down.
                cmd.Parameters.Add("@ID", System.Data.SqlDbType.Int);
                cmd.Parameters["@ID"].Direction = System.Data.ParameterDirection.Output;

                // Runs the text as a procedure call, which is what gives the ReturnValue and
                // Output parameter directions their meaning.
                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                cmd.ExecuteNonQuery();

                int result = -1;
                // For example, a return of 0 skips the PK_ID assignment and throws
                // NotInsertedException, and the finally block then closes the connection.
                result = (int)cmd.Parameters["@retValue"].Value;

                if (result != 1)
                {
                    throw new NotInsertedException("LogComunicacao");
                }

                // Assigned only after the success check, so a failed insert never changes the
                // caller's PK_ID.
                logCom.PK_ID = (int)cmd.Parameters["@ID"].Value;

                log.Debug("LogComunicacao insertion succeded");
            }
            catch (SqlException ex)
            {
                // Only ex.Number is handed to DBMessage, so the SQL message text and the original
                // exception object are not available to callers.
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                // All other exceptions are rethrown with their stack trace intact. These include
                // CannotConnectException from the inner block and NotInsertedException thrown
                // above.
                throw;
            }
            finally
            {
                // Runs on success and failure alike. Closing here means the next call finds the
                // connection closed and reopens it at the State check.
                if (connection != null && connection.State == System.Data.ConnectionState.Open)
                {

                    connection.Close();
                }
            }

        }

        /// <summary>
        /// Deletes the row keyed by logCom.PK_ID through ApagarLogComunicacao, also sending ProvaID
        /// and EtapaID. A return value other than 1 raises NotDeletedException. The logCom object
        /// itself is left unchanged.
        /// </summary>
        public void Delete()
        {

            log.Debug("Initializing LogComunicacao erasing method");

            SqlConnection connection = null;
            try
            {

                try
                {

                    connection = DALConnectionManager.GetInstance().Connection;

                    if (connection.State != System.Data.ConnectionState.Open)
                    {
                        connection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                string storedProc = "[dbo].[ApagarLogComunicacao]";



                SqlCommand cmd = new SqlCommand(storedProc, connection);

                // PK_ID must already hold the row's key, for example one set by Insert or copied
                // from an object returned by a query method.
                cmd.Parameters.AddWithValue("@LogComunicacaoID", DBNullValidator.DBNull(logCom.PK_ID));

                cmd.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(logCom.ProvaID));
                cmd.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(logCom.EtapaID));

                cmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;

                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                cmd.ExecuteNonQuery();

                int result = -1;
                result = (int)cmd.Parameters["@retValue"].Value;

                if (result != 1)
                {
                    throw new NotDeletedException("LogComunicacao");
                }

                log.Debug("LogComunicacao deletion succeded");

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
                if (connection != null && connection.State == System.Data.ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }

        public void Update()
        {
            log.Debug("initializing LogComunicacao update method");


            SqlConnection connection = null;
            try
            {
                try
                {
                    connection = DALConnectionManager.GetInstance().Connection;

                    if (connection.State != System.Data.ConnectionState.Open)
                    {
                        connection.Open();
                    }

                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                string storedProc = "[dbo].[ActualizarLogComunicacao]";



                SqlCommand cmd = new SqlCommand(storedProc, connection);
                // The key comes first, followed by the same eleven fields Insert sends under the
                // same parameter names. A field added to one procedure call also needs adding to
                // the other.
                cmd.Parameters.AddWithValue("@LogComunicacaoID", DBNullValidator.DBNull(logCom.PK_ID));
                cmd.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(logCom.ProvaID));
                cmd.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(logCom.EtapaID));
                cmd.Parameters.AddWithValue("@datai", DBNullValidator.DBNull(logCom.DataInicio));
                cmd.Parameters.AddWithValue("@dataf", DBNullValidator.DBNull(logCom.DataFim));
                cmd.Parameters.AddWithValue("@numTelefone", DBNullValidator.DBNull(logCom.NumTelefone));
                cmd.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(logCom.VeiculoID));
                cmd.Parameters.AddWithValue("@tipocomandoid", DBNullValidator.DBNull(logCom.TipoComandoID));
                cmd.Parameters.AddWithValue("@comandoenviado", DBNullValidator.DBNull(logCom.ComandoEnviado));
                cmd.Parameters.AddWithValue("@tipocomunicacaoid", DBNullValidator.DBNull(logCom.TipoComunicacaoID));
                cmd.Parameters.AddWithValue("@comandorecebido", DBNullValidator.DBNull(logCom.ComandoRecebido));
                cmd.Parameters.AddWithValue("@sucesso", DBNullValidator.DBNull(logCom.Sucesso));



                cmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;

                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                cmd.ExecuteNonQuery();

                int result = -1;
                result = (int)cmd.Parameters["@retValue"].Value;

                if (result != 1)
                {
                    throw new NotUpdatedException("LogComunicacao");
                }

                log.Debug("LogComunicacao update succeded ");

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
                if (connection != null && connection.State == System.Data.ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Reads every row of LogComunicacao, with no filter, into an ArrayList of LogComunicacao
        /// objects. An empty table gives an empty list, not null.
        /// </summary>
        public ArrayList GetAllObjects()
        {

            log.Debug("Initializing LogComunicacao GetAllObjects method");

            SqlConnection connection = null;

            ArrayList logsComunicacao = new ArrayList();

            try
            {
                try
                {

                    connection = DALConnectionManager.GetInstance().Connection;

                    if (connection.State != System.Data.ConnectionState.Open)
                    {
                        connection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                // The ordinals used below follow this SELECT list. For example, tipocomandoID is
                // the last column at index 11, even though TipoComandoID comes earlier among the
                // Insert parameters. Reordering the list means renumbering every GetXxx call in
                // all four read methods.
                SqlCommand sql = new SqlCommand("SELECT LogComunicacaoid, provaid, etapaid, datai, dataf, numTelefone, veiculoID, comandoenviado, tipocomunicacaoid, comandorecebido, sucesso, tipocomandoID FROM [LogComunicacao]", connection);

                // The reader is consumed in full by the loop below before finally closes the
                // connection.
                SqlDataReader dr = sql.ExecuteReader();
                SmartDataReader sdr = new SmartDataReader(dr);

                while (sdr.Read())
                {

                    // This local variable hides the logCom field. Each row gets its own new
                    // object, so reads never touch the record used by the write methods.
                    SRODL.ClassDefinition.Logs.ILogComunicacao logCom;

                    logCom = new SRODL.ClassDefinition.Logs.LogComunicacao();

                    logCom.PK_ID = sdr.GetInt32(0);

                    logCom.ProvaID = sdr.GetInt32(1);
                    logCom.EtapaID = sdr.GetInt32(2);

                    logCom.DataInicio = sdr.GetDateTime(3);
                    logCom.DataFim = sdr.GetDateTime(4);
                    logCom.NumTelefone = sdr.GetString(5);
                    logCom.VeiculoID = sdr.GetInt32(6);
                    logCom.ComandoEnviado = sdr.GetString(7);
                    logCom.TipoComunicacaoID = sdr.GetInt32(8);
                    logCom.ComandoRecebido = sdr.GetString(9);
                    logCom.Sucesso = sdr.GetBoolean(10);
                    logCom.TipoComandoID = sdr.GetInt32(11);

                    logsComunicacao.Add(logCom);
                }

                log.DebugFormat("Returning {0} LogComunicacao", logsComunicacao.Count);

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
                if (connection != null && connection.State == System.Data.ConnectionState.Open)
                {

                    connection.Close();
                }
            }

            return logsComunicacao;
        }

        /// <summary>
        /// Returns up to numLinhas rows for one prova and etapa whose ID is at least actualID. For
        /// example, provaID 3, etapaID 1, actualID 40 and numLinhas 10 yield at most ten rows with
        /// IDs of 40 or more. The comparison is inclusive, so passing the last ID already read
        /// returns that row again.
        /// </summary>
        public ArrayList GetLogComunicacaoByLastIDs(int provaID, int etapaID, int actualID, int numLinhas)
        {

            log.Debug("Initializing LogComunicacao GetLogComunicacaoByLastIDs method");

            SqlConnection connection = null;

            ArrayList logsComunicacao = new ArrayList();

            try
            {
                try
                {

                    connection = DALConnectionManager.GetInstance().Connection;

                    if (connection.State != System.Data.ConnectionState.Open)
                    {
                        connection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                // TOP takes @numLinhas inside parentheses, which SQL Server requires when the row
                // count is a variable. A numLinhas of 0 returns no rows.
                string query = "SELECT top (@numLinhas) LogComunicacaoid, provaid, etapaid, datai, dataf, numTelefone, veiculoID, comandoenviado, tipocomunicacaoid, comandorecebido, sucesso, tipocomandoID FROM [LogComunicacao] where provaID = @provaID and etapaID = @etapaID and logcomunicacaoid >= @actualID";

                SqlCommand sql = new SqlCommand(query, connection);

                sql.Parameters.AddWithValue("@numLinhas", numLinhas);
                sql.Parameters.AddWithValue("@provaID", provaID);
                sql.Parameters.AddWithValue("@etapaID", etapaID);
                sql.Parameters.AddWithValue("@actualID", actualID);


                SqlDataReader dr = sql.ExecuteReader();
                SmartDataReader sdr = new SmartDataReader(dr);

                while (sdr.Read())
                {

                    SRODL.ClassDefinition.Logs.ILogComunicacao logCom;

                    logCom = new SRODL.ClassDefinition.Logs.LogComunicacao();

                    logCom.PK_ID = sdr.GetInt32(0);

                    logCom.ProvaID = sdr.GetInt32(1);
                    logCom.EtapaID = sdr.GetInt32(2);

                    logCom.DataInicio = sdr.GetDateTime(3);
                    logCom.DataFim = sdr.GetDateTime(4);
                    logCom.NumTelefone = sdr.GetString(5);
                    logCom.VeiculoID = sdr.GetInt32(6);
                    logCom.ComandoEnviado = sdr.GetString(7);
                    logCom.TipoComunicacaoID = sdr.GetInt32(8);
                    logCom.ComandoRecebido = sdr.GetString(9);
                    logCom.Sucesso = sdr.GetBoolean(10);
                    logCom.TipoComandoID = sdr.GetInt32(11);

                    logsComunicacao.Add(logCom);
                }

                log.DebugFormat("Returning {0} LogComunicacao", logsComunicacao.Count);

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
                if (connection != null && connection.State == System.Data.ConnectionState.Open)
                {

                    connection.Close();
                }
            }

            return logsComunicacao;
        }


        /// <summary>
        /// Returns the highest logcomunicacaoid for the prova and etapa, or 0 when there are none,
        /// because isnull turns the empty max into 0. For example, IDs 5, 9 and 12 give 12. The
        /// initial -1 is never returned, since every path either assigns result or throws.
        /// </summary>
        public int GetLastIDLogComunicacao(int provaID, int etapaID)
        {

            log.Debug("Initializing LogComunicacao GetLastIDLogComunicacao method");

            SqlConnection connection = null;

            int result = -1;

            try
            {
                try
                {

                    connection = DALConnectionManager.GetInstance().Connection;

                    if (connection.State != System.Data.ConnectionState.Open)
                    {
                        connection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                string query = "SELECT isnull(max(logcomunicacaoid), 0) FROM [LogComunicacao] where provaID = @provaID and etapaID = @etapaID";

                SqlCommand sql = new SqlCommand(query, connection);

                sql.Parameters.AddWithValue("@provaID", provaID);
                sql.Parameters.AddWithValue("@etapaID", etapaID);

                // ExecuteScalar returns the single value as an object, and the unboxing cast
                // succeeds only while that value is an int.
                result = (int)sql.ExecuteScalar();
               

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
                if (connection != null && connection.State == System.Data.ConnectionState.Open)
                {

                    connection.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the same paging as GetLogComunicacaoByLastIDs but also restricts results to one
        /// tipocomandoID and to rows whose dataf is not null, so entries without an end date are
        /// left out.
        /// </summary>
        public ArrayList GetLogComunicacaoByTipo(int provaID, int etapaID, int actualID, int numLinhas, TipoComandoEnum tipoComunicacao)
        {
            
            
            log.Debug("Initializing LogComunicacao GetLogComunicacaoByLastIDs method");

            SqlConnection connection = null;

            ArrayList logsComunicacao = new ArrayList();

            try
            {
                try
                {

                    connection = DALConnectionManager.GetInstance().Connection;

                    if (connection.State != System.Data.ConnectionState.Open)
                    {
                        connection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                // The dataf condition matches the one in GetLastIDLogComunicacaoByTipo, so an ID
                // taken from that method falls within the set this query reads.
                string query = "SELECT top (@numLinhas) LogComunicacaoid, provaid, etapaid, datai, dataf, numTelefone, veiculoID, comandoenviado, tipocomunicacaoid, comandorecebido, sucesso, tipocomandoID FROM [LogComunicacao] where provaID = @provaID and etapaID = @etapaID and logcomunicacaoid >= @actualID and tipocomandoID = @tpComandoID and dataf is not null";

                SqlCommand sql = new SqlCommand(query, connection);

                sql.Parameters.AddWithValue("@numLinhas", numLinhas);
                sql.Parameters.AddWithValue("@provaID", provaID);
                sql.Parameters.AddWithValue("@etapaID", etapaID);
                sql.Parameters.AddWithValue("@actualID", actualID);
                // The enum is bound with AddWithValue and compared against tipocomandoID, so the
                // enum's numeric values must match the IDs stored in that column.
                sql.Parameters.AddWithValue("@tpComandoID", tipoComunicacao);


                SqlDataReader dr = sql.ExecuteReader();
                SmartDataReader sdr = new SmartDataReader(dr);

                while (sdr.Read())
                {

                    SRODL.ClassDefinition.Logs.ILogComunicacao logCom;

                    logCom = new SRODL.ClassDefinition.Logs.LogComunicacao();

                    logCom.PK_ID = sdr.GetInt32(0);

                    logCom.ProvaID = sdr.GetInt32(1);
                    logCom.EtapaID = sdr.GetInt32(2);

                    logCom.DataInicio = sdr.GetDateTime(3);
                    logCom.DataFim = sdr.GetDateTime(4);
                    logCom.NumTelefone = sdr.GetString(5);
                    logCom.VeiculoID = sdr.GetInt32(6);
                    logCom.ComandoEnviado = sdr.GetString(7);
                    logCom.TipoComunicacaoID = sdr.GetInt32(8);
                    logCom.ComandoRecebido = sdr.GetString(9);
                    logCom.Sucesso = sdr.GetBoolean(10);
                    logCom.TipoComandoID = sdr.GetInt32(11);

                    logsComunicacao.Add(logCom);
                }

                log.DebugFormat("Returning {0} LogComunicacao", logsComunicacao.Count);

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
                if (connection != null && connection.State == System.Data.ConnectionState.Open)
                {

                    connection.Close();
                }
            }

            return logsComunicacao;
        }

        /// <summary>
        /// Returns the highest ID among rows of the given tipocomandoid whose dataf is set, or 0
        /// when none exist. It uses the same filters as GetLogComunicacaoByTipo, so its result
        /// lines up with that method's actualID.
        /// </summary>
        public int GetLastIDLogComunicacaoByTipo(int provaID, int etapaID, TipoComandoEnum tipoComando)
        {

            log.Debug("Initializing LogComunicacao GetLastIDLogComunicacaoByTipo method");

            SqlConnection connection = null;

            int result = -1;

            try
            {
                try
                {

                    connection = DALConnectionManager.GetInstance().Connection;

                    if (connection.State != System.Data.ConnectionState.Open)
                    {
                        connection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                // For example, if rows 7 and 15 have this command type but row 15 has a null
                // dataf, the result is 7.
                string query = "SELECT isnull(max(logcomunicacaoid), 0) FROM [LogComunicacao] where provaID = @provaID and etapaID = @etapaID and tipocomandoid = @tipoCom and dataf is not null";

                SqlCommand sql = new SqlCommand(query, connection);

                sql.Parameters.AddWithValue("@provaID", provaID);
                sql.Parameters.AddWithValue("@etapaID", etapaID);
                sql.Parameters.AddWithValue("@tipoCom", tipoComando);


                result = (int)sql.ExecuteScalar();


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
                if (connection != null && connection.State == System.Data.ConnectionState.Open)
                {

                    connection.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Works like GetLogComunicacaoByTipo but filters on sucesso instead of dataf, so rows with
        /// a null dataf are included here. For example, sucesso false with actualID 0 returns up to
        /// numLinhas entries of that command type whose sucesso is false, starting from the lowest
        /// IDs allowed.
        /// </summary>
        public ArrayList GetLogComunicacaoByTipoSucesso(int provaID, int etapaID, int actualID, int numLinhas, bool sucesso, TipoComandoEnum tipoComunicacao)
        {

            log.Debug("Initializing LogComunicacao GetLogComunicacaoByLastIDs method");

            SqlConnection connection = null;

            ArrayList logsComunicacao = new ArrayList();

            try
            {
                try
                {

                    connection = DALConnectionManager.GetInstance().Connection;

                    if (connection.State != System.Data.ConnectionState.Open)
                    {
                        connection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                string query = "SELECT top (@numLinhas) LogComunicacaoid, provaid, etapaid, datai, dataf, numTelefone, veiculoID, comandoenviado, tipocomunicacaoid, comandorecebido, sucesso, tipocomandoID FROM [LogComunicacao] where provaID = @provaID and etapaID = @etapaID and logcomunicacaoid >= @actualID and tipocomandoID = @tpComandoID and sucesso = @success";

                SqlCommand sql = new SqlCommand(query, connection);

                sql.Parameters.AddWithValue("@numLinhas", numLinhas);
                sql.Parameters.AddWithValue("@provaID", provaID);
                sql.Parameters.AddWithValue("@etapaID", etapaID);
                sql.Parameters.AddWithValue("@actualID", actualID);
                sql.Parameters.AddWithValue("@tpComandoID", tipoComunicacao);
                // Under SQL comparison rules, rows whose sucesso is null match neither true nor
                // false, so this method never returns them.
                sql.Parameters.AddWithValue("@success", sucesso);



                SqlDataReader dr = sql.ExecuteReader();
                SmartDataReader sdr = new SmartDataReader(dr);

                while (sdr.Read())
                {

                    SRODL.ClassDefinition.Logs.ILogComunicacao logCom;

                    logCom = new SRODL.ClassDefinition.Logs.LogComunicacao();

                    logCom.PK_ID = sdr.GetInt32(0);

                    logCom.ProvaID = sdr.GetInt32(1);
                    logCom.EtapaID = sdr.GetInt32(2);

                    logCom.DataInicio = sdr.GetDateTime(3);
                    logCom.DataFim = sdr.GetDateTime(4);
                    logCom.NumTelefone = sdr.GetString(5);
                    logCom.VeiculoID = sdr.GetInt32(6);
                    logCom.ComandoEnviado = sdr.GetString(7);
                    logCom.TipoComunicacaoID = sdr.GetInt32(8);
                    logCom.ComandoRecebido = sdr.GetString(9);
                    logCom.Sucesso = sdr.GetBoolean(10);
                    logCom.TipoComandoID = sdr.GetInt32(11);

                    logsComunicacao.Add(logCom);
                }

                log.DebugFormat("Returning {0} LogComunicacao", logsComunicacao.Count);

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
                if (connection != null && connection.State == System.Data.ConnectionState.Open)
                {

                    connection.Close();
                }
            }

            // Reached only when no exception has escaped, so callers never receive a partly filled
            // list.
            return logsComunicacao;
        }
    }
}
