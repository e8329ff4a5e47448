/*
 * Stores, reads and removes queued "Pendente" messages, each tied to a prova ID and an output mode
 * (Voz, BI, Base, Router or GPRS). Insert, Update and Delete act on the IPendente handed to the
 * constructor through stored procedures, while the other methods take a prova ID and run inline
 * SQL against the Pendente table in the SafetyRally database. Each Pop method reads the row with
 * the lowest pendenteid for its mode and then removes it by wrapping that row in a second
 * DALPendente and calling Delete, so one call both fetches and dequeues. The Count and Clear
 * methods select the same mode groups as the matching Pop method. Every method gets its connection
 * from the DALConnectionManager singleton, opens it if needed and closes it in finally, and turns
 * SqlException into DBMessage.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Collections;

using TELNELIO.ConnectionHelper;
using TELNELIO.Utils;

using SRODL.Enumerations;
using SRODL.Exceptions.DAL;
using SRODL.Interfaces.Pendente;
using SRODL.ClassDefinition.Pendente;

using SafetyRally.Logger;

namespace TELNELIO
{
    public class DALPendente : IDALPendente, IDALStructure
    {
        /// <summary>
        /// Record used by Insert, Update and Delete. The query, Pop, Count and Clear methods never
        /// read it and work only from their provaID argument.
        /// </summary>
        private IPendente pendent;
        /// <summary>
        /// Common logger, taken in the constructor, so it is set before any method runs.
        /// </summary>
        private ISRLog log;


        /// <summary>
        /// The record is stored as given, with no null check. A null record only fails later, when
        /// Insert, Update or Delete reads its properties. The Pop methods build their own instance
        /// around each row they read.
        /// </summary>
        public DALPendente(IPendente par)
        {
            this.log = SRLogManager.GetCommonLogger();
            this.log.Debug("Creating object DALPendente");
            this.pendent = par;
        }
        #region IDALStructure Members

        /// <summary>
        /// Sends every field except PendenteID to InserterPendente's stored procedure, so the
        /// procedure gets no row identifier from this side. The call counts as successful only when
        /// the procedure's RETURN value is exactly 1.
        /// </summary>
        public void Insert()
        {

            this.log.Debug("Initializing Pendente insert method");

            SqlConnection conn = null;
            try
            {
                // Any failure while getting or opening the connection, including a SqlException
                // from Open, is wrapped in CannotConnectException here. It is not a SqlException,
                // so the outer catch rethrows it unchanged and connection failures never become
                // DBMessage.
                try
                {
                    // The connection object comes from the shared manager rather than being
                    // created here. Opening it only when it is not already Open avoids an
                    // exception from calling Open on an open connection.
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                    this.log.Debug("Database Connection established");
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                String cmdText = "[dbo].[InserirPendente]";
                SqlCommand cmd = new SqlCommand(cmdText, conn);
                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(this.pendent.ProvaID));
                cmd.Parameters.AddWithValue("@modoSaida", DBNullValidator.DBNull(this.pendent.ModoSaida));
                cmd.Parameters.AddWithValue("@protocoloID", DBNullValidator.DBNull(this.pendent.Protocolo));
                cmd.Parameters.AddWithValue("@destino", DBNullValidator.DBNull(this.pendent.Destino));
                cmd.Parameters.AddWithValue("@comando", DBNullValidator.DBNull(this.pendent.Comando));
                cmd.Parameters.AddWithValue("@data", DBNullValidator.DBNull(this.pendent.Data));
                cmd.Parameters.AddWithValue("@tipoComando", DBNullValidator.DBNull(this.pendent.TipoComando));
                // A ReturnValue parameter holds the procedure's RETURN status. It can be read only
                // after ExecuteNonQuery has completed, which is why the value check follows the
                // execute.
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();
                int retValue;
                // For example, if the procedure returns 0, the check below throws
                // NotInsertedException("Pendente"). That exception passes through the generic
                // catch and keeps its type.
                retValue = (int)cmd.Parameters["@retValue"].Value;
                if (retValue != 1)
                    throw new NotInsertedException("Pendente");
                this.log.Debug("Pendente insertion succeded");

            }
            catch (SqlException e)
            {
                // Only the SQL Server error number goes into DBMessage. The original message text
                // and stack trace of the SqlException are not passed on.
                throw new DBMessage(e.Number);
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace. It lets CannotConnectException and
                // NotInsertedException reach the caller with their own types.
                throw;
            }
            finally
            {
                // conn is still null when GetInstance itself failed. The state test skips Close
                // when the connection never opened.
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        /// <summary>
        /// Identifies the row by both ProvaID and PendenteID of the stored record, so both must be
        /// set. The Pop methods rely on this to remove the row they have just read.
        /// </summary>
        public void Delete()
        {
            this.log.Debug("Initializing Pendente erasing method");

            SqlConnection conn = null;
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                // As with Insert, the stored procedure's RETURN value must be exactly 1. Any other
                // value, including 0 when no row matched, raises NotDeletedException.
                String cmdText = "[dbo].[ApagarPendente]";
                SqlCommand cmd = new SqlCommand(cmdText, conn);
                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(this.pendent.ProvaID));
                cmd.Parameters.AddWithValue("@pendenteID", DBNullValidator.DBNull(this.pendent.PendenteID));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();
                // The -1 start value is overwritten straight away by the return parameter, so it
                // never reaches the comparison.
                int retValue = -1;
                retValue = (int)cmd.Parameters["@retValue"].Value;
                if (retValue != 1)
                    throw new NotDeletedException("Pendente");
                this.log.Debug("Pendente deletion succeded");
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
        /// Sends all eight fields, PendenteID included, so the record must already identify an
        /// existing row. The procedure must return 1, or NotUpdatedException is raised.
        /// </summary>
        public void Update()
        {
            this.log.Debug("initializing Pendente update method");

            SqlConnection conn = null;
            try
            {
                try
                {
                    // Same connect-or-wrap step as Insert: failures here surface as
                    // CannotConnectException, not DBMessage.
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                String cmdText = "[dbo].[ActualizarPendente]";
                SqlCommand cmd = new SqlCommand(cmdText, conn);
                cmd.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(this.pendent.ProvaID));
                cmd.Parameters.AddWithValue("@pendenteID", DBNullValidator.DBNull(this.pendent.PendenteID));
                cmd.Parameters.AddWithValue("@modoSaida", DBNullValidator.DBNull(this.pendent.ModoSaida));
                cmd.Parameters.AddWithValue("@protocoloID", DBNullValidator.DBNull(this.pendent.Protocolo));
                cmd.Parameters.AddWithValue("@destino", DBNullValidator.DBNull(this.pendent.Destino));
                cmd.Parameters.AddWithValue("@comando", DBNullValidator.DBNull(this.pendent.Comando));
                cmd.Parameters.AddWithValue("@data", DBNullValidator.DBNull(this.pendent.Data));
                cmd.Parameters.AddWithValue("@tipoComando", DBNullValidator.DBNull(this.pendent.TipoComando));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();
                int retValue = -1;
                // A return other than 1, for example 0 when no row matched, throws
                // NotUpdatedException("Pendente") from inside the try. The generic catch then
                // rethrows it as it is.
                retValue = (int)cmd.Parameters["@retValue"].Value;
                if (retValue != 1)
                    throw new NotUpdatedException("Pendente");
                this.log.Debug("AnomaliaParagem update succeded");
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

        #endregion


        //<summary>
        //Method to obtain all pending messages stored
        //</summary>
        public System.Collections.ArrayList GetAllObjects()
        {
            // Reads every row of the table for all provas, with no WHERE and no ORDER BY, so the
            // list order is whatever the server returns. An empty table yields an empty ArrayList,
            // never null.
            this.log.Debug("Initializing Pendente GetAllObjects method");
            SqlConnection conn = null;
            ArrayList msgs = new ArrayList();
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                // The table name includes the SafetyRally database, so the query targets that
                // database whatever the connection's default catalog is. The column order here
                // fixes the ordinal positions 0 to 7 used below.
                SqlCommand cmd = new SqlCommand("SELECT [ProvaID],[PendenteID],[modoSaida],[protocoloID],[destino],[comando],[data],[tipoComandoID] FROM [SafetyRally].[dbo].[Pendente]", conn);
                SqlDataReader reader = cmd.ExecuteReader();
                // Rows are read through the SmartDataReader wrapper by ordinal. Adding or
                // reordering a column in the SELECT shifts every index that follows it.
                SmartDataReader read = new SmartDataReader(reader);
                while (read.Read())
                {
                    // A new Pendente is created for each row so that list entries do not share
                    // state. Each holds the row's own protocoloID, unlike PopVoz.
                    IPendente msg = new Pendente();
                    msg.ProvaID = read.GetInt32(0);
                    msg.PendenteID = read.GetInt32(1);
                    msg.ModoSaida = read.GetInt32(2);
                    msg.Protocolo = read.GetInt32(3);
                    msg.Destino = read.GetString(4);
                    msg.Comando = read.GetString(5);
                    msg.Data = read.GetDateTime(6);
                    msg.TipoComando = read.GetInt32(7);
                    msgs.Add(msg);
                }
                // The count is logged before the finally closes the connection. The list itself is
                // returned only after the finally block has run.
                this.log.DebugFormat("Returning {0} Pendente", msgs.Count);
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
            return msgs;
        }

        //<summary>
        //Method to obtain a Pendente information regard the provaID with the modo Voz
        //</summary>
        public IPendente PopVoz(int provaID)
        {
            // msg stays null when no queued Voz row exists for the prova, and that null is what
            // the caller receives.
            SqlConnection conn = null;
            IPendente msg = null;
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                // TOP 1 with ORDER BY provaid, pendenteid returns the lowest pendenteid, because
                // the WHERE already fixes provaid. For example, with Voz rows 7 and 4 for prova 3,
                // the first call returns and removes 4, the second 7, and the third returns null.
                SqlCommand cmd = new SqlCommand("SELECT top 1 [ProvaID],[PendenteID],[modoSaida],[protocoloID],[destino],[comando],[data],[tipoComandoID] FROM [SafetyRally].[dbo].[Pendente] where provaid = @prova and modosaida = @modo order by provaid, pendenteid", conn);
                // The OutputMode enum value is cast to int to match the integer modosaida column.
                cmd.Parameters.AddWithValue("@modo", (int)OutputMode.Voz);
                cmd.Parameters.AddWithValue("@prova", provaID);
                SqlDataReader reader = cmd.ExecuteReader();
                SmartDataReader read = new SmartDataReader(reader);
                if (read.Read())
                {
                    msg = new Pendente();
                    msg.ProvaID = read.GetInt32(0);
                    msg.PendenteID = read.GetInt32(1);
                    msg.ModoSaida = read.GetInt32(2);
                    // Protocolo is always set to -1 here and column 3 is not read, even though the
                    // SELECT includes it. The other Pop methods copy the stored protocoloID.
                    msg.Protocolo = -1;
                    msg.Destino = read.GetString(4);
                    msg.Comando = read.GetString(5);
                    msg.Data = read.GetDateTime(6);
                    msg.TipoComando = read.GetInt32(7);
                    // The row just read is removed through Delete, using its ProvaID and
                    // PendenteID. If Delete throws, for example NotDeletedException, the exception
                    // propagates and the message is not returned. The nested Delete gets, opens
                    // and closes a connection through the manager before this method's finally
                    // runs.
                    IDALPendente dal = new DALPendente(msg);
                    dal.Delete();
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
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
            return msg;
        }


        //<summary>
        //Method to obtain a Pendente information regard the provaID with BI or Base as output
        //</summary>
        public IPendente PopDados(int provaID)
        {
            // Same fetch-and-remove pattern as PopVoz, except that it returns null when the prova
            // has no BI or Base row queued.
            SqlConnection conn = null;
            IPendente msg = null;
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                // BI and Base rows are treated as one queue. The lowest pendenteid among both
                // modes comes first, whichever mode it has.
                SqlCommand cmd = new SqlCommand("SELECT top 1 [ProvaID],[PendenteID],[modoSaida],[protocoloID],[destino],[comando],[data], [tipoComandoID] FROM [SafetyRally].[dbo].[Pendente] where provaID = @prova and (modosaida = @modo or modosaida = @modoB) order by provaid, pendenteid", conn);
                cmd.Parameters.AddWithValue("@modo", (int)OutputMode.BI);
                cmd.Parameters.AddWithValue("@modoB", (int)OutputMode.Base);
                cmd.Parameters.AddWithValue("@prova", provaID);
                SqlDataReader reader = cmd.ExecuteReader();
                SmartDataReader read = new SmartDataReader(reader);
                if (read.Read())
                {
                    msg = new Pendente();
                    msg.ProvaID = read.GetInt32(0);
                    msg.PendenteID = read.GetInt32(1);
                    msg.ModoSaida = read.GetInt32(2);
                    // Unlike PopVoz, the stored protocoloID is copied into the result.
                    msg.Protocolo = read.GetInt32(3);
                    msg.Destino = read.GetString(4);
                    msg.Comando = read.GetString(5);
                    msg.Data = read.GetDateTime(6);
                    msg.TipoComando = read.GetInt32(7);
                    // Deleting through a new DALPendente bound to this row leaves the instance
                    // this method was called on untouched. Its own pendent field is not read or
                    // changed.
                    IDALPendente dal = new DALPendente(msg);
                    dal.Delete();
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
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
            return msg;
        }

        //<summary>
        //Method to obtain a Pendente information regard the provaID with the modo Router
        //</summary>
        public IPendente PopRotas(int provaID)
        {
            // Dequeues the lowest-pendenteid Router row for the prova, or returns null when none
            // is queued.
            SqlConnection conn = null;
            IPendente msg = null;
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                SqlCommand cmd = new SqlCommand("SELECT top 1 [ProvaID],[PendenteID],[modoSaida],[protocoloID],[destino],[comando],[data],[tipoComandoID] FROM [SafetyRally].[dbo].[Pendente] where provaID = @prova and modosaida = @modo order by provaid, pendenteid", conn);
                // Only the Router mode is matched. For example, a prova with only Voz rows gives
                // null here even though PopVoz would return a row.
                cmd.Parameters.AddWithValue("@modo", (int)OutputMode.Router);
                cmd.Parameters.AddWithValue("@prova", provaID);
                SqlDataReader reader = cmd.ExecuteReader();
                SmartDataReader read = new SmartDataReader(reader);
                if (read.Read())
                {
                    msg = new Pendente();
                    msg.ProvaID = read.GetInt32(0);
                    msg.PendenteID = read.GetInt32(1);
                    msg.ModoSaida = read.GetInt32(2);
                    msg.Protocolo = read.GetInt32(3);
                    msg.Destino = read.GetString(4);
                    msg.Comando = read.GetString(5);
                    msg.Data = read.GetDateTime(6);
                    msg.TipoComando = read.GetInt32(7);
                    // Deleting the row immediately after reading it means a second PopRotas call
                    // sees the next row. The row returned here is no longer in the table.
                    IDALPendente dal = new DALPendente(msg);
                    dal.Delete();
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
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
            return msg;
        }

        //<summary>
        //Method to obtain a Pendente information regard the provaID with the modo GPRS
        //</summary>
        public IPendente PopGPRS(int provaID)
        {
            // lock(this) serializes PopGPRS calls made on the same DALPendente instance. Calls on
            // other instances and the other Pop methods do not take this lock.
            lock (this)
            {
                SqlConnection conn = null;
                IPendente msg = null;
                try
                {
                    try
                    {
                        conn = DALConnectionManager.GetInstance().Connection;
                        if (conn.State != ConnectionState.Open)
                            conn.Open();
                    }
                    catch (Exception e)
                    {
                        throw new CannotConnectException(e);
                    }
                    // Same oldest-first selection as the other single-mode Pop methods, filtered
                    // on the GPRS mode.
                    SqlCommand cmd = new SqlCommand("SELECT top 1 [ProvaID],[PendenteID],[modoSaida],[protocoloID],[destino],[comando],[data],[tipoComandoID] FROM [SafetyRally].[dbo].[Pendente] where provaID = @prova and modosaida = @modo order by provaid, pendenteid", conn);
                    cmd.Parameters.AddWithValue("@modo", (int)OutputMode.GPRS);
                    cmd.Parameters.AddWithValue("@prova", provaID);

                    SqlDataReader reader = cmd.ExecuteReader();
                    SmartDataReader read = new SmartDataReader(reader);
                    if (read.Read())
                    {
                        msg = new Pendente();
                        msg.ProvaID = read.GetInt32(0);
                        msg.PendenteID = read.GetInt32(1);
                        msg.ModoSaida = read.GetInt32(2);
                        msg.Protocolo = read.GetInt32(3);
                        msg.Destino = read.GetString(4);
                        msg.Comando = read.GetString(5);
                        msg.Data = read.GetDateTime(6);
                        msg.TipoComando = read.GetInt32(7);
                        IDALPendente dal = new DALPendente(msg);
                        // The read and the Delete both run inside the lock, so two PopGPRS calls
                        // on this instance cannot interleave between them.
                        dal.Delete();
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
                    if (conn != null && conn.State == ConnectionState.Open)
                        conn.Close();
                }
                // The return sits inside the lock block, so the lock is released only after the
                // finally has closed the connection.
                return msg;
            }
        }
        //<summary>
        //Method to obtain the number of messages with the modo Voz pending to be sent
        //</summary>
        public int CountVoz(int provaID)
        {
            // The -1 start value is never returned. Any failure throws before the return, and
            // COUNT(*) always yields a number, 0 when nothing matches.
            SqlConnection conn = null;
            int count = -1;
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                // Counts exactly the rows PopVoz can dequeue for this prova. After that many
                // PopVoz calls, with no inserts in between, PopVoz returns null.
                SqlCommand cmd = new SqlCommand("SELECT count(*) FROM [SafetyRally].[dbo].[Pendente] where provaid = @prova and modosaida = @modo", conn);
                cmd.Parameters.AddWithValue("@prova", provaID);
                cmd.Parameters.AddWithValue("@modo", (int)OutputMode.Voz);
                // COUNT(*) comes back from SQL Server as an int, which is why the direct cast from
                // ExecuteScalar's object result matches.
                count = (int)cmd.ExecuteScalar();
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
            return count;
        }


        //<summary>
        //Method to obtain the number of messages with the Base or BI as output  pending to be sent
        //</summary>
        public int CountDados(int provaID)
        {
            // Counts the combined BI and Base queue that PopDados draws from. For example, 2 BI
            // rows and 3 Base rows give 5.
            SqlConnection conn = null;
            int count = -1;
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                // The OR is in parentheses so that provaid still applies to both modes.
                SqlCommand cmd = new SqlCommand("SELECT count(*) FROM [SafetyRally].[dbo].[Pendente] where provaid = @prova and (modosaida = @modo or modosaida = @modoB)", conn);
                cmd.Parameters.AddWithValue("@prova", provaID);
                cmd.Parameters.AddWithValue("@modo", (int)OutputMode.BI);
                cmd.Parameters.AddWithValue("@modoB", (int)OutputMode.Base);
                count = (int)cmd.ExecuteScalar();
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
            return count;
        }

        //<summary>
        //Method to obtain the number of messages with the modo Router pending to be sent
        //</summary>
        public int CountRotas(int provaID)
        {
            // Counts queued Router rows for the prova, the same set PopRotas reads from.
            SqlConnection conn = null;
            int count = -1;
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                SqlCommand cmd = new SqlCommand("SELECT count(*) FROM [SafetyRally].[dbo].[Pendente] where provaid = @prova and (modosaida = @modo)", conn);
                cmd.Parameters.AddWithValue("@prova", provaID);
                cmd.Parameters.AddWithValue("@modo", (int)OutputMode.Router);
                count = (int)cmd.ExecuteScalar();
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
            return count;
        }

        //<summary>
        //Method to obtain the number of messages with the modo GPRS pending to be sent
        //</summary>
        public int CountGPRS(int provaID)
        {
            // Counts queued GPRS rows for the prova, the same set PopGPRS reads from.
            SqlConnection conn = null;
            int count = -1;
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                SqlCommand cmd = new SqlCommand("SELECT count(*) FROM [SafetyRally].[dbo].[Pendente] where provaid = @prova and (modosaida = @modo)", conn);
                cmd.Parameters.AddWithValue("@prova", provaID);
                cmd.Parameters.AddWithValue("@modo", (int)OutputMode.GPRS);
                // As in CountVoz, a failure throws instead of returning the -1 start value.
                count = (int)cmd.ExecuteScalar();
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
            return count;
        }

        //<summary>
        //Method to erase all messages with the modo Voz pending to be sent
        //</summary>
        public void ClearVoz(int provaID)
        {
            // Removes every Voz row for the prova at once. The affected-row count is not checked,
            // so clearing an empty queue succeeds silently, unlike Delete, which requires a return
            // of 1.
            SqlConnection conn = null;
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                // The filter matches CountVoz exactly, so a CountVoz call right after this returns
                // 0 unless rows were inserted in between.
                SqlCommand cmd = new SqlCommand("delete from [SafetyRally].[dbo].[Pendente] where provaid = @prova and (modosaida = @modo)", conn);
                cmd.Parameters.AddWithValue("@prova", provaID);
                cmd.Parameters.AddWithValue("@modo", (int)OutputMode.Voz);
                cmd.ExecuteNonQuery();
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

        //<summary>
        //Method to erase all messages with the Base or BI as output pending to be sent
        //</summary>
        public void ClearDados(int provaID)
        {
            // Removes both BI and Base rows for the prova, the whole queue PopDados and CountDados
            // work on.
            SqlConnection conn = null;
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                SqlCommand cmd = new SqlCommand("delete from [SafetyRally].[dbo].[Pendente] where provaid = @prova and (modosaida = @modo or modosaida = @modoB)", conn);
                cmd.Parameters.AddWithValue("@prova", provaID);
                cmd.Parameters.AddWithValue("@modo", (int)OutputMode.BI);
                cmd.Parameters.AddWithValue("@modoB", (int)OutputMode.Base);
                cmd.ExecuteNonQuery();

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

        //<summary>
        //Method to erase all messages with the Router on pending to be sent
        //</summary>
        public void ClearRotas(int provaID)
        {
            // Removes all Router rows for the prova. Other modes and other provas are left in
            // place.
            SqlConnection conn = null;
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                SqlCommand cmd = new SqlCommand("delete from [SafetyRally].[dbo].[Pendente] where provaid = @prova and (modosaida = @modo)", conn);
                cmd.Parameters.AddWithValue("@prova", provaID);
                cmd.Parameters.AddWithValue("@modo", (int)OutputMode.Router);
                cmd.ExecuteNonQuery();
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

        //<summary>
        //Method to erase all messages pending
        //</summary>
        public void ClearAll(int provaID)
        {
            // Deletes every queued row for the prova regardless of mode, covering Voz, BI, Base,
            // Router and GPRS together. Rows of other provas remain.
            SqlConnection conn = null;
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                // No modosaida condition applies here, so rows with any mode value for this prova
                // are deleted.
                SqlCommand cmd = new SqlCommand("delete from [SafetyRally].[dbo].[Pendente] where provaid = @prova", conn);
                cmd.Parameters.AddWithValue("@prova", provaID);
                cmd.ExecuteNonQuery();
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

        //<summary>
        //Method to erase all messages with the modo GPRS pending to be sent
        //</summary>
        public void ClearGPRS(int provaID)
        {
            // Removes all GPRS rows for the prova. It does not take the lock used by PopGPRS, so
            // it can run while a PopGPRS call on the same instance is in progress.
            SqlConnection conn = null;
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                SqlCommand cmd = new SqlCommand("delete from [SafetyRally].[dbo].[Pendente] where provaid = @prova and (modosaida = @modo)", conn);
                cmd.Parameters.AddWithValue("@prova", provaID);
                cmd.Parameters.AddWithValue("@modo", (int)OutputMode.GPRS);
                cmd.ExecuteNonQuery();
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
    }
}
