/*
 * Saves, changes and removes one vehicle category object through stored procedures, and reads
 * categories back from the CategoriaVeiculo table with direct SELECT queries. Every method follows
 * the same sequence: get the connection from DALConnectionManager, open it if it is not already
 * open, run one command, then close it in a finally block. The write methods read the stored
 * procedure's RETURN value and treat anything other than 1 as a failure, raising NotInserted,
 * NotDeleted or NotUpdated exceptions. Errors are translated on the way out: connection problems
 * become CannotConnectException, SQL Server errors become DBMessage carrying only the error
 * number, and any other exception propagates unchanged.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using SRODL.ClassDefinition.Pilotos;
using SRODL.Interfaces.Piloto;
using SRODL.Exceptions.DAL;
using TELNELIO.ConnectionHelper;
using TELNELIO.Utils;
using SafetyRally.Logger;

namespace TELNELIO.Pilotos
{
    /// <summary>
    /// This class is the Database Access Layer for the
    /// Categoria Class
    /// </summary>
    public class DALCategoria : IDALCategoria, IDALStructure
    {
        /// <summary>
        /// The category that the write methods act on. Only Insert, Delete and Update read it, so
        /// the lookup methods behave the same whatever object was given to the constructor.
        /// </summary>
        private SRODL.ClassDefinition.Pilotos.ICategoria pCategoria;
        /// <summary>
        /// Logger obtained in the constructor. It is used only for debug tracing and never changes
        /// the control flow.
        /// </summary>
        private ISRLog log;


        /// <summary>
        /// Stores the entity without checking it. A null category is accepted here, but Insert,
        /// Delete and Update then fail as soon as their first log line reads Descricao.
        /// </summary>
        public DALCategoria(SRODL.ClassDefinition.Pilotos.ICategoria pCat)
        {
            this.log = SRLogManager.GetCommonLogger();
            this.log.Debug("creating object DALCategoria");

            this.pCategoria = pCat;
        }

        /// <summary>
        /// This method will try to insert a new Categoria Class
        /// into persistent storage
        /// </summary>
        public void Insert()
        {

            // Only the description is sent to the procedure. The category's PK_ID is neither
            // passed nor refreshed afterwards, so this object does not learn the key of the new
            // row.
            this.log.DebugFormat("Initializing Categoria Insert method [Valor={0}]", this.pCategoria.Descricao);

            // Declared outside the try so the finally block can see it. It stays null if getting
            // the connection throws, and the null check in finally covers that case.
            SqlConnection myConnection = null;

            try
            {
                //Open Connection
                try
                {
                    // The connection comes from the manager instead of being created here and may
                    // already be open. It is opened only when its state is not Open, so an already
                    // open connection is reused as is.
                    myConnection = DALConnectionManager.GetInstance().Connection;
                    if (myConnection.State != ConnectionState.Open)
                    {
                        myConnection.Open();
                    }
                }
                catch (Exception e)
                {
                    // Any failure while getting or opening the connection is wrapped here,
                    // including a SqlException. The outer SqlException handler therefore never
                    // sees connection errors, and the wrapper passes through the generic rethrow
                    // below.
                    throw new CannotConnectException(e);
                }

                string sql = "[dbo].[InserirCategoriaVeiculo]";

                SqlCommand myCommand = new SqlCommand(sql, myConnection);
                myCommand.Parameters.AddWithValue("@categoria", DBNullValidator.DBNull(this.pCategoria.Descricao));
                // The ReturnValue parameter captures the integer the procedure passes to RETURN.
                // That integer, not the row count from ExecuteNonQuery, is what decides success.
                myCommand.Parameters.Add("@retValue", SqlDbType.Int);
                myCommand.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                // Must be set before executing, so that the command calls the procedure by name,
                // binds the parameters as its arguments and fills the ReturnValue parameter.
                myCommand.CommandType = System.Data.CommandType.StoredProcedure;
                myCommand.ExecuteNonQuery();

                int returnValue = -1;
                // Example: RETURN 1 leaves 1 here and the insert is logged, while RETURN 0 or any
                // other code raises NotInsertedException. The initial -1 is always overwritten.
                returnValue = (int)myCommand.Parameters["@retValue"].Value;

                if (returnValue != 1)
                {
                    throw new NotInsertedException("Categoria Veiculo");
                }
                else
                {
                    this.log.DebugFormat("Categoria[{0}] insert succeded", this.pCategoria.Descricao);
                }

            }
            catch (SqlException ex)
            {
                // Only the SQL Server error number survives this translation. The SqlException
                // message and inner details are not passed on.
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                // Rethrows with the original stack, which covers NotInsertedException and
                // CannotConnectException raised above. The more specific SqlException clause has
                // to stay before this one.
                throw;
            }
            finally
            {
                // Runs after both success and failure. It closes only an open connection, so a
                // connection that never opened is left alone, and every later method reopens it at
                // its own start.
                if (myConnection != null && myConnection.State == ConnectionState.Open)
                {
                    myConnection.Close();
                }
            }
        }

        /// <summary>
        /// This is the method used to delete Categoria data
        /// </summary>
        public void Delete()
        {

            // Deletion is keyed on PK_ID alone. The description appears only in the log messages.
            this.log.DebugFormat("initializing Categoria delete method [{0}]", this.pCategoria.Descricao);

            SqlConnection myConnection = null;

            try
            {
                //Open Connection
                try
                {
                    myConnection = DALConnectionManager.GetInstance().Connection;
                    if (myConnection.State != ConnectionState.Open)
                    {
                        myConnection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                string sql = "[dbo].[ApagarCategoriaVeiculo]";

                SqlCommand myCommand = new SqlCommand(sql, myConnection);
                // The key must be the stored one; a PK_ID that matches no row is reported only
                // through whatever code the procedure returns.
                myCommand.Parameters.AddWithValue("@ID", DBNullValidator.DBNull(this.pCategoria.PK_ID));
                myCommand.Parameters.Add("@retValue", SqlDbType.Int);
                myCommand.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                myCommand.CommandType = System.Data.CommandType.StoredProcedure;
                myCommand.ExecuteNonQuery();

                int returnValue = -1;
                // A code other than 1 raises NotDeletedException, which the generic handler below
                // rethrows unchanged.
                returnValue = (int)myCommand.Parameters["@retValue"].Value;

                if (returnValue != 1)
                {
                    throw new NotDeletedException("CategoriaVeiculo");
                }
                else
                {
                    this.log.DebugFormat("Categoria [{0}] delete succedded", this.pCategoria.Descricao);
                }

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
                if (myConnection != null && myConnection.State == ConnectionState.Open)
                {
                    myConnection.Close();
                }
            }
        }

        /// <summary>
        /// This is the method used to update Categoria properties
        /// </summary>
        public void Update()
        {
            this.log.DebugFormat("Initializing Categoria update method [{0}]", this.pCategoria.Descricao);

            SqlConnection myConnection = null;

            try
            {
                //Open Connection
                try
                {
                    myConnection = DALConnectionManager.GetInstance().Connection;
                    if (myConnection.State != ConnectionState.Open)
                    {
                        myConnection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                string sql = "[dbo].[ActualizarCategoriaVeiculo]";

                SqlCommand myCommand = new SqlCommand(sql, myConnection);

                // Both the key and the new description are sent, so the object must carry the
                // stored PK_ID for the intended row to change.
                myCommand.Parameters.AddWithValue("@ID", DBNullValidator.DBNull(this.pCategoria.PK_ID));
                myCommand.Parameters.AddWithValue("@categoria", DBNullValidator.DBNull(this.pCategoria.Descricao));
                myCommand.Parameters.Add("@retValue", SqlDbType.Int);
                myCommand.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                myCommand.CommandType = System.Data.CommandType.StoredProcedure;
                myCommand.ExecuteNonQuery();

                int returnValue = -1;
                returnValue = (int)myCommand.Parameters["@retValue"].Value;

                if (returnValue != 1)
                {
                    throw new NotUpdatedException("CategoriaVeiculo");
                }
                else
                {
                    this.log.DebugFormat("Categoria[{0}] update succeded", this.pCategoria.Descricao);
                }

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
                if (myConnection != null && myConnection.State == ConnectionState.Open)
                {
                    myConnection.Close();
                }
            }
        }

        /// <summary>
        /// This method is used to get all the Categoria class objects
        /// from their persistent state
        /// </summary>
        /// <returns></returns>
        public ArrayList GetAllObjects()
        {

            SqlConnection myConnection = null;

            // Created before the try, so an empty table gives an empty list rather than null. On
            // any exception the method throws instead of returning a partial list.
            ArrayList results = new ArrayList();

            try
            {
                //Open Connection
                try
                {
                    myConnection = DALConnectionManager.GetInstance().Connection;
                    if (myConnection.State != ConnectionState.Open)
                    {
                        myConnection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                //prepare command string
                string sql = "SELECT categoriaVeiculoID, categoria FROM CategoriaVeiculo";
                // The columns are named explicitly, so ordinal 0 is the ID and ordinal 1 the
                // description in the reads below.
                SqlCommand myCommand = new SqlCommand(sql, myConnection);

                //get data
                SqlDataReader rawData = myCommand.ExecuteReader();
                SmartDataReader smartData = new SmartDataReader(rawData);

                // One Categoria is built per row and stored as ICategoria. Without ORDER BY, the
                // list follows whatever order SQL Server returns.
                while (smartData.Read())
                {
                    SRODL.ClassDefinition.Pilotos.ICategoria pCat = new SRODL.ClassDefinition.Pilotos.Categoria(
                        smartData.GetInt32(0)
                        , smartData.GetString(1)
                        );
                    results.Add(pCat);
                }

                this.log.Debug(string.Format("Returning {0} Categoria", results.Count));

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
                if (myConnection != null && myConnection.State == ConnectionState.Open)
                {
                    myConnection.Close();
                }
            }
            return results;
        }

        /// <summary>
        /// This method is used to get a Categoria Class object
        /// from its ID(primary key) from its persistent state
        /// </summary>
        /// <param name="categoriaID"></param>
        /// <returns></returns>
        public SRODL.ClassDefinition.Pilotos.ICategoria GetCategoriaByID(int categoriaID)
        {

            SqlConnection myConnection = null;
            // Stays null when no row matches, so callers must check for null. The MarcaVeiculo
            // lookup behaves differently and returns a default object instead.
            SRODL.ClassDefinition.Pilotos.ICategoria cat = null;

            try
            {
                //Open Connection
                try
                {
                    myConnection = DALConnectionManager.GetInstance().Connection;
                    if (myConnection.State != ConnectionState.Open)
                    {
                        myConnection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                //prepare command string
                string sql;

                sql = "SELECT categoriaveiculoid, categoria " +
                      "FROM CategoriaVeiculo " +
                      "where categoriaVeiculoID = @ID";

                SqlCommand myCommand = new SqlCommand(sql, myConnection);
                // The ID is bound as a parameter, not concatenated into the SQL text.
                myCommand.Parameters.AddWithValue("@ID", categoriaID);

                //get data
                SqlDataReader rawData = myCommand.ExecuteReader();
                SmartDataReader smartData = new SmartDataReader(rawData);

                // Only the first row is used; any further matching rows are ignored.
                if (smartData.Read())
                {
                    cat = new SRODL.ClassDefinition.Pilotos.Categoria(
                        smartData.GetInt32(0)
                        , smartData.GetString(1)
                        );
                    this.log.DebugFormat("Returning Categoria {0}", cat.Descricao);
                }
                else
                {
                    this.log.DebugFormat("Categoria Not Found");
                }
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
                if (myConnection != null && myConnection.State == ConnectionState.Open)
                {
                    myConnection.Close();
                }
            }
            return cat;
        }


    }
}
