/*
 * Saves, changes and removes one MarcaVeiculo through stored procedures, and loads MarcaVeiculo
 * rows with direct queries. Each method gets the connection from DALConnectionManager, opens it
 * when it is not Open, runs one command and closes it in finally. The write methods treat a
 * procedure RETURN value other than 1 as failure. SQL Server errors become DBMessage with only the
 * error number, and connection failures become CannotConnectException. Both read methods use
 * SELECT * and take columns by position. The ID lookup returns a default-constructed object rather
 * than null when nothing matches.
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
    /// MarcaVeiculo Class
    /// </summary>
    public class DALMarcaVeiculo : IDALMarcaVeiculo, IDALStructure
    {
        /// <summary>
        /// The brand object that Insert, Delete and Update work on. The two read methods never
        /// touch it.
        /// </summary>
        private SRODL.ClassDefinition.Pilotos.IMarcaVeiculo marcaVeiculo;
        /// <summary>
        /// Logger used only for debug tracing.
        /// </summary>
        private ISRLog log;

        /// <summary>
        /// DAL MarcaVeiculo constructor
        /// </summary>
        /// <param name="marcaVeiculo">the MarcaVeiculo object</param>
        public DALMarcaVeiculo(SRODL.ClassDefinition.Pilotos.IMarcaVeiculo marcaVeiculo)
        {
            this.log = SRLogManager.GetCommonLogger();
            this.log.Debug("Creating object DALMarca");

            // No null check here. A null object fails later, in the first write method that reads
            // MarcaValue or PK_ID.
            this.marcaVeiculo = marcaVeiculo;
        }

        /// <summary>
        /// This is the method used to insert a
        /// new MarcaVeiculo object into the persistent state
        /// </summary>
        public void Insert()
        {

            // The log argument reads the object before any connection is taken, so a null object
            // fails here and the finally block finds no connection to close.
            this.log.DebugFormat("Initializing MarkVehicle insert method[{0}]", this.marcaVeiculo.MarcaValue);

            SqlConnection myConnection = null;

            try
            {
                //Open Connection
                try
                {
                    // The connection may already be open; it is opened only when its state is not
                    // Open.
                    myConnection = DALConnectionManager.GetInstance().Connection;
                    if (myConnection.State != ConnectionState.Open)
                    {
                        myConnection.Open();
                    }
                }
                catch (Exception e)
                {
                    // Wraps every connection failure, including SqlException, so the DBMessage
                    // translation below applies only to the command itself.
                    throw new CannotConnectException(e);
                }

                string sql = "[dbo].[InserirMarcaVeiculo]";

                SqlCommand myCommand = new SqlCommand(sql, myConnection);

                // The brand text goes to the procedure's @designacao parameter. No ID is sent, and
                // PK_ID is not updated afterwards.
                myCommand.Parameters.AddWithValue("@designacao", DBNullValidator.DBNull(this.marcaVeiculo.MarcaValue));
                myCommand.Parameters.Add("@retValue", SqlDbType.Int);
                // This ReturnValue parameter receives the procedure's RETURN code after
                // ExecuteNonQuery, and that code is the only success signal read.
                myCommand.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                myCommand.CommandType = System.Data.CommandType.StoredProcedure;
                myCommand.ExecuteNonQuery();

                int returnValue = -1;
                // Example: a return code of 1 passes the check and is logged, while 0 or -5 raises
                // NotInsertedException.
                returnValue = (int)myCommand.Parameters["@retValue"].Value;

                if (returnValue != 1)
                {
                    throw new NotInsertedException("MarcaVeiculo");
                }
                else
                {
                    this.log.DebugFormat("MarkVehicle[{0}] insert succeded", this.marcaVeiculo.MarcaValue);
                }

            }
            catch (SqlException ex)
            {
                // Keeps only the SQL Server error number; the original SqlException is not
                // attached.
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                // Rethrows NotInsertedException and CannotConnectException unchanged, with their
                // stack intact.
                throw;
            }
            finally
            {
                // Runs on every exit path. The check skips a connection that is null or never
                // opened.
                if (myConnection != null && myConnection.State == ConnectionState.Open)
                {
                    myConnection.Close();
                }
            }
        }

        /// <summary>
        /// This is the method used to delete MarkVehicle data
        /// </summary>
        public void Delete()
        {

            this.log.DebugFormat("Initializing MarkVehicle delete method [{0}]", this.marcaVeiculo.MarcaValue);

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
                string sql = "[dbo].[ApagarMarcaVeiculo]";

                SqlCommand myCommand = new SqlCommand(sql, myConnection);
                // Deletion is keyed on PK_ID only; MarcaValue is read just for the log lines.
                myCommand.Parameters.AddWithValue("@ID", DBNullValidator.DBNull(this.marcaVeiculo.PK_ID));
                // The fully qualified names are the same SqlDbType and ParameterDirection types
                // used in the other methods.
                myCommand.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                myCommand.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;

                myCommand.CommandType = System.Data.CommandType.StoredProcedure;
                myCommand.ExecuteNonQuery();

                int returnValue = -1;
                returnValue = (int)myCommand.Parameters["@retValue"].Value;

                if (returnValue != 1)
                {
                    throw new NotDeletedException("MarcaVeiculo");
                }
                else
                {
                    this.log.DebugFormat("MarkVehicle[{0}] delete succeded", this.marcaVeiculo.MarcaValue);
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
        /// This is the method used to update MarkVehicle properties
        /// </summary>
        public void Update()
        {
            this.log.DebugFormat("Initializing MarkVehicle update method[{0}]", this.marcaVeiculo.MarcaValue);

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
                string sql = "[dbo].[ActualizarMarcaVeiculo]";

                SqlCommand myCommand = new SqlCommand(sql, myConnection);
                // The key picks the row and @designacao carries the new text, so PK_ID must hold
                // the stored key.
                myCommand.Parameters.AddWithValue("@ID", DBNullValidator.DBNull(this.marcaVeiculo.PK_ID));
                myCommand.Parameters.AddWithValue("@designacao", DBNullValidator.DBNull(this.marcaVeiculo.MarcaValue));
                myCommand.Parameters.Add("@retValue", SqlDbType.Int);
                myCommand.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                myCommand.CommandType = System.Data.CommandType.StoredProcedure;
                myCommand.ExecuteNonQuery();

                int returnValue = -1;
                returnValue = (int)myCommand.Parameters["@retValue"].Value;

                // There is no else branch: the throw leaves the block, so the success log below
                // runs only when the code is 1.
                if (returnValue != 1)
                {
                    throw new NotUpdatedException("MarcaVeiculo");
                }

                this.log.DebugFormat("MarkVehicle[{0}] update succeded", this.marcaVeiculo.MarcaValue);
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
        /// This method is used to get all the MarkVehicle class objects
        /// from their persistent state
        /// </summary>
        /// <returns>An ArrayList with MarkVehicle objects</returns>
        public ArrayList GetAllObjects()
        {

            SqlConnection myConnection = null;

            // Created before the try, so an empty table returns an empty list. Any failure throws
            // instead of returning a partial list.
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
                string sql = "SELECT * FROM [MarcaVeiculo]";
                // SELECT * ties the reads below to the table's column order. Column 0 must be the
                // integer key and column 1 the brand text, or the typed reads do not match.
                SqlCommand myCommand = new SqlCommand(sql, myConnection);

                //get data
                SqlDataReader rawData = myCommand.ExecuteReader();
                SmartDataReader smartData = new SmartDataReader(rawData);

                // One MarcaVeiculo is built per row. There is no ORDER BY, so the list order is
                // whatever SQL Server returns.
                while (smartData.Read())
                {
                    SRODL.ClassDefinition.Pilotos.IMarcaVeiculo marcaVeiculo = new SRODL.ClassDefinition.Pilotos.MarcaVeiculo(
                        smartData.GetInt32(0)
                        , smartData.GetString(1)
                        );
                    results.Add(marcaVeiculo);
                }
                this.log.Debug(string.Format("Returning {0} MarkVehicle", results.Count));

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
        /// This method is used to get a MarkVehicle object
        /// from its ID (primary key) from its persistent state
        /// </summary>
        /// <param name="ID">the MarkVehicle ID</param>
        /// <returns>A MarkVehicle object</returns>
        public SRODL.ClassDefinition.Pilotos.IMarcaVeiculo GetMarcaVeiculoByID(int ID)
        {
            // Unlike the other lookups in this code, a miss returns a default-constructed
            // MarcaVeiculo, not null, so callers cannot test for null to detect an unknown ID.
            this.log.DebugFormat("Initializing MarkVeiculo GetMarcaVeiculoByID method with ID={0}", ID);

            SqlConnection myConnection = null;
            //get data
            SRODL.ClassDefinition.Pilotos.IMarcaVeiculo marcaVeiculo = new SRODL.ClassDefinition.Pilotos.MarcaVeiculo();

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

                // The filter uses marcaID, while the reads below take the key from ordinal 0. Both
                // therefore assume marcaID is the first column.
                sql = "select * from MarcaVeiculo WHERE marcaID = @ID";

                SqlCommand myCommand = new SqlCommand(sql, myConnection);
                // The ID is bound as a parameter, not concatenated into the SQL text.
                myCommand.Parameters.AddWithValue("@ID", ID);

                //get data
                SqlDataReader rawData = myCommand.ExecuteReader();
                SmartDataReader smartData = new SmartDataReader(rawData);

                // Fields are copied one by one onto the object created above. With no matching row
                // they keep their constructor values, and nothing is logged.
                if (smartData.Read())
                {
                    marcaVeiculo.PK_ID = smartData.GetInt32(0);
                    marcaVeiculo.MarcaValue = smartData.GetString(1);
                    this.log.Debug(string.Format("Found MarkVeiculo with ID={0}", marcaVeiculo.PK_ID));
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
            // Returned after the finally block has closed the connection.
            return marcaVeiculo;
        }
    }
}
