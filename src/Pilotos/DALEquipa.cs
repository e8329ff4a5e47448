/*
 * Reads and writes team rows in SQL Server for the entity held by DALEquipa. Insert, Delete and
 * Update each call a stored procedure with values from the held IEquipa, and treat a procedure
 * return value of 1 as success. GetAllObjects and GetEquipaByID run plain SELECTs and build Equipa
 * objects from the columns by position. Every method takes its connection from
 * DALConnectionManager and opens it if needed. It closes the connection in finally when it is
 * still open, so the next call opens it again. Connection failures surface as
 * CannotConnectException and SQL errors as DBMessage carrying the server error number.
 */
#region Using Directives

using System;
using System.Data;
using System.Collections;
using System.Data.SqlClient;
using SRODL.ClassDefinition.RecursosHumanos;
using SRODL.ClassDefinition.Pilotos;
using SRODL.Exceptions.DAL;
using log4net;
using SafetyRally.Logger;
using SRODL.Interfaces.Piloto;


#endregion

namespace TELNELIO.Pilotos
{
    /// <summary>
    /// Data access for one team: the write methods act on the IEquipa given at construction, while
    /// the read methods ignore it and query the table directly.
    /// </summary>
    public class DALEquipa : IDALEquipa
    {
      
        /// <summary>
        /// Team whose Nome, Empresa and PK_ID feed the stored procedure parameters; it is read on
        /// each call, so changes made after construction are what get written.
        /// </summary>
        private IEquipa pEquipa;
        /// <summary>
        /// Common logger, used only for debug tracing here.
        /// </summary>
        private ISRLog log;

        #region Constructors
		
        /// <summary>
        /// Stores the team as given, with no null check; a null team fails in any later write
        /// method when its properties are first read.
        /// </summary>
        public DALEquipa(IEquipa pEquipa)
        {
            log = SRLogManager.GetCommonLogger();
            
            log.Debug("Creating object DALEquipa");
            this.pEquipa = pEquipa;
        }
        
        #endregion Constructors

        #region SRODL.Interfaces.IDALStructure Members

