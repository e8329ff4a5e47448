/*
 * Persists one brand record, the IMarca given to the constructor, to SQL Server. Insert, Update
 * and Delete call stored procedures and require a procedure return value of 1, while the two read
 * methods run inline SELECT queries on the Marca table. Every method gets its connection from
 * DALConnectionManager.GetInstance(), opens it only if it is not already open, and closes it in a
 * finally block. Failures while getting or opening the connection become CannotConnectException,
 * SqlException becomes DBMessage, and any other exception is rethrown unchanged. The read methods
 * never use the held record: they build and return new Marca objects.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

using TELNELIO.ConnectionHelper;
using TELNELIO.Utils;

using SRODL;
using SRODL.Exceptions;
using SRODL.Exceptions.DAL;
using SRODL.ClassDefinition.Dispositivos;

namespace TELNELIO.Dispositivos
{
    public class DALMarca : SRODL.Interfaces.Dispositivos.IDALMarca, IDALStructure
    {
        private readonly SafetyRally.Logger.ISRLog log;

        /// <summary>
        /// The record written by Insert, Update and Delete, set only in the constructor. Insert
        /// reads MarcaValue, Delete reads PK_ID, and Update reads both.
        /// </summary>
        private IMarca marca;

        #region Constructor
        /// <summary>
        /// marca is not checked here, and each write method dereferences it in its first log call.
        /// </summary>
        public DALMarca(IMarca marca)
        {
            this.log = SafetyRally.Logger.SRLogManager.GetCommonLogger();
            this.log.Debug("Creating object DALMarca");
            this.marca = marca;
        }
        #endregion

        public void Insert()
        {
            this.log.DebugFormat("Initializing Mark insert method[{0}]", marca.MarcaValue);

            SqlConnection cn = null;

            try
            {
                try
                {
                    cn = DALConnectionManager.GetInstance().Connection;

                    // An already open connection is reused as is. Because the inner catch takes
                    // every exception, a SqlException raised by Open becomes
                    // CannotConnectException rather than DBMessage.
                    if (cn.State != System.Data.ConnectionState.Open)
                    {
                        cn.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                string sql = "[dbo].[InserirMarca]";
                SqlCommand cmd = new SqlCommand(sql, cn);

                cmd.Parameters.AddWithValue("@designacao", DBNullValidator.DBNull(marca.MarcaValue));

                // The procedure's RETURN value is read back through this parameter. With Direction
                // set to ReturnValue, it is not matched by name to a declared procedure parameter.
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                cmd.ExecuteNonQuery();

                int retValue = -1;
                // The value is available as soon as ExecuteNonQuery returns, and the cast to int
                // matches the declared SqlDbType.Int.
                retValue = (int)cmd.Parameters["@retValue"].Value;

                // Any result other than 1, such as 0, counts as a failed insert, even though the
                // procedure ran without error.
                if (retValue != 1)
                {
                    throw (new NotInsertedException("Marca"));
                }

                this.log.DebugFormat("Mark[{0}] insert succeded", marca.MarcaValue);
            }
            catch (SqlException sqlEx)
            {
                // Only the SQL error number is passed on, and the original SqlException is not
                // attached to the new exception.
                throw (new DBMessage(sqlEx.Number));
            }
            catch (Exception)
            {
                // A bare throw keeps the stack trace, so NotInsertedException and
                // CannotConnectException reach the caller as thrown.
                throw;
            }
            finally
            {
                // This runs on both success and failure. The null check covers the case where
                // getting the connection itself failed.
                if (cn != null && cn.State == System.Data.ConnectionState.Open)
                {
                    cn.Close();
                }
            }
        }

        public void Delete()
        {
            this.log.DebugFormat("Initializing Mark delete method [{0}]", marca.MarcaValue);

            SqlConnection cn = null;

            try
            {
                try
                {
                    cn = DALConnectionManager.GetInstance().Connection;

                    if (cn.State != System.Data.ConnectionState.Open)
                    {
                        cn.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                string sql = "[dbo].[ApagarMarca]";
                SqlCommand cmd = new SqlCommand(sql, cn);

                // Only PK_ID selects the row to delete, while MarcaValue appears only in the log
                // messages.
                cmd.Parameters.AddWithValue("@ID", DBNullValidator.DBNull(marca.PK_ID));

                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                cmd.ExecuteNonQuery();

                int retValue = -1;

                retValue = (int)cmd.Parameters["@retValue"].Value;

                // The same rule as Insert applies: any procedure result other than 1 means nothing
                // was deleted.
                if (retValue != 1)
                {
                    throw (new NotDeletedException("Marca"));
                }

                this.log.DebugFormat("Mark[{0}] delete succeded", marca.MarcaValue);
            }
            catch (SqlException sqlEx)
            {
                throw (new DBMessage(sqlEx.Number));
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (cn != null && cn.State == System.Data.ConnectionState.Open)
                {
                    cn.Close();
                }
            }
        }

        public void Update()
        {
            this.log.DebugFormat("Initializing Mark update method[{0}]", marca.MarcaValue);

            SqlConnection cn = null;

            try
            {
                try
                {
                    cn = DALConnectionManager.GetInstance().Connection;

                    if (cn.State != System.Data.ConnectionState.Open)
                    {
                        cn.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                string sql = "[dbo].[ActualizarMarca]";
                SqlCommand cmd = new SqlCommand(sql, cn);

                // PK_ID picks the row and MarcaValue supplies its new designation. Both values go
                // through the same DBNullValidator.DBNull call as in Insert.
                cmd.Parameters.AddWithValue("@ID", DBNullValidator.DBNull(marca.PK_ID));
                cmd.Parameters.AddWithValue("@designacao", DBNullValidator.DBNull(marca.MarcaValue));

                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                cmd.ExecuteNonQuery();

                int retValue = -1;
                retValue = (int)cmd.Parameters["@retValue"].Value;

                // A return of 1 is the only success value, as in the other two procedures.
                if (retValue != 1)
                {
                    throw (new NotUpdatedException("Mark"));
                }

                this.log.DebugFormat("Mark[{0}] update succeded", marca.MarcaValue);
            }
            catch (SqlException sqlEx)
            {
                throw (new DBMessage(sqlEx.Number));
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (cn != null && cn.State == System.Data.ConnectionState.Open)
                {
                    cn.Close();
                }
            }
        }

        public ArrayList GetAllObjects()
        {
            SqlConnection cn = null;
            ArrayList marcas = new ArrayList();

            try
            {
                try
                {
                    cn = DALConnectionManager.GetInstance().Connection;

                    if (cn.State != System.Data.ConnectionState.Open)
                    {
                        cn.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                // SELECT * depends on column order. Column 0 must be the int id and column 1 the
                // string designation, so adding or reordering columns changes what GetInt32(0) and
                // GetString(1) read.
                string sqlCmd = "SELECT * FROM [Marca]";
                SqlCommand cmd = new SqlCommand(sqlCmd, cn);

                SqlDataReader rs = cmd.ExecuteReader();
                SmartDataReader sr = new SmartDataReader(rs);

                while (sr.Read())
                {
                    // Each row becomes a new Marca built from its two columns. An empty table
                    // yields an empty list, not null.
                    IMarca marca = new Marca(
                        sr.GetInt32(0),
                        sr.GetString(1)
                    );
                    
                    marcas.Add(marca);
                }

                this.log.Debug(string.Format("Returning {0} Marks", marcas.Count));

            }
            catch (SqlException sqlEx)
            {
                throw (new DBMessage(sqlEx.Number));
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (cn != null && cn.State == System.Data.ConnectionState.Open)
                {
                    cn.Close();
                }
            }

            // The list is returned only after the finally block has closed the connection. The
            // Marca objects hold copied int and string values, so they stay usable.
            return marcas;
        }

        public IMarca GetMarcaByID(int ID)
        {
            this.log.DebugFormat("Initializing Mark GetMarcaByID method with ID={0}", ID);

            SqlConnection cn = null;

            // The object is created before the query so that a missing ID still returns a Marca,
            // holding whatever its parameterless constructor sets, rather than null. A missing row
            // shows only through those default values.
            IMarca marca = new Marca();

            try
            {
                try
                {
                    cn = DALConnectionManager.GetInstance().Connection;

                    if (cn.State != System.Data.ConnectionState.Open)
                    {
                        cn.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                // The ID is bound as a parameter rather than concatenated into the SQL text. The
                // column order assumption from GetAllObjects applies here too.
                string sql = "select * from Marca WHERE marcaID = @ID";
                SqlCommand cmd = new SqlCommand(sql, cn);

                cmd.Parameters.AddWithValue("@ID", ID);

                SqlDataReader rs = cmd.ExecuteReader();
                SmartDataReader sr = new SmartDataReader(rs);

                // Read is called once, so only the first row is used if several rows were to share
                // the same marcaID.
                if (sr.Read())
                {
                    marca.PK_ID = sr.GetInt32(0);
                    marca.MarcaValue = sr.GetString(1);

                    this.log.Debug(string.Format("Found Mark with ID={0}", marca.PK_ID));
                }
            }
            catch (SqlException sqlEx)
            {
                throw (new DBMessage(sqlEx.Number));
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (cn != null && cn.State == System.Data.ConnectionState.Open)
                {
                    cn.Close();
                }
            }

            return marca;
        }
    }
}
