/*
 * Reads and writes Prova rows in SQL Server for the object passed in at construction. Insert,
 * Update and Delete bind that object's fields to a stored procedure and accept only a procedure
 * return value of exactly 1. GetAllObjects, GetProvaByID and GetProvaByEstado run inline SELECTs
 * and build Prova objects from the rows. Each method takes its connection from
 * DALConnectionManager, opens it only when it is not already open, and closes it in a finally
 * block. Errors are mapped the same way in every method: connection problems become
 * CannotConnectException, and SQL errors become DBMessage carrying the SQL error number.
 */
using System;
using System.Text;
using SRODL.ClassDefinition.Provas;
using SRODL.Interfaces.Provas;
using TELNELIO.ConnectionHelper;
using System.Data;
using System.Data.SqlClient;
using TELNELIO.Utils;
using SRODL.Exceptions;
using SRODL.Exceptions.DAL;
using SafetyRally.Logger;
using log4net;
using SRODL.Enums;

namespace TELNELIO.Provas
{
    /// <summary>
    /// The write methods act on the stored pProva. The three read methods ignore it and take their
    /// filters as arguments, so one instance can serve both roles.
    /// </summary>
    public class DALProva : IDALProva, IDALStructure
    {
        #region Private Variables

        /// <summary>
        /// Insert and Update send this object's fields, and Delete uses its PK_ID. It is never
        /// checked for null, and each of those three methods reads pProva.Nome for its first log
        /// line, so a null here fails with a NullReferenceException before any connection is
        /// touched.
        /// </summary>
        private IProva pProva;
        /// <summary>
        /// Logger from SRLogManager, used here only for debug messages.
        /// </summary>
        private ISRLog log;

        #endregion

        #region Constructor

