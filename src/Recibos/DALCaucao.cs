/*
 * Stores and reads Caucao records in SQL Server for the ICaucao handed to the constructor. Insert,
 * Update and Delete pass that object's fields to stored procedures and accept only a procedure
 * return value of 1, raising NotInsertedException, NotUpdatedException or NotDeletedException for
 * anything else. The two list queries build fresh Caucao objects from table rows. A count query
 * reports how many Caucao rows of a prova use one cheque. Every method takes its connection from
 * DALConnectionManager, opens it if needed and closes it in finally, turning connection failures
 * into CannotConnectException and other SqlExceptions into DBMessage.
 */
using System.Data;
using System.Data.SqlClient;
using log4net;
using TELNELIO.ConnectionHelper;
using TELNELIO.Utils;
using SRODL.ClassDefinition.Recibos;
using SRODL.Exceptions.DAL;
using SRODL.Interfaces.Recibos;

namespace TELNELIO.Recibos
{
    /// <summary>
    /// Each instance is bound to one ICaucao: the write methods read from it and Insert writes the
    /// generated ID back into it, while the query methods ignore it and build new objects.
    /// </summary>
    public class DALCaucao : IDALCaucao, IDALStructure
    {
        /// <summary>
        /// The record the write methods act on; it is set once in the constructor and never
        /// replaced, and Insert stores the new CaucaoID into it.
        /// </summary>
        private ICaucao caucao;
        private SafetyRally.Logger.ISRLog log;

        /// <summary>
        /// The logger is taken first so the creation message can be written; cauc is stored as
        /// given with no null check, so a null only fails once a write method reads its properties.
        /// </summary>
        public DALCaucao(ICaucao cauc)
        {
            log = SafetyRally.Logger.SRLogManager.GetCommonLogger();
            log.Debug("Creating object DALCaucao");
            caucao = cauc;
        }

        public void Insert()
        {
            log.Debug("Initializing Caucao insert method");
            SqlConnection con = null;
            try
            {
                // The inner try separates connection failures from command failures: anything
                // thrown while getting or opening the connection, a SqlException included, becomes
                // CannotConnectException, which the outer SqlException handler does not catch.
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;
                    // The connection handed back by DALConnectionManager may already be open, so
                    // Open is only called when it is not.
                    if (con.State != ConnectionState.Open)
                        con.Open();
                    log.Debug("Database Connection established");
                }
                catch (System.Exception exc)
                {
                    throw new CannotConnectException(exc);
                }
                string proc = "[dbo].[InserirCaucao]";
                SqlCommand sqlProc = new SqlCommand(proc, con);
                sqlProc.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(caucao.ProvaID));
                sqlProc.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(caucao.VeiculoID));
                sqlProc.Parameters.AddWithValue("@safetyBoxID", DBNullValidator.DBNull(caucao.SafetyBoxID));
                sqlProc.Parameters.AddWithValue("@original", DBNullValidator.DBNull(caucao.Original));
                sqlProc.Parameters.AddWithValue("@data", DBNullValidator.DBNull(caucao.Data));
                sqlProc.Parameters.AddWithValue("@valor", DBNullValidator.DBNull(caucao.Valor));
                sqlProc.Parameters.AddWithValue("@numerario", DBNullValidator.DBNull(caucao.Numerario));
                sqlProc.Parameters.AddWithValue("@chequeID", DBNullValidator.DBNull(caucao.ChequeID));
                sqlProc.Parameters.AddWithValue("@contacto", DBNullValidator.DBNull(caucao.Contacto));
                // The ReturnValue parameter receives the integer the procedure RETURNs and is read
                // only after ExecuteNonQuery; only a value of exactly 1 counts as success, so a
                // return of 0 or any other number leads to NotInsertedException even when no SQL
                // error occurred.
                sqlProc.Parameters.Add("@retValue", SqlDbType.Int);
                sqlProc.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                // Output parameter the procedure fills with the new row's key; it is only read on
                // the success branch.
                sqlProc.Parameters.Add("@ID", SqlDbType.Int);
                sqlProc.Parameters["@ID"].Direction = ParameterDirection.Output;

                sqlProc.CommandType = CommandType.StoredProcedure;
                sqlProc.ExecuteNonQuery();

