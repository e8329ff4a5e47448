/*
 * Writes and reads Contacto rows in SQL Server on behalf of one IContacto given to the
 * constructor. Insert, Delete and Update run a stored procedure built from that object's
 * properties, and treat any return status other than 1 as failure. GetAllObjects and
 * GetContactosByPessoaID ignore the held object and build new Contacto instances from query rows.
 * Every method gets its connection from DALConnectionManager and opens it if needed. It turns
 * connection failures into CannotConnectException and SQL errors into DBMessage, and closes the
 * connection in a finally block.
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
    /// Data Acess Layer Class of Contacto Class
    /// </summary>
    public class DALContacto : IDALContacto
    {
        /// <summary>
        /// The entity supplying parameter values and log text for Insert, Delete and Update. It is
        /// set only by the constructor and never replaced, so one DALContacto acts on one contact.
        /// </summary>
        private IContacto pContacto = null;		// object Contacto

        /// <summary>
        /// Common logger, assigned in the constructor before any method can run.
        /// </summary>
        private ISRLog log = null;          //Log object
        #region Constructors
        /// <summary>
        /// Default Constructor
        /// </summary>
        public DALContacto(IContacto pcont)
        {
            // pcont is stored without a null check; a null one makes Insert, Delete and Update
            // throw NullReferenceException at their first log call, which reads pContacto.Valor.
            log = SRLogManager.GetCommonLogger();
            log.Debug("creating object DALContacto");

            pContacto = pcont;
        }
        #endregion

        #region IDALStructure Members
        /// <summary>
        /// This method Inserts a new Contacto record
        /// </summary>
        public void Insert()
        {
            // This log call sits before the try, so an exception here is not converted into
            // CannotConnectException or DBMessage.
            log.DebugFormat("initializing Contacto stored procedure insert method [Valor={0}]", 
                pContacto.Valor);
            SqlConnection con = null;

            try
            {
                #region Obtain connection from Pool
                try
                {
                    // Any failure getting or opening the connection, a SqlException included, is
                    // caught here first and wrapped as CannotConnectException. It therefore never
                    // reaches the outer SqlException clause.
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

                // The command text is the procedure name, which is why CommandType must be
                // StoredProcedure; otherwise it would be sent as plain SQL text.
                SqlCommand cmd = new SqlCommand("dbo.InserirContacto", con);
                cmd.CommandType = CommandType.StoredProcedure;
                // Parameters
                cmd.Parameters.AddWithValue("@pessoaID", DBNullValidator.DBNull(pContacto.Owner));
                cmd.Parameters.AddWithValue("@valor", DBNullValidator.DBNull(pContacto.Valor));
                cmd.Parameters.AddWithValue("@tipoContactoID", DBNullValidator.DBNull(pContacto.TipoID));
       

                // A ReturnValue parameter receives the procedure's RETURN status; it must be in
                // the collection before ExecuteNonQuery for Value to be filled.
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                // Execute it
                cmd.ExecuteNonQuery();
                // get Output Parameters
                int OutResult = -1;

                OutResult = (int)cmd.Parameters["@retValue"].Value;

                // Only a status of exactly 1 counts as success; a status of 0 or -1, for example,
                // throws NotInsertedException("Contacto").
                if (OutResult != 1)
                    throw new NotInsertedException("Contacto");

                log.DebugFormat("Contacto[{0}] stored procedure insert succeded",pContacto.Valor);
            }
            catch (SqlException e)
            {
                // Errors raised while running the procedure reach the caller as DBMessage built
                // from the SQL error number alone.
                throw new DBMessage(e.Number);
            
            }
            catch (Exception)
            {
                // CannotConnectException and the NotInserted/NotDeleted/NotUpdated exceptions land
                // here, since SqlException is sealed and cannot match them above; `throw;` keeps
                // their stack trace.
                throw;
            }
            finally
            {
                // Close connection
                if ((con != null) && (con.State == System.Data.ConnectionState.Open))
                {
                    // Runs on success and on every failure path, and closes the connection even
                    // when it was already open before this method obtained it.
                    con.Close();
                }
            }
        }

        /// <summary>
        /// This method Deletes this Contacto record
        /// </summary>
        public void Delete()
        {
            log.DebugFormat("Initializing Contacto stored procedure delete method [{0}]",pContacto.Valor);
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

                SqlCommand cmd = new SqlCommand("dbo.ApagarContacto", con);
                cmd.CommandType = CommandType.StoredProcedure;
                // Parameters
                cmd.Parameters.AddWithValue("@pessoaID", DBNullValidator.DBNull(pContacto.Owner));
                // Delete identifies the row by both the owner id and the contact id, so both
                // properties must be set on pContacto.
                cmd.Parameters.AddWithValue("@contactoID", DBNullValidator.DBNull(pContacto.PK_ID));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                // Execute it
                cmd.ExecuteNonQuery();
                // get Output Parameters
                int OutResult = -1;

                OutResult = (int)cmd.Parameters["@retValue"].Value;

                // Any status other than 1 raises NotDeletedException.
                if (OutResult != 1)
                    throw new NotDeletedException("Contacto");

                log.DebugFormat("Contacto[{0}] stored procedure delete succeded",pContacto.Valor);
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
        /// This method Updates Contacto Object Data
        /// </summary>
        public void Update()
        {
            log.DebugFormat("Initializing Contacto stored procedure update method [{0}]",pContacto.Valor);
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

                SqlCommand cmd = new SqlCommand("dbo.ActualizarContacto", con);
                cmd.CommandType = CommandType.StoredProcedure;
                // Parameters
                cmd.Parameters.AddWithValue("@pessoaID", DBNullValidator.DBNull(pContacto.Owner));
                // Update sends the same two keys as Delete plus the new value and type id; all
                // four come from pContacto as it is at call time.
                cmd.Parameters.AddWithValue("@contactoID", DBNullValidator.DBNull(pContacto.PK_ID));
                cmd.Parameters.AddWithValue("@valor", DBNullValidator.DBNull(pContacto.Valor));
                cmd.Parameters.AddWithValue("@tipoContactoID", DBNullValidator.DBNull(pContacto.TipoID));
                

                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                // Execute it
                cmd.ExecuteNonQuery();
                // get Output Parameters
                int OutResult = -1;

                OutResult = (int)cmd.Parameters["@retValue"].Value;

                if (OutResult != 1)
                    throw new NotUpdatedException("Contacto");
                log.DebugFormat("Contacto[{0}] stored procedure update succeded",pContacto.Valor);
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
        /// Gets an array with all Contacto entities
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

                // Columns are read by ordinal below, so this relies on the Contacto table's column
                // order.
                SqlCommand cmd = new SqlCommand("select * from Contacto", con);

                SqlDataReader rd = cmd.ExecuteReader();

                SmartDataReader reader = new SmartDataReader(rd);
                // With no rows the loop never runs and an empty ArrayList is returned, not null.
                while (reader.Read())
                {
                    IContacto pdal = new Contacto();
                    // Ordinal mapping: 0 → Owner, 1 → PK_ID, 2 → Valor, 3 → TipoID.
                    pdal.Owner= reader.GetInt32(0);
                    pdal.PK_ID = reader.GetInt32(1);
                    pdal.Valor= reader.GetString(2);
                    pdal.TipoID = reader.GetInt32(3);
                
                    returnValue.Add(pdal);
                }

                log.Debug(string.Format("Returning {0} Contactos", returnValue.Count)); 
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
        /// Gets an array with all Contactos, given the PessoaID
        /// </summary>
        /// <returns>ArrayList</returns>
        public ArrayList GetContactosByPessoaID(int pessoaID)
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

                SqlCommand cmd = new SqlCommand(
                    "SELECT * FROM Contacto where pessoaID = @pessoaID", con);

                // The id is bound as a parameter, not concatenated into the SQL text.
                cmd.Parameters.AddWithValue("@pessoaID", pessoaID);

                SqlDataReader rd = cmd.ExecuteReader();

                SmartDataReader reader = new SmartDataReader(rd);
                while (reader.Read())
                {
                    // The constructor receives columns 2, 3, 0, 1 in that order, the columns
                    // GetAllObjects maps to Valor, TipoID, Owner and PK_ID.
                    IContacto pdal = new Contacto(reader.GetString(2),reader.GetInt32(3),
                        reader.GetInt32(0),reader.GetInt32(1));              
                
                    returnValue.Add(pdal);
                }

                log.Debug(string.Format("Returning {0} Contactos", returnValue.Count)); 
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

            // Empty list when the person has no contacts; the ArrayList holds IContacto items.
            return returnValue;
        }
        #endregion
    }
}
