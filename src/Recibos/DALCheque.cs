/*
 * Stores and reads cheques in SQL Server for the ICheque given to the constructor, with the same
 * pattern as DALCaucao. Insert, Update and Delete pass the object's fields to stored procedures
 * and accept only a return value of 1. The read methods turn rows into new Cheque objects by
 * column position. GetChequesValidos decides which cheques can still back a deposit for a prova,
 * combining cheque dates with how often Caucao rows of that prova use each cheque and the prova's
 * deposit amount. Connections come from DALConnectionManager, are opened if needed and closed in
 * finally; connection failures become CannotConnectException and SQL errors become DBMessage.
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
    /// Bound to one ICheque for the write methods; GetAllObjects, GetChequeByID and
    /// GetChequesValidos ignore that object and return new ones.
    /// </summary>
    public class DALCheque : IDALCheque, IDALStructure
    {
        /// <summary>
        /// Target of Insert, Update and Delete, set once in the constructor.
        /// </summary>
        private ICheque cheque;
        private SafetyRally.Logger.ISRLog log;

        public DALCheque(ICheque cheq)
        {
            log = SafetyRally.Logger.SRLogManager.GetCommonLogger();
            log.Debug("Creating object DALCheque");
            cheque = cheq;
        }

        public void Insert()
        {
            log.Debug("Initializing Cheque insert method");
            SqlConnection con = null;
            try
            {
                // Failures while getting or opening the connection, SqlException included, are
                // wrapped as CannotConnectException here and so pass by the outer SqlException
                // handler.
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;
                    if (con.State != ConnectionState.Open)
                        con.Open();
                    log.Debug("Database Connection established");
                }
                catch (System.Exception exc)
                {
                    throw new CannotConnectException(exc);
                }
                string proc = "[dbo].[InserirCheque]";
                SqlCommand sqlProc = new SqlCommand(proc, con);
                sqlProc.Parameters.AddWithValue("@numero", DBNullValidator.DBNull(cheque.Numero));
                sqlProc.Parameters.AddWithValue("@bancoID", DBNullValidator.DBNull(cheque.BancoID));
                sqlProc.Parameters.AddWithValue("@valor", DBNullValidator.DBNull(cheque.Valor));
                sqlProc.Parameters.AddWithValue("@titular", DBNullValidator.DBNull(cheque.Titular));
                sqlProc.Parameters.AddWithValue("@data", DBNullValidator.DBNull(cheque.Data));
                sqlProc.Parameters.AddWithValue("@dataEntrega", DBNullValidator.DBNull(cheque.DataEntrega));
                sqlProc.Parameters.AddWithValue("@dataRecepcao", DBNullValidator.DBNull(cheque.DataRecepcao));
                sqlProc.Parameters.AddWithValue("@obs", DBNullValidator.DBNull(cheque.Obs));
                // Success is judged only by the procedure's RETURN value being 1; any other number
                // raises NotInsertedException even though no SQL error occurred.
                sqlProc.Parameters.Add("@retValue", SqlDbType.Int);
                sqlProc.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                sqlProc.CommandType = CommandType.StoredProcedure;
                sqlProc.ExecuteNonQuery();

                int valor = (int)sqlProc.Parameters["@retValue"].Value;
                if (valor != 1)
                {
                    throw new NotInsertedException("Cheque");
                }
                else
                {
                    log.Debug("Cheque insertion succeded");
                }
            }
            catch (SqlException e)
            {
                // Only the error number of the SqlException is carried into DBMessage.
                throw new DBMessage(e.Number);
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                // Closing in finally leaves the connection closed after every call, successful or
                // not.
                if (con != null && con.State == ConnectionState.Open)
                    con.Close();
            }
        }

        /// <summary>
        /// Deletes through ApagarCheque using cheque.ChequeID alone; a return value other than 1
        /// raises NotDeletedException.
        /// </summary>
        public void Delete()
        {
            log.Debug("Initializing Cheque erasing method ");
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
                string proc = "[dbo].[ApagarCheque]";
                SqlCommand sqlProc = new SqlCommand(proc, con);
                sqlProc.Parameters.AddWithValue("@id", DBNullValidator.DBNull(cheque.ChequeID));
                sqlProc.Parameters.Add("@retValue", SqlDbType.Int);
                sqlProc.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                sqlProc.CommandType = CommandType.StoredProcedure;
                sqlProc.ExecuteNonQuery();

                // The -1 is replaced by the cast at once; only an exact 1 counts as deleted.
                int valor = -1;
                valor = (int)sqlProc.Parameters["@retValue"].Value;

                if (valor != 1)
                    throw new NotDeletedException("Cheque");
                else
                    log.Debug("Cheque deletion succeded");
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
            log.Debug("initializing Cheque update method");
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
                string proc = "[dbo].[ActualizarCheque]";
                SqlCommand sqlProc = new SqlCommand(proc, con);
                sqlProc.Parameters.AddWithValue("@id", DBNullValidator.DBNull(cheque.ChequeID));
                sqlProc.Parameters.AddWithValue("@numero", DBNullValidator.DBNull(cheque.Numero));
                sqlProc.Parameters.AddWithValue("@bancoID", DBNullValidator.DBNull(cheque.BancoID));
                sqlProc.Parameters.AddWithValue("@valor", DBNullValidator.DBNull(cheque.Valor));
                sqlProc.Parameters.AddWithValue("@titular", DBNullValidator.DBNull(cheque.Titular));
                sqlProc.Parameters.AddWithValue("@data", DBNullValidator.DBNull(cheque.Data));
                sqlProc.Parameters.AddWithValue("@dataEntrega", DBNullValidator.DBNull(cheque.DataEntrega));
                sqlProc.Parameters.AddWithValue("@dataRecepcao", DBNullValidator.DBNull(cheque.DataRecepcao));
                sqlProc.Parameters.AddWithValue("@obs", DBNullValidator.DBNull(cheque.Obs));
                sqlProc.Parameters.Add("@retValue", SqlDbType.Int);
                sqlProc.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                sqlProc.CommandType = CommandType.StoredProcedure;
                sqlProc.ExecuteNonQuery();

                int valor = -1;
                valor = (int)sqlProc.Parameters["@retValue"].Value;

                if (valor != 1)
                {
                    throw new NotUpdatedException("Cheque");
                }
                else
                    log.Debug("Cheque update succeded");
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
        /// Loads every Cheque row into a new Cheque object; the result is an empty ArrayList when
        /// the table is empty.
        /// </summary>
        public System.Collections.ArrayList GetAllObjects()
        {
            log.Debug("Initializing Cheque GetAllObjects method");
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
                // Fields are read by index in the loop, so this column order (ChequeID, numero,
                // bancoID, valor, titular, data, dataEntrega, dataRecepcao, obs) must stay in step
                // with indexes 0 to 8.
                SqlCommand sqlQ = new SqlCommand("SELECT [ChequeID],[numero],[bancoID],[valor],[titular], [data], [dataEntrega], [dataRecepcao], [obs] FROM [SafetyRally].[dbo].[Cheque]", con);
                SqlDataReader masterTable = sqlQ.ExecuteReader();
                SmartDataReader sdr = new SmartDataReader(masterTable);
                while (sdr.Read())
                {
                    ICheque cheque = new Cheque();
                    cheque.ChequeID = sdr.GetInt32(0);
                    cheque.Numero = sdr.GetString(1);
                    cheque.BancoID = sdr.GetInt32(2);
                    cheque.Valor = sdr.GetDouble(3);
                    cheque.Titular = sdr.GetString(4);
                    cheque.Data = sdr.GetDateTime(5);
                    // DataEntrega and DataRecepcao are read with GetDateTime like Data; what a
                    // NULL column yields is decided by SmartDataReader.
                    cheque.DataEntrega = sdr.GetDateTime(6);
                    cheque.DataRecepcao = sdr.GetDateTime(7);
                    cheque.Obs = sdr.GetString(8);
                    ret.Add(cheque);
                }
                log.DebugFormat("Returning {0} Cheque", ret.Count);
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
        /// Returns the cheque with the given ID, or null when no row matches; a miss is logged at
        /// Info level rather than thrown.
        /// </summary>
        public ICheque GetChequeByID(int chequeID)
        {
            SqlConnection con = null;
            ICheque ret = null;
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
                SqlCommand sqlCPSeleccionar = new SqlCommand("SELECT [ChequeID],[numero], [bancoID], [valor], [titular], [data], [dataEntrega], [dataRecepcao], obs FROM [SafetyRally].[dbo].[Cheque] WHERE ChequeID = @chq", con);
                sqlCPSeleccionar.Parameters.AddWithValue("@chq", chequeID);
                SqlDataReader masterTable = sqlCPSeleccionar.ExecuteReader();
                SmartDataReader sdr = new SmartDataReader(masterTable);
                // Only the first row is read, so any further match would be ignored.
                if (sdr.Read())
                {
                    ret = new Cheque();
                    ret.ChequeID = sdr.GetInt32(0);
                    ret.Numero = sdr.GetString(1);
                    ret.BancoID = sdr.GetInt32(2);
                    ret.Valor = sdr.GetDouble(3);
                    ret.Titular = sdr.GetString(4);
                    ret.Data = sdr.GetDateTime(5);
                    ret.DataEntrega = sdr.GetDateTime(6);
                    ret.DataRecepcao = sdr.GetDateTime(7);
                    ret.Obs = sdr.GetString(8);
                }
                else
                    log.Info("ChequeID doesn't exist");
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
        /// Lists the cheques that can still serve as a deposit in prova ProvaID: not yet delivered,
        /// younger than DiasValidade days, and not already used up by that prova's Caucao rows.
        /// Each row is mapped as in GetAllObjects.
        /// </summary>
        public System.Collections.ArrayList GetChequesValidos(int ProvaID, int DiasValidade)
        {
            log.Debug("Initializing Cheque GetAllObjects method");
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

                // Takes every cheque whose id is outside an exclusion set built by a UNION of two
                // lists. The first holds cheques with a dataEntrega, or whose data is DiasValidade
                // or more whole days before today by datediff; with DiasValidade 30, a cheque
                // dated 30 days ago is excluded and one dated 29 days ago stays. The second holds
                // cheques already used by this prova whose valor is at most the prova's caucao
                // times the number of Caucao rows using them.
                string query = "select [ChequeID],[numero],[bancoID],[valor],[titular], [data], [dataEntrega], [dataRecepcao], [obs] " +
                                "from cheque " +
                                "where chequeid not in " +
                                    "( select chequeid from cheque where\t" +
                                        "dataEntrega is not null or  " + // evitar dados não consistentes provocados por deficiencias na interface corrigindo logicamente
                                        "datediff(day, data,  getDate()) >= (@ValidadeDias)" +
                                        " union select IDC from " +
                                        "( select chequeid as IDC, count(*) as NUM from caucao where provaid = @provaID group by chequeid having chequeid is not null ) TMP "+ // cheques utilizados no prova
                                        "where ( " +
                                                    "(select valor from cheque C" +
                                                    "\twhere C.chequeid = TMP.IDC) " + // valor total
                                                    " <= " +
                                                    " (select caucao from prova where provaid = @provaID)*TMP.NUM " + // valor caucão * habitantes participantes na prova
                                                " ) " +
                                    ") ";
                // Usage test example: with a prova caucao of 50, a cheque of 120 used in two
                // Caucao rows gives 120 <= 100, false, so it is still offered; a third use gives
                // 120 <= 150 and removes it. A cheque not used in this prova never enters that
                // list. The HAVING chequeid is not null keeps NULL out of the NOT IN list, which
                // under SQL NULL rules would otherwise make NOT IN match no cheque at all.
                SqlCommand sqlQ = new SqlCommand(query, con);
                // @provaID appears twice in the query, for the Caucao filter and for the prova's
                // caucao lookup, and is bound once here; if no prova row has that id the lookup
                // gives NULL, the comparison is unknown, and no used cheque is removed on value
                // grounds.
                sqlQ.Parameters.AddWithValue("@provaID", ProvaID);
                // DiasValidade is compared with datediff in days, so 0 excludes every cheque whose
                // data is not in the future.
                sqlQ.Parameters.AddWithValue("@ValidadeDias", DiasValidade);
                
                SqlDataReader masterTable = sqlQ.ExecuteReader();
                SmartDataReader sdr = new SmartDataReader(masterTable);
                // Each remaining row becomes a new Cheque with the same column positions as
                // GetAllObjects; an empty list means no cheque qualifies.
                while (sdr.Read())
                {
                    ICheque cheque = new Cheque();
                    cheque.ChequeID = sdr.GetInt32(0);
                    cheque.Numero = sdr.GetString(1);
                    cheque.BancoID = sdr.GetInt32(2);
                    cheque.Valor = sdr.GetDouble(3);
                    cheque.Titular = sdr.GetString(4);
                    cheque.Data = sdr.GetDateTime(5);
                    cheque.DataEntrega = sdr.GetDateTime(6);
                    cheque.DataRecepcao = sdr.GetDateTime(7);
                    cheque.Obs = sdr.GetString(8);
                    ret.Add(cheque);
                }
                log.DebugFormat("Returning {0} Cheque", ret.Count);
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