                int valor = (int)sqlProc.Parameters["@retValue"].Value;
                if (valor != 1)
                {
                    throw new NotInsertedException("Caucao");
                }
                else
                {
                    // Read only after the return value check, so a failed insert never overwrites
                    // CaucaoID; the cast expects @ID to come back as an int.
                    caucao.CaucaoID = (int)sqlProc.Parameters["@ID"].Value;
                    log.Debug("Caucao insertion succeded");
                }
            }
            catch (SqlException e)
            {
                // Only the SQL error number is carried into DBMessage.
                throw new DBMessage(e.Number);
            }
            catch (System.Exception)
            {
                // Every other exception, including the CannotConnectException and
                // NotInsertedException thrown above, is rethrown unchanged.
                throw;
            }
            finally
            {
                // Runs on success and failure alike, so each call leaves the connection closed and
                // the next call reopens it.
                if (con != null && con.State == ConnectionState.Open)
                    con.Close();
            }
        }

        /// <summary>
        /// Calls Apagarcaucao with only caucao.CaucaoID, so the other fields of the object play no
        /// part; a return value other than 1 raises NotDeletedException.
        /// </summary>
        public void Delete()
        {
            log.Debug("Initializing caucao erasing method ");
            SqlConnection con = null;
            try
            {
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;
                    if (con.State != ConnectionState.Open)
                        con.Open();
                }
                catch (System.Exception exc)
                {
                    throw new CannotConnectException(exc);
                }
                string proc = "[dbo].[Apagarcaucao]";
                SqlCommand sqlProc = new SqlCommand(proc, con);
                sqlProc.Parameters.AddWithValue("@id", DBNullValidator.DBNull(caucao.CaucaoID));
                sqlProc.Parameters.Add("@retValue", SqlDbType.Int);
                sqlProc.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                sqlProc.CommandType = CommandType.StoredProcedure;
                sqlProc.ExecuteNonQuery();

                // The -1 start is overwritten at once by the cast; success still depends only on
                // the value being exactly 1.
                int valor = -1;
                valor = (int)sqlProc.Parameters["@retValue"].Value;

                if (valor != 1)
                    throw new NotDeletedException("Caucao");
                else
                    log.Debug("Caucao deletion succeded");
            }
            catch (SqlException e)
            {
                throw new DBMessage(e.Number);
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                if (con != null && con.State == ConnectionState.Open)
                    con.Close();
            }
        }

        public void Update()
        {
            log.Debug("initializing Caucao update method");
            SqlConnection con = null;
            try
            {
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;
                    if (con.State != ConnectionState.Open)
                        con.Open();
                }
                catch (System.Exception exc)
                {
                    throw new CannotConnectException(exc);
                }
                string proc = "[dbo].[ActualizarCaucao]";
                SqlCommand sqlProc = new SqlCommand(proc, con);
                sqlProc.Parameters.AddWithValue("@id", DBNullValidator.DBNull(caucao.CaucaoID));
                sqlProc.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(caucao.ProvaID));
                sqlProc.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(caucao.VeiculoID));
                sqlProc.Parameters.AddWithValue("@safetyBoxID", DBNullValidator.DBNull(caucao.SafetyBoxID));
                sqlProc.Parameters.AddWithValue("@original", DBNullValidator.DBNull(caucao.Original));
                sqlProc.Parameters.AddWithValue("@data", DBNullValidator.DBNull(caucao.Data));
                sqlProc.Parameters.AddWithValue("@valor", DBNullValidator.DBNull(caucao.Valor));
                sqlProc.Parameters.AddWithValue("@numerario", DBNullValidator.DBNull(caucao.Numerario));
                sqlProc.Parameters.AddWithValue("@chequeID", DBNullValidator.DBNull(caucao.ChequeID));
                sqlProc.Parameters.AddWithValue("@contacto", DBNullValidator.DBNull(caucao.Contacto));
                sqlProc.Parameters.Add("@retValue", SqlDbType.Int);
                sqlProc.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                sqlProc.CommandType = CommandType.StoredProcedure;
                sqlProc.ExecuteNonQuery();

                int valor = -1;
                valor = (int)sqlProc.Parameters["@retValue"].Value;

                if (valor != 1)
                {
                    throw new NotUpdatedException("Caucao");
                }
                else
                    log.Debug("Caucao update succeded");
            }
            catch (SqlException e)
            {
                throw new DBMessage(e.Number);
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                if (con != null && con.State == ConnectionState.Open)
                    con.Close();
            }
        }

        /// <summary>
        /// Reads the whole Caucao table into new Caucao objects, one per row, returned in an
        /// ArrayList that is empty when the table has no rows.
        /// </summary>
        public System.Collections.ArrayList GetAllObjects()
        {
            log.Debug("Initializing Caucao GetAllObjects method");
            SqlConnection con = null;
            System.Collections.ArrayList ret = new System.Collections.ArrayList();
            try
            {
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;
                    if (con.State != ConnectionState.Open)
                        con.Open();
                }
                catch (System.Exception exc)
                {
                    throw new CannotConnectException(exc);
                }
                // Columns are read by position in the loop, so the order of this SELECT list must
                // match the indexes 0 to 9 used there.
                SqlCommand sqlQ = new SqlCommand("SELECT [CaucaoID],[provaID],[veiculoID],[safetyBoxID],[original],[data],[valor],[numerario],[chequeID],[contacto] FROM [SafetyRally].[dbo].[Caucao]", con);
                SqlDataReader masterTable = sqlQ.ExecuteReader();
                // Rows are read through SmartDataReader instead of the raw SqlDataReader; how NULL
                // columns come out is decided in that class.
                SmartDataReader sdr = new SmartDataReader(masterTable);
                while (sdr.Read())
                {
                    // A new object per row, so the returned list never shares an instance with the
                    // caucao field.
                    ICaucao caucao = new Caucao();
                    caucao.CaucaoID = sdr.GetInt32(0);
                    caucao.ProvaID = sdr.GetInt32(1);
                    caucao.VeiculoID = sdr.GetInt32(2);
                    caucao.SafetyBoxID = sdr.GetInt32(3);
                    caucao.Original = sdr.GetBoolean(4);
                    caucao.Data = sdr.GetDateTime(5);
                    caucao.Valor = sdr.GetDouble(6);
                    caucao.Numerario = sdr.GetBoolean(7);
                    caucao.ChequeID = sdr.GetInt32(8);
                    caucao.Contacto = sdr.GetString(9);                                
                    ret.Add(caucao);
                }
                log.DebugFormat("Returning {0} Caucao", ret.Count);
            }
            catch (SqlException e)
            {
                throw new DBMessage(e.Number);
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                if (con != null && con.State == ConnectionState.Open)
                    con.Close();
            }
            return ret;
        }

        /// <summary>
        /// Same mapping as GetAllObjects but limited to rows whose provaid equals the argument,
        /// which is bound as a parameter; an unknown provaID gives an empty list.
        /// </summary>
        public System.Collections.ArrayList GetCaucaoByProvaID(int provaID)
        {
            log.Debug("Initializing Caucao GetAllObjects method");
            SqlConnection con = null;
            System.Collections.ArrayList ret = new System.Collections.ArrayList();
            try
            {
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;
                    if (con.State != ConnectionState.Open)
                        con.Open();
                }
                catch (System.Exception exc)
                {
                    throw new CannotConnectException(exc);
                }
                SqlCommand sqlQ = new SqlCommand("SELECT [CaucaoID],[provaID],[veiculoID],[safetyBoxID],[original],[data],[valor],[numerario],[chequeID],[contacto] FROM [SafetyRally].[dbo].[Caucao] where provaid = @provaID", con);
                sqlQ.Parameters.AddWithValue("@provaID", provaID);
                SqlDataReader masterTable = sqlQ.ExecuteReader();
                SmartDataReader sdr = new SmartDataReader(masterTable);
                while (sdr.Read())
                {
                    ICaucao caucao = new Caucao();
                    caucao.CaucaoID = sdr.GetInt32(0);
                    caucao.ProvaID = sdr.GetInt32(1);
                    caucao.VeiculoID = sdr.GetInt32(2);
                    caucao.SafetyBoxID = sdr.GetInt32(3);
                    caucao.Original = sdr.GetBoolean(4);
                    caucao.Data = sdr.GetDateTime(5);
                    caucao.Valor = sdr.GetDouble(6);
                    caucao.Numerario = sdr.GetBoolean(7);
                    caucao.ChequeID = sdr.GetInt32(8);
                    caucao.Contacto = sdr.GetString(9);
                    ret.Add(caucao);
                }
                log.DebugFormat("Returning {0} Caucao", ret.Count);
            }
            catch (SqlException e)
            {
                throw new DBMessage(e.Number);
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                if (con != null && con.State == ConnectionState.Open)
                    con.Close();
            }
            return ret;
        }

        /// <summary>
        /// Counts Caucao rows that belong to one prova and reference one cheque; for example three
        /// rows with provaid 7 and chequeid 12 give 3 for the call (7, 12). GetChequesValidos
        /// groups the same rows when it compares a cheque's value with the prova's deposit times
        /// that count.
        /// </summary>
        public int GetParticipacaoProvaCountWithCheque(int ProvaID, int ChequeID)
        {
            SqlConnection con = null;
            // int.MinValue is never returned: either ExecuteScalar assigns ret or an exception
            // leaves the method first.
            int ret = int.MinValue;
            try
            {
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;
                    if (con.State != ConnectionState.Open)
                        con.Open();
                }
                catch (System.Exception exc)
                {
                    throw new CannotConnectException(exc);
                }

                SqlCommand sqlQ = new SqlCommand("select count(*) from caucao where provaid = @provaID and chequeid = @cID", con);
                sqlQ.Parameters.AddWithValue("@provaID", ProvaID);
                sqlQ.Parameters.AddWithValue("@cID", ChequeID);
                // count(*) always yields one int row even with no matches, so the cast receives 0
                // rather than null.
                ret =(int)sqlQ.ExecuteScalar();
            }
            catch (SqlException e)
            {
                throw new DBMessage(e.Number);
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                if (con != null && con.State == ConnectionState.Open)
                    con.Close();
            }
            return ret;
        }
    }
}