        /// <summary>
        /// Adds the held team by calling InserirEquipa with its name and company; PK_ID is not
        /// sent, so the key is left to the database.
        /// </summary>
        public void Insert()
        {
            log.DebugFormat("Initializing Equipa insert method [Valor={0}]", pEquipa.Nome);

            SqlConnection conn = null;
            try
            {
                // The connection step has its own try so that any failure while getting or opening
                // the connection becomes CannotConnectException. That exception is not a
                // SqlException, so it passes through the outer handlers unchanged.
                try
                {
                    conn = TELNELIO.ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open) 
                    { 
                        conn.Open(); 
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                string strInsert = "[dbo].[InserirEquipa]";
            
                SqlCommand cmd = new SqlCommand(strInsert, conn);
                cmd.Parameters.AddWithValue("@nome", TELNELIO.Utils.DBNullValidator.DBNull(pEquipa.Nome));
                cmd.Parameters.AddWithValue("@empresa", TELNELIO.Utils.DBNullValidator.DBNull(pEquipa.Empresa));

                // A ReturnValue parameter receives the integer from the procedure's RETURN
                // statement, which is how the procedure reports success; it is read only after
                // ExecuteNonQuery completes.
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();
                int result = -1;
                result = (int)cmd.Parameters["@retValue"].Value;
                // Any return other than 1, for example 0 when no row was written, is reported as
                // NotInsertedException.
                if (result != 1)
                {
                    throw new NotInsertedException("Equipa");
                }

                log.DebugFormat("Equipa[{0}] insert succeded", pEquipa.Nome);
            }
            catch (SqlException e)
            {
                // Errors raised by SQL Server during execution are replaced by DBMessage built
                // from just the error number, so the original message and stack are not carried
                // along.
                throw new DBMessage(e.Number);
            }
            catch (Exception)
            {
                // Other exceptions, including the CannotConnectException and NotInsertedException
                // thrown above, are rethrown unchanged.
                throw;
            }
            finally
            {
                // Closes only when the connection was obtained and is open; if getting it threw,
                // conn is still null and nothing is done.
                if ((conn != null) && (conn.State == ConnectionState.Open)) 
                { 
                    conn.Close(); 
                }
            }
        }

        /// <summary>
        /// Removes the team through ApagarEquipa using only PK_ID; Nome appears only in the log
        /// lines. A return other than 1 becomes NotDeletedException.
        /// </summary>
        public void Delete()
        {
            log.DebugFormat("Initializing Equipa delete method [{0}]", pEquipa.Nome);

            SqlConnection conn = null;
            try
            {
                try
                {
                    conn = TELNELIO.ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open) 
                    { 
                        conn.Open(); 
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                string strDelete = "[dbo].[ApagarEquipa]";

                SqlCommand cmd = new SqlCommand(strDelete, conn);
                cmd.Parameters.AddWithValue("@ID", TELNELIO.Utils.DBNullValidator.DBNull(pEquipa.PK_ID));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();
                int result = -1;
                result = (int)cmd.Parameters["@retValue"].Value;
                if (result != 1)
                {
                    throw new NotDeletedException("Equipa");
                }

                log.DebugFormat("Equipa [{0}] delete succeded", pEquipa.Nome);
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
                if ((conn != null) && (conn.State == ConnectionState.Open)) 
                { 
                    conn.Close(); 
                }
            }
        }

        /// <summary>
        /// Rewrites the team row matched by PK_ID with the current Nome and Empresa via
        /// ActualizarEquipa; a return other than 1 becomes NotUpdatedException.
        /// </summary>
        public void Update()
        {
            log.DebugFormat("Initializing Equipa update method[{0}]", pEquipa.Nome);

            SqlConnection conn = null;
            try
            {
                try
                {
                    conn = TELNELIO.ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open) 
                    { 
                        conn.Open(); 
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                string strUpdate = "[dbo].[ActualizarEquipa]";

                SqlCommand cmd = new SqlCommand(strUpdate, conn);
                cmd.Parameters.AddWithValue("@id", TELNELIO.Utils.DBNullValidator.DBNull(pEquipa.PK_ID));
                cmd.Parameters.AddWithValue("@nome", TELNELIO.Utils.DBNullValidator.DBNull(pEquipa.Nome));
                cmd.Parameters.AddWithValue("@empresa", TELNELIO.Utils.DBNullValidator.DBNull(pEquipa.Empresa));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();
                int result = -1;
                result = (int)cmd.Parameters["@retValue"].Value;
                if (result != 1)
                {
                    throw new NotUpdatedException("Equipa");
                }

                log.DebugFormat("Equipa [{0}] update succeded", pEquipa.Nome);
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
                if ((conn != null) && (conn.State == ConnectionState.Open)) 
                { 
                    conn.Close(); 
                }
            }
        }
		#endregion // SRODL.Interfaces.IDALStructure Members

        #region Methods referent to all the Equipa objects

        ///<summary>Method that gets all the Teams</summary>
        public ArrayList GetAllObjects()
        {
            SqlConnection conn = null;
            ArrayList pEquipaArray = new ArrayList();
            try
            {
                try
                {
                    conn = TELNELIO.ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open) 
                    { 
                        conn.Open(); 
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                // SELECT * is read by position, so the table's first three columns must be the
                // integer id followed by the two string fields in this order.
                SqlCommand cmd = new SqlCommand("SELECT * FROM [Equipa]", conn);
                SqlDataReader startDR = cmd.ExecuteReader();
                TELNELIO.Utils.SmartDataReader dr = new TELNELIO.Utils.SmartDataReader(startDR);
                while (dr.Read())
                {
                    // Rows become Equipa objects in reader order; an empty table yields an empty
                    // list, not null.
                    IEquipa equipa = new Equipa(dr.GetInt32(0),dr.GetString(1),dr.GetString(2));
                    pEquipaArray.Add(equipa);
                }

                log.Debug(String.Format("Returning {0} Equipa", pEquipaArray.Count));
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
                if ((conn != null) && (conn.State == ConnectionState.Open)) 
                { 
                    conn.Close(); 
                }
            }
            return pEquipaArray;
        }

        ///<summary>Method that gets the team for the specified ID.</summary>
        public IEquipa GetEquipaByID(int EquipaID)
        {
            SqlConnection conn = null;
            IEquipa equipa = null;
            try
            {
                try
                {
                    conn = TELNELIO.ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open) 
                    { 
                        conn.Open(); 
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                // The id is bound as a parameter rather than concatenated into the SQL text.
                SqlCommand cmd = new SqlCommand("SELECT equipaID, nome, empresa FROM [Equipa] Where equipaID = @ID", conn);
                cmd.Parameters.AddWithValue("@ID", EquipaID);

                SqlDataReader dataReader = cmd.ExecuteReader();
                TELNELIO.Utils.SmartDataReader dr = new TELNELIO.Utils.SmartDataReader(dataReader);
                // Only the first row is read; if no team has that id, equipa stays null and null
                // is returned to the caller.
                if (dr.Read())
                {
                    equipa = new Equipa(dr.GetInt32(0),dr.GetString(1),dr.GetString(2));
                    log.DebugFormat("Returning Equipa {0}", equipa.Nome);
                }
                else
                {
                    log.Debug("Equipa Not Found");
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
                if ((conn != null) && (conn.State == ConnectionState.Open)) 
                { 
                    conn.Close(); 
                }
            }
            return equipa;
        }

        #endregion		
        
    }
}
