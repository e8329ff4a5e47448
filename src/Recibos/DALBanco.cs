/*
 * Stores and reads bank records, each an id and a name, in SQL Server. Insert, Update and Delete
 * act on the IBanco given to the constructor. Each calls a stored procedure and requires its
 * return value to be exactly 1. GetAllObjects and GetBancoByID query the Banco table directly and
 * build new Banco objects, ignoring the stored one. Every method gets its connection from
 * DALConnectionManager, opens it only when needed and closes it in finally. Open failures become
 * CannotConnectException, SQL errors during execution become DBMessage with the error number, and
 * other exceptions pass through unchanged.
 */
using System;
using System.Text;

using System.Data;
using System.Data.SqlClient;
using System.Collections;

using SRODL.Interfaces.Recibos;
using SRODL.ClassDefinition;
using SRODL.ClassDefinition.Recibos;

using TELNELIO.ConnectionHelper;
using SRODL.Exceptions.DAL;
using TELNELIO.Utils;

using SafetyRally.Logger;

namespace TELNELIO.Recibos
{
    public class DALBanco : IDALBanco, IDALStructure
    {

        /// <summary>
        /// The record written by Insert, Update and Delete. The two query methods never read it.
        /// </summary>
        private IBanco banco;
        private ISRLog log;

        public DALBanco(IBanco banc)
        {
            log = SRLogManager.GetCommonLogger();
            log.Debug("Creating object DALBanco");

            this.banco = banc;
        }

        /// <summary>
        /// Only the name is sent. This method does not write any id back into banco.BancoID, so the
        /// in-memory object keeps whatever id it had.
        /// </summary>
        public void Insert()
        {
            log.Debug("Initializing Banco insert method");

            SqlConnection conn = null;
            try
            {
                // Any failure here, SqlException included, is wrapped as CannotConnectException
                // before the outer handlers can see it.
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    // The state check avoids calling Open on a connection the manager has already
                    // opened, which SqlConnection rejects.
                    if (conn.State != System.Data.ConnectionState.Open) conn.Open();

                    log.Debug("Database Connection established");
                }
                catch (Exception e)
                {
                    throw new SRODL.Exceptions.DAL.CannotConnectException(e);
                }

                string query = "[dbo].[InserirBanco]";
                SqlCommand cmd = new SqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@nome", DBNullValidator.DBNull(banco.Nome));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();
                // The procedure's RETURN value, read after execution. A value of 1 succeeds and
                // anything else, for example 0, throws NotInsertedException.
                int retVal = (int)cmd.Parameters["@retValue"].Value;
                if (retVal != 1)
                    throw new SRODL.Exceptions.DAL.NotInsertedException("Banco");

                log.Debug("Banco insertion succeded");
            }
            catch (SqlException sqlEx)
            {
                // Only the SQL error number travels on in DBMessage.
                throw new SRODL.Exceptions.DAL.DBMessage(sqlEx.Number);
            }
            catch (Exception ) { throw; }
            finally
            {
                // The null check covers a failure before any connection was obtained. Closing here
                // means the next call must reopen it.
                if ((conn != null) && (conn.State == System.Data.ConnectionState.Open)) conn.Close();
            }
        }

