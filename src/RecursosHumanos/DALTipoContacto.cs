/*
 * Stores and fetches TipoContacto rows, the contact types referenced by Contacto records, in SQL
 * Server. Insert, Delete and Update run stored procedures filled from the ITipoContacto given to
 * the constructor, and treat any return status but 1 as failure. GetAllObjects lists every type.
 * Two GetTipoContactoByID overloads look one up by an int or a TipoContactoEnum and return null
 * when it is absent. Each method gets the connection from DALConnectionManager, opens it if needed
 * and closes it in finally. Connection failures become CannotConnectException and SQL errors
 * become DBMessage.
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
using SRODL.Enums;

namespace TELNELIO.RecursosHumanos
{
    /// <summary>
    /// Data Acess Layer Class of TipoContacto Class
    /// </summary>
    public class DALTipoContacto : IDALTipoContacto
    {
        /// <summary>
        /// The contact type whose Designacao and PK_ID feed the write procedures; set once, so one
        /// instance handles one type.
        /// </summary>
        private ITipoContacto pTipo = null;		// object TipoContacto

        private ISRLog log = null;          //Log object
        #region Constructors
        /// <summary>
        /// Default Constructor
        /// </summary>
        public DALTipoContacto(ITipoContacto tpCont)
        {
            // tpCont is not checked; if it is null, Insert, Delete and Update throw
            // NullReferenceException at their opening log call, outside the try blocks.
            log = SRLogManager.GetCommonLogger();
            log.Debug("Creating object DALTipoContacto");

            pTipo = tpCont;
        }
        #endregion

        #region IDALStructure Members
        /// <summary>
        /// This method Inserts a new TipoContacto record
        /// </summary>
        public void Insert()
        {
            // Logged before the try, so a failure here escapes unwrapped.
            log.DebugFormat("Initializing TipoContacto stored procedure insert method [Valor={0}]",pTipo.Designacao);
            SqlConnection con = null;

            try
            {
                #region Obtain connection from Pool
                try
                {
                    // A failure to get or open the connection, even a SqlException, becomes
                    // CannotConnectException here; it does not become DBMessage.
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

                // The name is run as a procedure because CommandType is set to StoredProcedure on
                // the next line.
                SqlCommand cmd = new SqlCommand("dbo.InserirTipoContacto", con);
                cmd.CommandType = CommandType.StoredProcedure;
                // Parameters
                cmd.Parameters.AddWithValue("@designacao", DBNullValidator.DBNull(pTipo.Designacao));

                // RETURN status of the procedure; it must be registered before ExecuteNonQuery.
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                // Execute it
                cmd.ExecuteNonQuery();
                // get Output Parameters
                int OutResult = -1;

                OutResult = (int)cmd.Parameters["@retValue"].Value;

                // A status of exactly 1 is success; anything else, such as 0, throws
                // NotInsertedException("TipoContacto").
                if (OutResult != 1)
                    throw new NotInsertedException("TipoContacto");

                log.DebugFormat("TipoContacto[{0}] stored procedure insert succeded",pTipo.Designacao);
            }
            catch (SqlException e)
            {
                // SQL errors from the procedure reach the caller only as a DBMessage made from the
                // error number.
                throw new DBMessage(e.Number);
                
            }
            catch (Exception)
            {
                // Rethrows CannotConnectException and the NotInserted/NotDeleted/NotUpdated
                // exceptions with their stack trace; being sealed, SqlException cannot be their
                // base type.
                throw;
            }
            finally
            {
                // Close connection
                if ((con != null) && (con.State == System.Data.ConnectionState.Open))
                {
                    // Closes the connection whether the call succeeded or failed, including one
                    // that was already open when obtained.
                    con.Close();
                }
            }
        }

        /// <summary>
        /// This method Deletes this TipoContacto record
        /// </summary>
        public void Delete()
        {
            log.DebugFormat("Initializing TipoContacto stored procedure delete method [{0}]",pTipo.Designacao);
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

                SqlCommand cmd = new SqlCommand("dbo.ApagarTipoContacto", con);
                cmd.CommandType = CommandType.StoredProcedure;
                // Parameters
                cmd.Parameters.AddWithValue("@ID", DBNullValidator.DBNull(pTipo.PK_ID));

                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                // Execute it
                cmd.ExecuteNonQuery();
                // get Output Parameters
                int OutResult = -1;

                OutResult = (int)cmd.Parameters["@retValue"].Value;

                // Any status other than 1 raises NotDeletedException.
                if (OutResult != 1)
                    throw new NotDeletedException("TipoContacto");
                log.DebugFormat("TipoContacto[{0}] stored procedure delete succeded",pTipo.Designacao);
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
        /// This method Updates TipoContacto Object Data
        /// </summary>
        public void Update()
        {
            log.DebugFormat("Initializing TipoContacto stored procedure update method[{0}]",pTipo.Designacao);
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

                SqlCommand cmd = new SqlCommand("dbo.ActualizarTipoContacto", con);
                cmd.CommandType = CommandType.StoredProcedure;
                // Parameters
                cmd.Parameters.AddWithValue("@tipoContactoID", DBNullValidator.DBNull(pTipo.PK_ID));
                cmd.Parameters.AddWithValue("@designacao", DBNullValidator.DBNull(pTipo.Designacao));

                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                // Execute it
                cmd.ExecuteNonQuery();
                // get Output Parameters
                int OutResult = -1;

                OutResult = (int)cmd.Parameters["@retValue"].Value;

                // Any status other than 1 raises NotUpdatedException.
                if (OutResult != 1)
                    throw new NotUpdatedException("TipoContacto");
                log.DebugFormat("TipoContacto[{0}] stored procedure update succeded",pTipo.Designacao);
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
        /// Gets an array with all TipoContacto entities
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

                // Reads by ordinal with SELECT *, so column 0 must be the id and column 1 the
                // designation, in the order the ByID queries name them.
                SqlCommand cmd = new SqlCommand("select * from TipoContacto", con);

                SqlDataReader rd = cmd.ExecuteReader();

                SmartDataReader reader = new SmartDataReader(rd);
                // An empty table yields an empty ArrayList rather than null.
                while (reader.Read())
                {
                    ITipoContacto pdal = new TipoContacto(reader.GetInt32(0),reader.GetString(1));
                    returnValue.Add(pdal);
                }

                log.Debug(string.Format("Returning {0} TipoContacto", returnValue.Count)); 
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
        /// Gets TipoContacto filtered by TipoContacto id
        /// </summary>
        /// <returns>ITipoContacto</returns>
        public ITipoContacto GetTipoContactoByID(TipoContactoEnum tipoID)
        {
            SqlConnection con = null;
            // Remains null when no row has the requested id.
            ITipoContacto returnValue = null;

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

                SqlCommand cmd = new SqlCommand("SELECT tipoContactoID, designacao FROM TipoContacto WHERE tipoContactoID = @ID", con);
                // AddWithValue sends the enum as its underlying numeric value, so enum members
                // must match tipoContactoID values in the table.
                cmd.Parameters.AddWithValue("@ID", tipoID);

                SqlDataReader rd = cmd.ExecuteReader();

                SmartDataReader reader = new SmartDataReader(rd);
                // Only the first matching row is read.
                if (reader.Read())
                {
                    returnValue = new TipoContacto(reader.GetInt32(0), reader.GetString(1));
                    log.DebugFormat("Returning {0} TipoContacto", returnValue.Designacao);
                }
                else
                {
                    log.Debug("TipoContacto Not Found");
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

            // The TipoContacto found, or null if the id does not exist.
            return returnValue;
        }

        /// <summary>
        /// Same query as the enum overload, for callers holding a raw id; an int argument binds
        /// here rather than to the enum version.
        /// </summary>
        public ITipoContacto GetTipoContactoByID(int tipoID)
        {
            SqlConnection con = null;
            ITipoContacto returnValue = null;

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

                SqlCommand cmd = new SqlCommand("SELECT tipoContactoID, designacao " +
                    "FROM TipoContacto WHERE tipoContactoID = @ID", con);
                // The int is sent as is; unlike the enum overload, it is not limited to the enum's
                // named members.
                cmd.Parameters.AddWithValue("@ID", tipoID);

                SqlDataReader rd = cmd.ExecuteReader();

                SmartDataReader reader = new SmartDataReader(rd);
                // If no row exists, only a debug message is logged and null is returned.
                if (reader.Read())
                {
                    returnValue = new TipoContacto(reader.GetInt32(0), reader.GetString(1));
                    log.DebugFormat("Returning {0} TipoContacto", returnValue.Designacao);
                }
                else
                {
                    log.Debug("TipoContacto Not Found");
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

            // Returns the match or null; every failure path has thrown before reaching here.
            return returnValue;
        }

        #endregion
    }
}
