/*
 * Handles one Veiculo: inserts, updates and deletes it with stored procedures, and reads Veiculo
 * rows as three integers taken by position. Every method gets the connection from
 * DALConnectionManager, opens it if needed, runs one command and closes it in finally. SQL errors
 * become DBMessage with only the error number, connection failures become CannotConnectException,
 * and a procedure RETURN other than 1 raises the matching Not*Exception. GetVeiculosNotInProva
 * lists vehicles with no participacaoprova row for a given prova. It also adds the vehicle with ID
 * 0 when that row exists, and optionally one named vehicle that the filter would otherwise drop.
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
    /// Veiculo Class
    /// </summary>
    public class DALVeiculo : IDALVeiculo, IDALStructure
    {
        /// <summary>
        /// The vehicle the write methods work on. The read methods ignore it.
        /// </summary>
        private SRODL.ClassDefinition.Pilotos.IVeiculo pVeiculo;
        /// <summary>
        /// Logger used only for debug tracing.
        /// </summary>
        private ISRLog log;

        /// <summary>
        /// Stores the vehicle without checking it. A null vehicle fails in the write methods at
        /// their first log line, which reads Marca.
        /// </summary>
        public DALVeiculo(SRODL.ClassDefinition.Pilotos.IVeiculo vei)
        {
            this.log = SRLogManager.GetCommonLogger();
            this.log.Debug("Creating object DALVeiculo");

            this.pVeiculo = vei;
        }

        /// <summary>
        /// This method will try to insert a new Veiculo Class
        /// into persistent storage
        /// </summary>
        public void Insert()
        {

            // The log shows Marca rather than the ID, so several vehicles with the same Marca
            // produce identical trace lines.
            this.log.DebugFormat("Initializing Veiculo insert method [Valor={0}]", this.pVeiculo.Marca);

            SqlConnection myConnection = null;

            try
            {
                //Open Connection
                try
                {
                    // The manager's connection is opened only when it is not already Open.
                    myConnection = DALConnectionManager.GetInstance().Connection;
                    if (myConnection.State != ConnectionState.Open)
                    {
                        myConnection.Open();
                    }
                }
                catch (Exception e)
                {
                    // Wraps any connection failure, including SqlException, so the outer DBMessage
                    // translation covers only the procedure call.
                    throw new CannotConnectException(e);
                }

                string sql = "[dbo].[InserirVeiculo]";

                SqlCommand myCommand = new SqlCommand(sql, myConnection);
                // Unlike the other inserts in this code, the key is sent as well, so the caller
                // must set PK_ID along with Marca and Categoria before calling Insert.
                myCommand.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(this.pVeiculo.PK_ID));
                myCommand.Parameters.AddWithValue("@marcaID", DBNullValidator.DBNull(this.pVeiculo.Marca));
                myCommand.Parameters.AddWithValue("@categoriaVeiculoID", DBNullValidator.DBNull(this.pVeiculo.Categoria));
                myCommand.Parameters.Add("@retValue", SqlDbType.Int);
                // The procedure's RETURN code arrives in this parameter and is the only success
                // signal checked.
                myCommand.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                myCommand.CommandType = System.Data.CommandType.StoredProcedure;
                myCommand.ExecuteNonQuery();

                int returnValue = -1;
                // Example: a return code of 1 means success and is logged, while 0, -1 or any
                // other value raises NotInsertedException.
                returnValue = (int)myCommand.Parameters["@retValue"].Value;

                if (returnValue != 1)
                {
                    throw new NotInsertedException("Veículo");
                }
                else
                {
                    this.log.DebugFormat("Veiculo[{0}] insert succeded", this.pVeiculo.Marca);
                }

            }
            catch (SqlException ex)
            {
                // Only the SQL Server error number is kept in the DBMessage.
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                // Rethrows the Not*Exception and CannotConnectException raised above, keeping
                // their stack.
                throw;
            }
            finally
            {
                // Closes the connection on every exit path, but only if it is non-null and Open.
                if (myConnection != null && myConnection.State == ConnectionState.Open)
                {
                    myConnection.Close();
                }
            }
        }

        /// <summary>
        /// This is the method used to delete Veiculo data
        /// </summary>
        public void Delete()
        {

            this.log.DebugFormat("Initializing Veiculo delete method [{0}]", this.pVeiculo.Marca);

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
                string sql = "[dbo].[ApagarVeiculo]";

                SqlCommand myCommand = new SqlCommand(sql, myConnection);
                // Deletion is keyed on PK_ID alone.
                myCommand.Parameters.AddWithValue("@ID", DBNullValidator.DBNull(this.pVeiculo.PK_ID));
                myCommand.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                myCommand.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;

                myCommand.CommandType = System.Data.CommandType.StoredProcedure;
                myCommand.ExecuteNonQuery();

                int returnValue = -1;
                returnValue = (int)myCommand.Parameters["@retValue"].Value;

                // The throw leaves the block, so the success log below is reached only with a code
                // of 1.
                if (returnValue != 1)
                {
                    throw new NotDeletedException("Veiculo");
                }

                this.log.DebugFormat("Veiculo [{0}] delete succeded", this.pVeiculo.Marca);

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
        /// This is the method used to update Veiculo properties
        /// </summary>
        public void Update()
        {
            this.log.DebugFormat("Initializing Veiculo update method[{0}]", this.pVeiculo.Marca);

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
                string sql = "[dbo].[ActualizarVeiculo]";

                SqlCommand myCommand = new SqlCommand(sql, myConnection);
                // All three values are sent, so the row identified by PK_ID gets both the Marca
                // and Categoria references currently on the object.
                myCommand.Parameters.AddWithValue("@ID", DBNullValidator.DBNull(this.pVeiculo.PK_ID));
                myCommand.Parameters.AddWithValue("@marcaID", DBNullValidator.DBNull(this.pVeiculo.Marca));
                myCommand.Parameters.AddWithValue("@categoriaVeiculoID", DBNullValidator.DBNull(this.pVeiculo.Categoria));
                myCommand.Parameters.Add("@retValue", SqlDbType.Int);
                myCommand.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                myCommand.CommandType = System.Data.CommandType.StoredProcedure;
                myCommand.ExecuteNonQuery();

                int returnValue = -1;
                returnValue = (int)myCommand.Parameters["@retValue"].Value;

                // Any code other than 1 raises NotUpdatedException, which passes through the
                // generic rethrow.
                if (returnValue != 1)
                {
                    throw new NotUpdatedException("Veiculo");
                }

                this.log.DebugFormat("Veiculo [{0}] update succeded", this.pVeiculo.Marca);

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
        /// This method is used to get all the Veiculo class objects
        /// from their persistent state
        /// </summary>
        /// <returns></returns>
        public ArrayList GetAllObjects()
        {
            SqlConnection myConnection = null;

            // Created before the try, so an empty table yields an empty list. A failure throws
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
                string sql = "SELECT * FROM [Veiculo]";
                // SELECT * relies on the table's columns coming in the same order as the explicit
                // list in GetVeiculoByID: veiculoID, marcaid, categoriaVeiculoID.
                SqlCommand myCommand = new SqlCommand(sql, myConnection);

                //get data
                SqlDataReader rawData = myCommand.ExecuteReader();
                SmartDataReader smartData = new SmartDataReader(rawData);

                while (smartData.Read())
                {
                    // All three columns are read as Int32 by position and passed to the Veiculo
                    // constructor in that order.
                    SRODL.ClassDefinition.Pilotos.IVeiculo vei = new SRODL.ClassDefinition.Pilotos.Veiculo(
                        smartData.GetInt32(0)
                        , smartData.GetInt32(1)
                        , smartData.GetInt32(2)
                        );
                    results.Add(vei);
                }

                this.log.Debug(string.Format("Returning {0} Veiculo", results.Count));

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
        /// This method is used to get a Veiculo Class object
        /// from its ID(primary key) from its persistent state
        /// </summary>
        /// <param name="veiculoID"></param>
        /// <returns></returns>
        public SRODL.ClassDefinition.Pilotos.IVeiculo GetVeiculoByID(int veiculoID)
        {
            SqlConnection myConnection = null;
            // Stays null when no row matches, so callers must check for null.
            SRODL.ClassDefinition.Pilotos.IVeiculo vei = null;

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

                // The explicit column list fixes ordinals 0, 1 and 2 for the reads below.
                sql = "SELECT veiculoID, marcaid, categoriaVeiculoID " +
                      "FROM [Veiculo] WHERE veiculoID = @ID";

                SqlCommand myCommand = new SqlCommand(sql, myConnection);
                myCommand.Parameters.AddWithValue("@ID", veiculoID);

                //get data
                SqlDataReader rawData = myCommand.ExecuteReader();
                SmartDataReader smartData = new SmartDataReader(rawData);

                // Only the first matching row is read; any further rows are ignored.
                if (smartData.Read())
                {
                    vei = new SRODL.ClassDefinition.Pilotos.Veiculo(
                        smartData.GetInt32(0)
                        , smartData.GetInt32(1)
                        , smartData.GetInt32(2)
                        );

                    this.log.DebugFormat("Returning Veiculo {0}", vei.Marca);
                }
                else
                {
                    this.log.Debug("Veiculo Not Found");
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
            return vei;
        }

        /// <summary>
        /// Convenience overload for when no vehicle must be kept. It passes int.MinValue as the
        /// "none" marker, so calling the two-argument form with int.MinValue behaves the same.
        /// </summary>
        public ArrayList GetVeiculosNotInProva(int provaID)
        {
            return GetVeiculosNotInProva(provaID, int.MinValue);
        }

        /// <summary>
        /// Example: with vehicles 0, 3 and 7, and vehicle 7 in prova 5, a call with (5) returns 0
        /// and 3, and a call with (5, 7) returns 0, 3 and 7. A call with (5, 3) returns 0 and 3
        /// once each, because UNION removes duplicate rows.
        /// </summary>
        public ArrayList GetVeiculosNotInProva(int provaID, int veiculoID)
        {
            // Declared outside the try so the finally block can close it; it stays null if getting
            // the connection fails.
            SqlConnection myConnection = null;

            //get data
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
                string sql;

                SqlCommand myCommand;

                // The marker value decides which query is built. Only the second query has a
                // @veiculoID parameter, so only that branch binds it.
                if (veiculoID == int.MinValue)
                {
                    // The NOT IN subquery drops every vehicle that has a participacaoprova row for
                    // this prova. The UNION adds the row with ID 0 even if it takes part, and the
                    // removal of duplicates makes it appear at most once.
                    sql = "SELECT veiculoID, marcaid, categoriaVeiculoID " +
                          "FROM [Veiculo] " +
                          "WHERE veiculoID " +
                          "       NOT IN (select VeiculoID from participacaoprova " +
                          "               where ProvaID = @provaID " +
                          "              ) " +
                          " union " +
                          "(SELECT veiculoID, marcaid, categoriaVeiculoID " +
                          "        FROM [Veiculo] " +
                          "        WHERE veiculoID = 0 " +
                          ") ";

                    myCommand = new SqlCommand(sql, myConnection);
                    myCommand.Parameters.AddWithValue("@provaID", provaID);
                }
                else
                {
                    // Same as above, plus a middle branch that brings back the given vehicle even
                    // when it already takes part in the prova. A vehicle ID with no row simply
                    // adds nothing.
                    sql = "SELECT veiculoID, marcaid, categoriaVeiculoID " +
                          "FROM [Veiculo] " +
                          "WHERE veiculoID  " +
                          "       NOT IN (select VeiculoID from participacaoprova " +
                          "               where ProvaID = @provaID " +
                          "              ) " +
                          " union " +
                          "(SELECT veiculoID, marcaid, categoriaVeiculoID " +
                          "        FROM [Veiculo] " +
                          "        WHERE veiculoID = @veiculoID " +
                          ") " +
                          " union " +
                          "(SELECT veiculoID, marcaid, categoriaVeiculoID " +
                          "        FROM [Veiculo] " +
                          "        WHERE veiculoID = 0 " +
                          ") ";

                    myCommand = new SqlCommand(sql, myConnection);
                    myCommand.Parameters.AddWithValue("@provaID", provaID);
                    // Both values are bound as parameters; neither is concatenated into the SQL
                    // text.
                    myCommand.Parameters.AddWithValue("@veiculoID", veiculoID);
                }


                //get data
                SqlDataReader rawData = myCommand.ExecuteReader();
                SmartDataReader smartData = new SmartDataReader(rawData);
                // Reassigned on every row, and each iteration builds a new Veiculo, so every list
                // entry is a separate object.
                SRODL.ClassDefinition.Pilotos.IVeiculo vei = null;

                // None of the queries has ORDER BY, so the order of the combined UNION result is
                // not specified.
                while (smartData.Read())
                {
                    vei = new SRODL.ClassDefinition.Pilotos.Veiculo(
                        smartData.GetInt32(0)
                        , smartData.GetInt32(1)
                        , smartData.GetInt32(2)
                        );

                    results.Add(vei);
                }
                this.log.DebugFormat("Returning  {0} Veiculo", results.Count);


            }
            catch (SqlException ex)
            {
                // SQL errors from either query are reduced to their error number.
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


            // Returned after the finally block has closed the connection; on any exception the
            // method throws instead of returning.
            return results;
        }

    }
}