        /// <summary>
        /// Only stores the object; no database work happens until a public method is called.
        /// </summary>
        public DALProva(IProva pProv)
        {
            log = SRLogManager.GetCommonLogger();
            log.Debug("creating object DALProva");
            pProva = pProv;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Calls [dbo].[InserirProva] with every field except PK_ID; no key is read back here, so
        /// pProva.PK_ID is left unchanged after a successful insert.
        /// </summary>
        public void Insert()
        {
            log.DebugFormat("Initializing Prova Insert method [Valor={0}]", pProva.Nome);

            SqlConnection SQLConnection = null;
            SqlCommand DBCommand = null;

            try
            {
                try
                {
                    try
                    {
                        // The connection from the manager may already be open, so Open is called
                        // only when its state is not Open; calling Open on an already open
                        // SqlConnection throws InvalidOperationException.
                        SQLConnection = DALConnectionManager.GetInstance().Connection;
                        if (SQLConnection.State != System.Data.ConnectionState.Open)
                        {
                            SQLConnection.Open();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while getting or opening the connection, a SqlException
                        // included, is wrapped here, so it reaches the caller as
                        // CannotConnectException rather than DBMessage; the SqlException catch
                        // below cannot match it because SqlException is sealed.
                        throw new CannotConnectException(ex);
                    }

                    #region FillCommandParameters

                    string spName = "[dbo].[InserirProva]";
                    DBCommand = new SqlCommand(spName, SQLConnection);

                    // Parameter names must match the procedure's declared parameters; each value
                    // goes through DBNullValidator.DBNull before binding.
                    DBCommand.Parameters.AddWithValue("@nome", DBNullValidator.DBNull(pProva.Nome));
                    DBCommand.Parameters.AddWithValue("@localizacao", DBNullValidator.DBNull(pProva.Localizacao));
                    DBCommand.Parameters.AddWithValue("@organizadorID", DBNullValidator.DBNull(pProva.OrganizadorID));
                    DBCommand.Parameters.AddWithValue("@grupoOperadorID", DBNullValidator.DBNull(pProva.GrupoOperadorID));
                    DBCommand.Parameters.AddWithValue("@estadoProvaID", DBNullValidator.DBNull(pProva.EstadoProvaID));
                    DBCommand.Parameters.AddWithValue("@gmt", DBNullValidator.DBNull(pProva.GMT));
                    DBCommand.Parameters.AddWithValue("@caucao", DBNullValidator.DBNull(pProva.Caucao));
                    // The procedure's RETURN value is captured through this parameter, not through
                    // the rows-affected count that ExecuteNonQuery returns.
                    DBCommand.Parameters.Add("@retValue", SqlDbType.Int);
                    DBCommand.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                    // Required so that the parameters, including the return value, bind to the
                    // procedure's own parameters.
                    DBCommand.CommandType = CommandType.StoredProcedure;

                    #endregion

                    #region ExecuteDBCommand

                    DBCommand.ExecuteNonQuery();
                    #endregion

                    #region VerifyIfExecuteWasOk

                    int retValue = -1;
                    retValue = (int)DBCommand.Parameters["@retValue"].Value;
                    // Only a return value of exactly 1 counts as success. For example, if the
                    // procedure returns 0, NotInsertedException is thrown, the catch(Exception)
                    // below passes it on unchanged, and finally still closes the connection.
                    if (retValue != 1)
                        throw new NotInsertedException("Prova");

                    #endregion
                    log.DebugFormat("Prova[{0}] insert succeded", pProva.Nome);
                }
                catch (SqlException SQLEx)
                {
                    // Only the numeric SQL error is kept; the message text and the original
                    // exception are not passed to DBMessage.
                    throw new DBMessage(SQLEx.Number);
                }
                catch (Exception)
                {
                    // Rethrows with the original stack, so CannotConnectException and
                    // NotInsertedException reach the caller as they were thrown.
                    throw;
                }
            }
            finally
            {
                // The null check covers a failure inside GetInstance before the variable is
                // assigned; only a connection that is open gets closed.
                if (SQLConnection != null)
                    if (SQLConnection.State == System.Data.ConnectionState.Open)
                        SQLConnection.Close();
            }
        }

        /// <summary>
        /// Deletes by pProva.PK_ID alone; Nome is read only for logging, so the other fields of
        /// pProva play no part.
        /// </summary>
        public void Delete()
        {
            log.DebugFormat("initializing Prova delete method [{0}]", pProva.Nome);
            SqlConnection SQLConnection = null;
            SqlCommand DBCommand = null;

            try
            {
                #region OpenConnection
                try
                {
                    SQLConnection = DALConnectionManager.GetInstance().Connection;
                    if (SQLConnection.State != System.Data.ConnectionState.Open)
                    {
                        SQLConnection.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }
                #endregion

                #region FillCommandParameters

                string spName = "[dbo].[ApagarProva]";
                DBCommand = new SqlCommand(spName, SQLConnection);

                // PK_ID is the sole key sent to [dbo].[ApagarProva]; whatever the procedure
                // returns is accepted only when it is 1.
                DBCommand.Parameters.AddWithValue("@id", DBNullValidator.DBNull(pProva.PK_ID));
                DBCommand.Parameters.Add("@retValue", SqlDbType.Int);
                DBCommand.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                DBCommand.CommandType = CommandType.StoredProcedure;


                #endregion

                #region ExecuteDBCommand

                DBCommand.ExecuteNonQuery();
                #endregion

                #region VerifyIfExecuteWasOk

                int retValue = -1;
                retValue = (int)DBCommand.Parameters["@retValue"].Value;
                // As in Insert, any return value other than 1 throws, here NotDeletedException.
                if (retValue != 1)
                    throw new NotDeletedException("Prova");

                #endregion
                log.DebugFormat("Prova [{0}] delete succedded", pProva.Nome);
            }
            catch (SqlException SQLEx)
            {
                throw new DBMessage(SQLEx.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (SQLConnection != null)
                    if (SQLConnection.State == System.Data.ConnectionState.Open)
                        SQLConnection.Close();
            }
        }

        /// <summary>
        /// Sends the full field set of pProva, not only changed values, together with its PK_ID.
        /// </summary>
        public void Update()
        {
            log.DebugFormat("Initializing Prova update method [{0}]", pProva.Nome);
            SqlConnection SQLConnection = null;
            SqlCommand DBCommand = null;

            try
            {
                #region OpenConnection
                try
                {
                    SQLConnection = DALConnectionManager.GetInstance().Connection;
                    if (SQLConnection.State != System.Data.ConnectionState.Open)
                    {
                        SQLConnection.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }
                #endregion

                #region FillCommandParameters

                string spName = "[dbo].[ActualizarProva]";
                DBCommand = new SqlCommand(spName, SQLConnection);

                // @provaID identifies the row; the remaining parameters mirror those sent by
                // Insert.
                DBCommand.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(pProva.PK_ID));
                DBCommand.Parameters.AddWithValue("@nome", DBNullValidator.DBNull(pProva.Nome));
                DBCommand.Parameters.AddWithValue("@localizacao", DBNullValidator.DBNull(pProva.Localizacao));
                DBCommand.Parameters.AddWithValue("@organizadorID", DBNullValidator.DBNull(pProva.OrganizadorID));
                DBCommand.Parameters.AddWithValue("@grupoOperadorID", DBNullValidator.DBNull(pProva.GrupoOperadorID));
                DBCommand.Parameters.AddWithValue("@estadoProvaID", DBNullValidator.DBNull(pProva.EstadoProvaID));
                DBCommand.Parameters.AddWithValue("@gmt", DBNullValidator.DBNull(pProva.GMT));
                DBCommand.Parameters.AddWithValue("@caucao", DBNullValidator.DBNull(pProva.Caucao));
                DBCommand.Parameters.Add("@retValue", SqlDbType.Int);
                DBCommand.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                DBCommand.CommandType = CommandType.StoredProcedure;

                #endregion

                #region ExecuteDBCommand

                DBCommand.ExecuteNonQuery();

                #endregion

                #region VerifyIfExecuteWasOk

                int retValue = -1;
                retValue = (int)DBCommand.Parameters["@retValue"].Value;
                // Any return value other than 1 throws NotUpdatedException, after which finally
                // closes the connection.
                if (retValue != 1)
                    throw new NotUpdatedException("Prova");

                #endregion
                log.DebugFormat("Prova[{0}] update succeded", pProva.Nome);
            }
            catch (SqlException SQLEx)
            {
                throw new DBMessage(SQLEx.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (SQLConnection != null)
                    if (SQLConnection.State == System.Data.ConnectionState.Open)
                        SQLConnection.Close();
            }
        }

        /// <summary>
        /// Reads the whole Prova table with no filter or ORDER BY, so row order is whatever the
        /// server returns; an empty table yields an empty list, never null.
        /// </summary>
        public System.Collections.ArrayList GetAllObjects()
        {
            SqlConnection SQLConnection = null;
            SqlCommand DBCommand = null;
            SqlDataReader reader = null;
            System.Collections.ArrayList retList = new System.Collections.ArrayList();
            try
            {

                #region OpenConnection
                try
                {
                    SQLConnection = DALConnectionManager.GetInstance().Connection;
                    if (SQLConnection.State != System.Data.ConnectionState.Open)
                    {
                        SQLConnection.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }
                #endregion

                #region FillCommandParameters
                // Columns are read by ordinal below, so this column order (gmt at position 3,
                // before organizadorID) must stay in step with the typed Get calls and with the
                // Prova constructor's argument order.
                string dbQueryString = "SELECT provaID, nome, localizacao, gmt,organizadorID,  grupoOperadorID, estadoProvaID, caucao FROM Prova";
                DBCommand = new SqlCommand(dbQueryString, SQLConnection);
                #endregion

                #region ExecuteDBCommand
                reader = DBCommand.ExecuteReader();
                #endregion

                #region ProcessReturns
                SmartDataReader dr = new SmartDataReader(reader);
                while (dr.Read())
                {
                    // Ordinals map 0 provaID, 1 nome, 2 localizacao, 3 gmt, 4 organizadorID, 5
                    // grupoOperadorID, 6 estadoProvaID, 7 caucao; gmt is read as an int and caucao
                    // as a double, so changing a column's SQL type may need a matching change
                    // here.
                    IProva prova = new Prova(dr.GetInt32(0), dr.GetString(1),
                        dr.GetString(2), dr.GetInt32(3), dr.GetInt32(4), dr.GetInt32(5), dr.GetInt32(6), dr.GetDouble(7));
                    retList.Add(prova);
                }
                // Logged after the loop, so it reports 0 when the table is empty.
                log.Debug(string.Format("Returning {0} Prova", retList.Count));
                #endregion
            }
            catch (SqlException SQLEx)
            {
                throw new DBMessage(SQLEx.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (SQLConnection != null)
                    if (SQLConnection.State == System.Data.ConnectionState.Open)
                        SQLConnection.Close();
            }

            return retList;
        }

        /// <summary>
        /// Returns null, not an exception, when no row has the given id, so callers must check the
        /// result.
        /// </summary>
        public IProva GetProvaByID(int ProvaID)
        {
            SqlConnection SQLConnection = null;
            SqlCommand DBCommand = null;
            SqlDataReader reader = null;
            IProva retProva = null;

            try
            {
                #region OpenConnection
                try
                {
                    SQLConnection = DALConnectionManager.GetInstance().Connection;
                    if (SQLConnection.State != System.Data.ConnectionState.Open)
                    {
                        SQLConnection.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }
                #endregion

                #region FillCommandParameters
                string dbQueryString = @"SELECT provaID, nome, localizacao, gmt, organizadorID, grupoOperadorID, estadoProvaID, caucao FROM Prova where provaID = @ID";
                DBCommand = new SqlCommand(dbQueryString, SQLConnection);
                // The id is bound as a parameter rather than concatenated into the SQL text.
                DBCommand.Parameters.AddWithValue("@ID", ProvaID);


                #endregion

                #region ExecuteDBCommand
                reader = DBCommand.ExecuteReader();
                #endregion

                #region ProcessReturns
                SmartDataReader dr = new SmartDataReader(reader);
                // Only the first row is read; if several rows matched, only the first would become
                // the result.
                if (dr.Read())
                {
                    retProva = new Prova(dr.GetInt32(0), dr.GetString(1),
                        dr.GetString(2), dr.GetInt32(3), dr.GetInt32(4), dr.GetInt32(5), dr.GetInt32(6), dr.GetDouble(7));
                    log.DebugFormat("Returning Prova {0}", retProva.Nome);
                }
                else
                {
                    // The not-found case only logs; retProva stays null and is returned as such.
                    log.Debug("Prova Not Found");
                }
                #endregion

            }
            catch (SqlException SQLEx)
            {
                throw new DBMessage(SQLEx.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (SQLConnection != null)
                    if (SQLConnection.State == System.Data.ConnectionState.Open)
                        SQLConnection.Close();
            }

            // Null here means not found, since errors are thrown rather than returned.
            return retProva;
        }

        /// <summary>
        /// Returns every row whose estadoProvaID equals the given enum value, or an empty list when
        /// none match.
        /// </summary>
        public System.Collections.ArrayList GetProvaByEstado(EstadoEtapaProvaEnum estado)
        {
            SqlConnection SQLConnection = null;
            SqlCommand DBCommand = null;
            SqlDataReader reader = null;
            System.Collections.ArrayList retList = new System.Collections.ArrayList();

            try
            {
                #region OpenConnection
                try
                {
                    SQLConnection = DALConnectionManager.GetInstance().Connection;
                    if (SQLConnection.State != System.Data.ConnectionState.Open)
                    {
                        SQLConnection.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }
                #endregion

                #region FillCommandParameters
                string dbQueryString = @"SELECT provaID, nome, localizacao, gmt, organizadorID, grupoOperadorID, estadoProvaID, caucao FROM Prova where estadoProvaID = @estado";
                DBCommand = new SqlCommand(dbQueryString, SQLConnection);
                // The enum is bound by value, so its numeric values must equal the ids stored in
                // estadoProvaID for the filter to match any row.
                DBCommand.Parameters.AddWithValue("@estado", estado);


                #endregion
                #region ExecuteDBCommand
                reader = DBCommand.ExecuteReader();
                #endregion

                #region ProcessReturns
                SmartDataReader dr = new SmartDataReader(reader);
                while (dr.Read())
                {
                    // Same ordinal mapping and Prova constructor call as GetAllObjects; both must
                    // change together with their SELECT lists.
                    IProva prova = new Prova(dr.GetInt32(0), dr.GetString(1),
                        dr.GetString(2), dr.GetInt32(3), dr.GetInt32(4), dr.GetInt32(5), dr.GetInt32(6), dr.GetDouble(7));
                    retList.Add(prova);
                }
                log.DebugFormat("Returning {0} Provas", retList.Count);
                #endregion
            }
            catch (SqlException SQLEx)
            {
                throw new DBMessage(SQLEx.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (SQLConnection != null)
                    if (SQLConnection.State == System.Data.ConnectionState.Open)
                        SQLConnection.Close();
            }

            // Returned after finally has closed the connection; each Prova was fully built inside
            // the loop, so none of them still needs the reader.
            return retList;
        }

        #endregion

    }
}
