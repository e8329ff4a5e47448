/*
 * Persists and reads Funcao rows (description plus permission level) for SQL Server. Insert,
 * Delete and Update call stored procedures with values taken from the IFuncao handed to the
 * constructor, and accept only a procedure return status of 1. GetAllObjects and GetFuncaoByID
 * read rows directly and create fresh Funcao objects without touching the held one. Each call
 * obtains the connection from DALConnectionManager, opens it if closed, and closes it in finally.
 * Connection problems surface as CannotConnectException and SQL errors as DBMessage carrying the
 * error number.
 */
using System;
using System.Collections;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using SRODL.ClassDefinition.RecursosHumanos;
using SRODL.Exceptions.DAL;
using SafetyRally.Logger;
using SRODL.Interfaces.RecursosHumanos;
using TELNELIO.ConnectionHelper;
using TELNELIO.Utils;

namespace TELNELIO.RecursosHumanos
{
    /// <summary>
    /// Data Acess Layer Class of Funcao Class
    /// </summary>
    public class DALFuncao : IDALFuncao
    {
        /// <summary>
        /// Source of all stored-procedure parameters and log text; fixed at construction, so each
        /// DALFuncao instance works on a single function.
        /// </summary>
        private IFuncao pFuncao = null;		// object Funcao

        private ISRLog log = null;          //Log object
        #region Constructors
        /// <summary>
        /// Default Constructor
        /// </summary>
        public DALFuncao(IFuncao pfunc)
        {
            // A null pfunc is accepted here and only fails later, when Insert, Delete or Update
            // read pFuncao.FuncaoDescr for logging outside their try blocks.
            log = SRLogManager.GetCommonLogger();
            log.Debug("creating object DALFuncao");

            pFuncao = pfunc;
        }
        #endregion

        #region IDALStructure Members
        /// <summary>
        /// This method Inserts a new Funcao record
        /// </summary>
        public void Insert()
        {
            log.DebugFormat("Initializing Funcao Insert method [Valor={0}]",pFuncao.FuncaoDescr);
            SqlConnection con = null;

            try
            {
                #region Obtain connection from Pool
                try
                {
                    // Failures in obtaining or opening the connection, SqlException included, are
                    // wrapped as CannotConnectException by the inner catch.
                    con = DALConnectionManager.GetInstance().Connection;

                    if (con.State != System.Data.ConnectionState.Open)
                    {
                        con.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);

                }
                #endregion

                // CommandType.StoredProcedure makes the text be treated as a procedure name rather
                // than a SQL batch.
                SqlCommand cmd = new SqlCommand("dbo.InserirFuncao", con);
                cmd.CommandType = CommandType.StoredProcedure;
                // Parameters
                cmd.Parameters.Add(new SqlParameter("@designacao", DBNullValidator.DBNull(pFuncao.FuncaoDescr)));
                cmd.Parameters.Add(new SqlParameter("@nivelpermissao", DBNullValidator.DBNull(pFuncao.NivelAcesso)));

                // Captures the procedure's RETURN status; it has to be added before execution for
                // Value to be set.
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                // Execute it
                cmd.ExecuteNonQuery();
                // get Output Parameters
                int OutResult = -1;

                OutResult = (int)cmd.Parameters["@retValue"].Value;

                // Success means a status of exactly 1; e.g. a status of 0 throws
                // NotInsertedException("Funcao").
                if (OutResult != 1)
                    throw new NotInsertedException("Funcao");

                log.DebugFormat("Funcao[{0}] insert stored procedure succeded",pFuncao.FuncaoDescr);
            }
            catch (SqlException e)
            {
                // SQL errors from the call reach callers only as a DBMessage built from the error
                // number.
                throw new DBMessage(e.Number);
            
            }
            catch (Exception)
            {
                // CannotConnectException and the NotInserted/NotDeleted/NotUpdated exceptions pass
                // through unchanged; SqlException is sealed, so they never match the clause above.
                throw;
            }
            finally
            {
                // Close connection
                if ((con != null) && (con.State == System.Data.ConnectionState.Open))
                {
                    // Closes the connection on every path once it was obtained, whether or not
                    // this method opened it.
                    con.Close();
                }
            }
        }