        public void Delete()
        {
            log.Debug("Initializing Banco erasing method ");

            SqlConnection conn = null;
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != System.Data.ConnectionState.Open) conn.Open();
                }
                catch (Exception e)
                {
                    throw new SRODL.Exceptions.DAL.CannotConnectException(e);
                }

                string query = "[dbo].[ApagarBanco]";
                SqlCommand cmd = new SqlCommand(query, conn);
                // The bank is removed by BancoID alone, and its name plays no part.
                cmd.Parameters.AddWithValue("@id", DBNullValidator.DBNull(this.banco.BancoID));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();
                int retVal = -1;
                retVal = (int)cmd.Parameters["@retValue"].Value;
                if (retVal != 1)
                    throw new NotDeletedException("Banco");

                log.Debug("Banco deletion succeded");
            }
            catch (SqlException sqlEx)
            {
                throw new DBMessage(sqlEx.Number);
            }
            catch (Exception ) { throw; }
            finally
            {
                if ((conn != null) && (conn.State == System.Data.ConnectionState.Open)) conn.Close();
            }
        }

        public void Update()
        {
            log.Debug("initializing Banco update method");

            SqlConnection conn = null;
            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != System.Data.ConnectionState.Open) conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                string query = "[dbo].[ActualizarBanco]";
                SqlCommand cmd = new SqlCommand(query, conn);
                // Both the id and the new name are sent. The id picks the row and the name is the
                // value written.
                cmd.Parameters.AddWithValue("@id", DBNullValidator.DBNull(this.banco.BancoID));
                cmd.Parameters.AddWithValue("@nome", DBNullValidator.DBNull(this.banco.Nome));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();
                int retVal = -1;
                retVal = (int)cmd.Parameters["@retValue"].Value;
                if (retVal != 1)
                    throw new NotUpdatedException("Banco");

                log.Debug("Banco update succeded");
            }
            catch (SqlException sqlEx)
            {
                throw new DBMessage(sqlEx.Number);
            }
            catch (Exception ) { throw; }
            finally
            {
                if ((conn != null) && (conn.State == System.Data.ConnectionState.Open)) conn.Close();
            }
        }

        public ArrayList GetAllObjects()
        {
            log.Debug("Initializing Banco GetAllObjects method");

            SqlConnection conn = null;
            ArrayList returnValue = new ArrayList(); 

            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != System.Data.ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                // The three-part name ties this query to the SafetyRally database, even if the
                // connection's default database is a different one.
                SqlCommand cmd = new SqlCommand("SELECT [BancoID],[nome] FROM [SafetyRally].[dbo].[Banco]", conn);
                SqlDataReader reader = cmd.ExecuteReader();
                SmartDataReader smDR = new SmartDataReader(reader);

                while (smDR.Read())
                {
                    IBanco newBanco = new Banco();
                    newBanco.BancoID = smDR.GetInt32(0);
                    // The name is read by ordinal 1 as a string, matching the column order in the
                    // SELECT.
                    newBanco.Nome = smDR.GetString(1);

                    returnValue.Add(newBanco);
                }

                log.DebugFormat("Returning {0} Banco", returnValue.Count);
            }
            catch (SqlException sqlEx)
            {
                throw new DBMessage(sqlEx.Number);
            }
            catch (Exception ) { throw; }
            finally
            {
                if ((conn != null) && (conn.State == System.Data.ConnectionState.Open)) conn.Close();
            }

            // An empty table yields an empty list, not null.
            return returnValue;
        }

        /// <summary>
        /// Unlike the other methods, this one writes no debug entry on start.
        /// </summary>
        public IBanco GetBancoByID(int bancoID)
        {
            SqlConnection conn = null;
            IBanco returnValue = null;

            try
            {
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != System.Data.ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                SqlCommand cmd = new SqlCommand("SELECT [BancoID],[nome] FROM [SafetyRally].[dbo].[Banco] WHERE bancoID = @bnc", conn);
                // The id is bound as given, without the DBNullValidator step the other methods
                // apply.
                cmd.Parameters.AddWithValue("@bnc", bancoID);
                SqlDataReader reader = cmd.ExecuteReader();
                SmartDataReader smDR = new SmartDataReader(reader);

                // Only the first row is read. BancoID is expected to match at most one row, though
                // nothing here enforces that.
                if (smDR.Read())
                {
                    returnValue = new Banco();
                    returnValue.BancoID = smDR.GetInt32(0);
                    returnValue.Nome = smDR.GetString(1);
                }
                else
                {
                    // A missing id is logged at Info level and not treated as an error.
                    log.Info("BancoID doesn't exist");
                }
            }
            catch (SqlException sqlEx)
            {
                throw new DBMessage(sqlEx.Number);
            }
            catch (Exception ) { throw; }
            finally
            {
                if ((conn != null) && (conn.State == System.Data.ConnectionState.Open)) conn.Close();
            }

            // Null is returned when no bank has the given id, so callers must check for it.
            return returnValue;
        }
    }
}
