/*
 * Maps rows of the EstadoEtapaProva table to and from EstadoEtapaProva objects in SQL Server.
 * Insert, Update and Delete each call one stored procedure with values from the object given to
 * the constructor, and treat any return status other than 1 as failure. GetAllObjects and the two
 * GetEstadoEtapaProvaByID overloads run plain SELECTs and build new objects from the rows. Every
 * method gets its connection from DALConnectionManager, opens it when needed and closes it in a
 * finally block. A SqlException is turned into a DBMessage carrying the error number, a connection
 * failure into CannotConnectException, and any other exception is rethrown unchanged.
 */
namespace TELNELIO.Provas
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Data.SqlClient;
    using log4net;
    using SafetyRally.Logger;
    using TELNELIO.ConnectionHelper;
    using TELNELIO.Utils;
    using SRODL.ClassDefinition.Provas;
    using SRODL.Enums;
    using SRODL.Exceptions.DAL;
    using SRODL.Interfaces.Provas;

    /// <summary>
    /// The write methods act on whatever pEstadoEtapaProva holds when they are called, so a caller
    /// must fill Estado, and PK_ID for Update and Delete, before calling them.
    /// </summary>
    public class DALEstadoEtapaProva : IDALEstadoEtapaProva, IDALStructure
    {
        /// <summary>
        /// Source of the values sent by Insert, Update and Delete; the read methods never touch it
        /// and work the same on any instance.
        /// </summary>
        private IEstadoEtapaProva pEstadoEtapaProva;
        private ISRLog log;

        public DALEstadoEtapaProva(IEstadoEtapaProva pEstado)
        {
            this.log = SRLogManager.GetCommonLogger();
            this.log.Debug("creating object DALEstadoEtapaProva");

            pEstadoEtapaProva = pEstado;
        }

        #region IDALStructure Members

        public void Insert()
        {
            log.Debug("Initializing EstadoEtapaProva Insert method");
            SqlConnection myConnection = null;

            try
            {
                // Any failure while getting or opening the connection, including a SqlException
                // from Open, is wrapped in CannotConnectException; the outer catch blocks then
                // rethrow it as is rather than turning it into DBMessage.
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

                string sqlCommand = "[dbo].[InserirEstadoEtapaProva]";

                SqlCommand command = new SqlCommand(sqlCommand, myConnection);

                // Only @estado is sent and only the return status is read back, so Insert leaves
                // pEstadoEtapaProva.PK_ID unchanged.
                command.Parameters.AddWithValue("@estado", DBNullValidator.DBNull(pEstadoEtapaProva.Estado));
                command.Parameters.Add("@retValue", SqlDbType.Int);

                // After execution this parameter holds the procedure's RETURN status; its
                // Direction decides that, not its name.
                command.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                // StoredProcedure makes the text run as a procedure name with the parameters bound
                // by name.
                command.CommandType = CommandType.StoredProcedure;
                command.ExecuteNonQuery();

                int retVal = -1;

                // The cast expects an int status. 1 is the only success value, so 0, -1 or any
                // other status ends in NotInsertedException, which the catch (Exception) block
                // passes on unchanged.
                retVal = (int)command.Parameters["@retValue"].Value;

                if (retVal != 1)
                {
                    throw new NotInsertedException("EstadoEtapaProva");
                }

                log.Debug("EstadoEtapaProva insert succeded");
            }
            catch (SqlException e)
            {
                // Only SqlExceptions raised after connecting reach this block, and DBMessage keeps
                // just their error number.
                throw new DBMessage(e.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs on success and on every exception path, so the connection is closed even
                // when the status check throws; a connection that was never obtained is still null
                // and is skipped.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                }
            }
        }


        public void Delete()
        {
            log.Debug("initializing EstadoEtapaProva delete method ");

            SqlConnection myConnection = null;

            try
            {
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

                string sqlCommand = "[dbo].[ApagarEstadoEtapaProva]";

                SqlCommand command = new SqlCommand(sqlCommand, myConnection);

                // Only the key is sent. This procedure's parameter is @id, while Update names the
                // same key @estadoEtapaProvaID, so each name must match its own procedure.
                command.Parameters.AddWithValue("@id", DBNullValidator.DBNull(pEstadoEtapaProva.PK_ID));
                command.Parameters.Add("@retValue", SqlDbType.Int);
                command.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                command.CommandType = CommandType.StoredProcedure;
                command.ExecuteNonQuery();

                int retVal = -1;

                retVal = (int)command.Parameters["@retValue"].Value;

                if (retVal != 1)
                {
                    throw new NotDeletedException("EstadoEtapaProva");
                }

                log.Debug("EstadoEtapaProva delete succedded");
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
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                }
            }
        }

        public void Update()
        {
            log.Debug("Initializing EstadoEtapaProva update method");

            SqlConnection myConnection = null;

            try
            {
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

                string sqlCommand = "[dbo].[ActualizarEstadoEtapaProva]";

                SqlCommand command = new SqlCommand(sqlCommand, myConnection);

                // Both the key and the new Estado are sent; as in Insert, success is a return
                // status of exactly 1.
                command.Parameters.AddWithValue("@estadoEtapaProvaID", DBNullValidator.DBNull(pEstadoEtapaProva.PK_ID));
                command.Parameters.AddWithValue("@estado", DBNullValidator.DBNull(pEstadoEtapaProva.Estado));
                command.Parameters.Add("@retValue", SqlDbType.Int);
                command.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                command.CommandType = CommandType.StoredProcedure;
                command.ExecuteNonQuery();

                int retVal = -1;

                retVal = (int)command.Parameters["@retValue"].Value;

                if (retVal != 1)
                {
                    throw new NotUpdatedException("EstadoEtapaProva");
                }
                log.Debug("EstadoEtapaProva update succeded");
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
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                }
            }
        }


        /// <summary>
        /// Builds a new ArrayList with one EstadoEtapaProva per row, in the order the server
        /// returns them; an empty table gives an empty list, never null.
        /// </summary>
        public ArrayList GetAllObjects()
        {
            SqlConnection myConnection = null;
            ArrayList estadoEtapaProvas = new ArrayList();

            try
            {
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

                // SELECT * is read by position: column 0 must be the integer ID and column 1 the
                // state text, so adding or reordering table columns changes which values are read.
                SqlCommand command = new SqlCommand("SELECT * FROM EstadoEtapaProva", myConnection);
                SqlDataReader reader = command.ExecuteReader();
                SmartDataReader sreader = new SmartDataReader(reader);

                while (sreader.Read())
                {
                    IEstadoEtapaProva tempEstadoEtapaProva = new EstadoEtapaProva(sreader.GetInt32(0), sreader.GetString(1));
                    estadoEtapaProvas.Add(tempEstadoEtapaProva);
                }

                log.Debug(string.Format("Returning {0} EstadoEtapaProva", estadoEtapaProvas.Count));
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
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                }
            }

            return estadoEtapaProvas;
        }

        /// <summary>
        /// Casts the enum to its underlying integer, so enum values must equal the table IDs; a
        /// member with value 2, for example, looks up the row with ID 2.
        /// </summary>
        public IEstadoEtapaProva GetEstadoEtapaProvaByID(EstadoEtapaProvaEnum estadoEtapaProvaID)
        {
            return this.GetEstadoEtapaProvaByID((int)estadoEtapaProvaID);
        }

        public IEstadoEtapaProva GetEstadoEtapaProvaByID(int estadoEtapaProvaID)
        {
            SqlConnection myConnection = null;
            EstadoEtapaProva tempEstadoEtapaProva = null;

            try
            {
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

                // Names the two columns, so unlike GetAllObjects this query does not depend on
                // table column order; the ID is bound as a parameter.
                SqlCommand command = new SqlCommand("SELECT estadoEtapaProvaID, estado FROM EstadoEtapaProva where estadoetapaprovaID = @ID", myConnection);
                command.Parameters.AddWithValue("@ID", estadoEtapaProvaID);
                SqlDataReader reader = command.ExecuteReader();
                SmartDataReader sreader = new SmartDataReader(reader);

                // Only the first row is read. When nothing matches, the method logs it and returns
                // null instead of throwing, so callers must check for null.
                if (sreader.Read())
                {
                    tempEstadoEtapaProva = new EstadoEtapaProva(sreader.GetInt32(0), sreader.GetString(1));
                    log.DebugFormat("Returning EstadoEtapaProva {0}", tempEstadoEtapaProva.Estado);
                }
                else
                {
                    log.Debug("EstadoEtapaProva Not Found");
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
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                }
            }

            return tempEstadoEtapaProva;
        }

        #endregion
    }
}