        /// <summary>
        /// This method Deletes this Funcao record
        /// </summary>
        public void Delete()
        {
            log.DebugFormat("initializing Funcao delete method [{0}]",pFuncao.FuncaoDescr);
            SqlConnection con = null;
            try
            {
                #region Obtain connection from Pool
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;

                    if (con.State != System.Data.ConnectionState.Open)
                    {
                        con.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                #endregion

                SqlCommand cmd = new SqlCommand("dbo.ApagarFuncao", con);
                cmd.CommandType = CommandType.StoredProcedure;
                // Parameters
                cmd.Parameters.Add(new SqlParameter("@ID", DBNullValidator.DBNull(pFuncao.PK_ID)));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                // Execute it
                cmd.ExecuteNonQuery();
                // get Output Parameters
                int OutResult = -1;

                OutResult = (int)cmd.Parameters["@retValue"].Value;

                if (OutResult != 1)
                    throw new NotDeletedException("Funcao");

                log.DebugFormat("Funcao [{0}] delete succedded",pFuncao.FuncaoDescr);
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
                // Close connection
                if ((con != null) && (con.State == System.Data.ConnectionState.Open))
                {
                    con.Close();
                }
            }

        }

        /// <summary>
        /// This method Updates Funcao Object Data
        /// </summary>
        public void Update()
        {
            log.DebugFormat("Initializing Funcao stored procedure update method [{0}]",pFuncao.FuncaoDescr);
            SqlConnection con = null;

            try
            {
                #region Obtain connection from Pool
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;

                    if (con.State != System.Data.ConnectionState.Open)
                    {
                        con.Open();
                    }
                }
                catch (Exception e)
                {

                    throw new CannotConnectException(e);
                }
                #endregion

                SqlCommand cmd = new SqlCommand("dbo.ActualizarFuncao", con);
                cmd.CommandType = CommandType.StoredProcedure;
                // Parameters
                cmd.Parameters.Add(new SqlParameter("@funcaoID", DBNullValidator.DBNull(pFuncao.PK_ID)));
                cmd.Parameters.Add(new SqlParameter("@designacao", DBNullValidator.DBNull(pFuncao.FuncaoDescr)));
                cmd.Parameters.Add(new SqlParameter("@nivelpermissao", DBNullValidator.DBNull(pFuncao.NivelAcesso)));

                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                // Execute it
                cmd.ExecuteNonQuery();
                // get Output Parameters
                int OutResult = -1;

                OutResult = (int)cmd.Parameters["@retValue"].Value;

                if (OutResult != 1)
                    throw new NotUpdatedException("Funcao");
                log.DebugFormat("Funcao[{0}] stored procedure update succeded",pFuncao.FuncaoDescr);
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
                // Close connection
                if ((con != null) && (con.State == System.Data.ConnectionState.Open))
                {
                    con.Close();
                }
            }		
        }

        
        /// <summary>
        /// Gets an array with all Funcao entities
        /// </summary>
        /// <returns>ArrayList</returns>
        public ArrayList GetAllObjects()
        {
            SqlConnection con = null;
            ArrayList returnValue = new ArrayList();

            try
            {
                #region Obtain connection from Pool
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;

                    if (con.State != System.Data.ConnectionState.Open)
                    {
                        con.Open();
                    }
                }
                catch (Exception e)
                {

                    throw new CannotConnectException(e);
                }
                #endregion

                // With SELECT *, the ordinals below depend on the table's column order.
                // GetFuncaoByID names the columns funcaoID, designacao, nivelPermissao for the
                // same constructor, so the table order must match that list.
                SqlCommand cmd = new SqlCommand("SELECT * FROM Funcao", con);

                SqlDataReader rd = cmd.ExecuteReader();

                SmartDataReader reader = new SmartDataReader(rd);
                // No rows leaves an empty ArrayList, never null.
                while (reader.Read())
                {
                    IFuncao pdal=new Funcao(reader.GetInt32(0),reader.GetString(1),reader.GetInt32(2));
                    returnValue.Add(pdal);
                }

                log.Debug(string.Format("Returning {0} Funcao", returnValue.Count)); 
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
                // Close connection
                if ((con != null) && (con.State == System.Data.ConnectionState.Open))
                {
                    con.Close();
                }

            }

            return returnValue;
        }
        
        /// <summary>
        /// Gets Funcao filtered by Funcao id
        /// </summary>
        /// <returns>IFuncao</returns>
        public IFuncao GetFuncaoByID(int FuncaoID)
        {
            SqlConnection con = null;
            // Stays null when no row matches, which is what callers receive for an unknown id.
            IFuncao returnValue = null;

            try
            {
                #region Obtain connection from Pool
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;

                    if (con.State != System.Data.ConnectionState.Open)
                    {
                        con.Open();
                    }
                }
                catch (Exception e)
                {

                    throw new CannotConnectException(e);
                }
                #endregion

                // Naming the columns explicitly keeps the ordinals 0–2 independent of the table
                // layout.
                SqlCommand cmd = new SqlCommand("SELECT funcaoID, designacao, nivelPermissao FROM Funcao WHERE funcaoID = @ID", con);
                cmd.Parameters.AddWithValue("@ID", FuncaoID);

                SqlDataReader rd = cmd.ExecuteReader();

                SmartDataReader reader = new SmartDataReader(rd);
                // Only the first row is read; a second row with the same funcaoID would be
                // ignored.
                if (reader.Read())
                {
                    returnValue = new Funcao(reader.GetInt32(0),reader.GetString(1),reader.GetInt32(2));
                    log.Debug(string.Format("Returning {0} Funcao", returnValue.FuncaoDescr));
                }
                else
                {
                    log.Debug("Funcao Not Found");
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
                // Close connection
                if ((con != null) && (con.State == System.Data.ConnectionState.Open))
                {
                    con.Close();
                }

            }

            // Returns either the Funcao found or null.
            return returnValue;
        }
        #endregion
    }
}
