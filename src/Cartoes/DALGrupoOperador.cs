using System;
using System.Data.SqlClient;
using System.Collections;
using SRODL.ClassDefinition.Cartoes;
using SRODL.Interfaces.Cartoes;
using TELNELIO.ConnectionHelper;
using TELNELIO.Utils;
using SRODL.Exceptions.DAL;
using SafetyRally.Logger;

namespace TELNELIO.Cartoes
{
    /// <summary>
    ///  Classe DAL de Grupo Operador
    /// </summary>
    public class DALGrupoOperador : IDALGrupoOperador
    {
        /// <summary>
        /// The group this instance saves, updates or deletes; the two read methods ignore it.
        /// </summary>
        private IGrupoOperador grpOperador;
        private ISRLog log;

        /// <summary>
        /// Construtor de DALGrupoOperador
        /// </summary>
        /// <param name="grpOperador">Grupo Operador</param>
        public DALGrupoOperador(IGrupoOperador grpOperador)
        {
            // The logger is taken first so the constructor's own debug line can be written.
            log = SRLogManager.GetCommonLogger();
            log.Debug("Creating object DALGrupoOperador");
            this.grpOperador = grpOperador;
        }

        #region Membros de IDALStructure
        /// <summary>
        /// Inserção de um Grupo Operador na BD
        /// </summary>
        public void Insert()
        {
            // Insert sends Description, Smsc and IndicativoID but no PK_ID; the key of the new row
            // comes from the database side.
            log.DebugFormat("Initialing GrupoOperador Insert method [{0}]", grpOperador.Description);
            SqlConnection conn = null;
            try
            {
                //Obter a ligação da connection pool
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != System.Data.ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception ex) { throw new CannotConnectException(ex); }

                //Definir a strip SQL
                string sqlInsert = "[dbo].[InserirGrupoOperador]";
                //Definir o objecto SqlCommand
                SqlCommand cmComando = new SqlCommand(sqlInsert, conn);


                //Definir os parameters do comando
                cmComando.Parameters.AddWithValue("@designacao", DBNullValidator.DBNull(grpOperador.Description));
                cmComando.Parameters.AddWithValue("@smsc", DBNullValidator.DBNull(grpOperador.Smsc));
                // IndicativoID is passed as given and refers to a dialling code row.
                cmComando.Parameters.AddWithValue("@indicativoID", DBNullValidator.DBNull(grpOperador.IndicativoID));

                // Success is read from the procedure's RETURN value after execution; only 1
                // counts.
                cmComando.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                cmComando.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;

                //Defenir o tipo de comando que queremos dar
                cmComando.CommandType = System.Data.CommandType.StoredProcedure;

                //Executar o comando SQL
                cmComando.ExecuteNonQuery();
                int val = -1;
                val = (int)cmComando.Parameters["@retValue"].Value;
                // Any other return, including 0 when nothing was inserted, becomes
                // NotInsertedException.
                if (val != 1)
                {
                    throw new NotInsertedException("Grupo Operador");
                }
                log.DebugFormat("GrupoOperador [{0}] insertion succeded", grpOperador.Description);
            }
            catch (SqlException sqlex) { throw new DBMessage(sqlex.Number); }
            catch (Exception) { throw; }
            finally
            {
                //Libertar a ligação para connection pool
                if (conn != null && conn.State == System.Data.ConnectionState.Open)
                    conn.Close();
            }
        }

        /// <summary>
        /// Remove um Grupo Operador da bd
        /// </summary>
        public void Delete()
        {
            // Only PK_ID is sent to the delete procedure; Description is used only for logging.
            log.DebugFormat("Initilizing GrupoOperador Delete method [{0}]", grpOperador.Description);
            SqlConnection conn = null;
            try
            {
                //Obter a ligação da connection pool
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != System.Data.ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception ex) { throw new CannotConnectException(ex); }

                //Definir a stripe SQL
                string sqlDelete = "[dbo].[ApagarGrupoOperador]";
                //Definir o objecto SqlCommand
                SqlCommand cmComando = new SqlCommand(sqlDelete, conn);

                //Definir os parameters do comando
                cmComando.Parameters.AddWithValue("@id", DBNullValidator.DBNull(grpOperador.PK_ID));

                // Same RETURN-value contract as Insert.
                cmComando.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                cmComando.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;

                //Defenir o tipo de comando que queremos dar
                cmComando.CommandType = System.Data.CommandType.StoredProcedure;

                //Executar o comando SQL
                cmComando.ExecuteNonQuery();
                int val = -1;
                val = (int)cmComando.Parameters["@retValue"].Value;
                // A return other than 1, for example an unknown ID, becomes NotDeletedException.
                if (val != 1)
                {
                    throw new NotDeletedException("GrupoOperador");
                }

                log.DebugFormat("GrupoOperador [{0}] deletion succeded", grpOperador.Description);
            }
            catch (SqlException sqlex) { throw new DBMessage(sqlex.Number); }
            catch (Exception) { throw; }
            finally
            {
                //Libertar a ligação para connection pool
                if (conn != null && conn.State == System.Data.ConnectionState.Open)
                    conn.Close();
            }
        }

        /// <summary>
        /// Actualiza os dados de um Grupo Operador na bd
        /// </summary>
        public void Update()
        {
            // The key is sent as @grupoID, unlike @id in the delete call; the names must match
            // each procedure's parameters.
            log.DebugFormat("initializing GrupoOperador Update method [{0}]", grpOperador.Description);
            SqlConnection conn = null;
            try
            {
                //Obter a ligação da connection pool
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != System.Data.ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception ex) { throw new CannotConnectException(ex); }

                //Definir a stripe SQL
                string sqlUpdate = "[dbo].[ActualizarGrupoOperador]";

                //Definir o objecto SqlCommand
                SqlCommand cmComando = new SqlCommand(sqlUpdate, conn);

                //Definir os parameters do comando
                cmComando.Parameters.AddWithValue("@grupoID", DBNullValidator.DBNull(grpOperador.PK_ID));
                cmComando.Parameters.AddWithValue("@designacao", DBNullValidator.DBNull(grpOperador.Description));
                cmComando.Parameters.AddWithValue("@smsc", DBNullValidator.DBNull(grpOperador.Smsc));
                cmComando.Parameters.AddWithValue("@indicativoID", DBNullValidator.DBNull(grpOperador.IndicativoID));

                // Only the RETURN value signals success; 1 is the sole accepted result.
                cmComando.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                cmComando.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;

                //Defenir o tipo de comando que queremos dar
                cmComando.CommandType = System.Data.CommandType.StoredProcedure;

                //Executar o comando SQL
                cmComando.ExecuteNonQuery();

                int val = -1;
                val = (int)cmComando.Parameters["@retValue"].Value;
                // A missing group or no change written gives a return other than 1 and so
                // NotUpdatedException.
                if (val != 1)
                {
                    throw new NotUpdatedException("GrupoOperador");
                }

                log.DebugFormat("GrupoOperador [{0}] updating succeded", grpOperador.Description);
            }
            catch (SqlException sqlex) { throw new DBMessage(sqlex.Number); }
            catch (Exception) { throw; }
            finally
            {
                //Libertar a ligação para connection pool
                if (conn != null && conn.State == System.Data.ConnectionState.Open)
                    conn.Close();
            }
        }

        /// <summary>
        /// Retorna um ArrayList com todos Grupos Operadores gerados e que estão na BD
        /// </summary>
        /// <returns>ArrayList de elementos do tipo GrupoOperador</returns>
        public ArrayList GetAllObjects()
        {
            // Returns an empty list, not null, when there are no groups.
            log.Debug("initializing GrupoOperador GetAllObjects method");
            SqlConnection conn = null;
            ArrayList alGrupoOperador = new ArrayList();
            try
            {
                //Obter a ligação da connection pool
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != System.Data.ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception ex) { throw new CannotConnectException(ex); }

                //Definir a stripe SQL
                string sqlSelect = "SELECT grupoID, designacao, smsc, indicativoID FROM [GrupoOperador]";

                //Definir o objecto SqlCommand
                SqlCommand cmComando = new SqlCommand(sqlSelect, conn);

                SqlDataReader dr = cmComando.ExecuteReader();
                SmartDataReader smartDR = new SmartDataReader(dr);

                while (smartDR.Read())
                {
                    // Ordinals 0 to 3 follow the SELECT list: grupoID, designacao, smsc,
                    // indicativoID.
                    IGrupoOperador tempGrupoOperador = new GrupoOperador(smartDR.GetInt32(0),
                                                                        smartDR.GetString(1),
                                                                        smartDR.GetString(2),
                                                                        smartDR.GetInt32(3)
                                                                        );
                    alGrupoOperador.Add(tempGrupoOperador);
                }
                // Only non-SQL errors are logged; SqlException becomes DBMessage carrying the SQL
                // error number.
                log.Debug(string.Format("Returning {0} GrupoOperador", alGrupoOperador.Count));
            }
            catch (SqlException sqlex) { throw new DBMessage(sqlex.Number); }
            catch (Exception ex) { log.Error(ex); throw; }
            finally
            {
                //Libertar a ligação para connection pool
                if (conn != null && conn.State == System.Data.ConnectionState.Open)
                    conn.Close();
            }
            return alGrupoOperador;
        }
        #endregion

        /// <summary>
        /// Retorna um GrupoOperador existente na bd através do seu identificador (ID)
        /// </summary>
        /// <param name="ID">id do Grupo Operador</param>
        /// <returns>Elemento da classe GrupoOperador</returns>
        public IGrupoOperador GetGrupoOperadorByID(int ID)
        {
            log.DebugFormat("Initializing GrupoOperador GetGrupoOperadorByID method ID {0}", ID);
            SqlConnection conn = null;
            // This local hides the field of the same name; when no row matches, a default group is
            // returned instead of null.
            IGrupoOperador grpOperador = new GrupoOperador();
            try
            {
                //Obter a ligação da connection pool
                try
                {
                    conn = DALConnectionManager.GetInstance().Connection;
                    if (conn.State != System.Data.ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception ex) { throw new CannotConnectException(ex); }

                //Definir a stripe SQL
                string sqlSelect = "SELECT  grupoID, designacao, smsc, indicativoID " + 
                                    "FROM [GrupoOperador] " + 
                                    "WHERE [grupoID] = @ID";
                //Definir o objecto SqlCommand
                SqlCommand cmComando = new SqlCommand(sqlSelect, conn);
                cmComando.Parameters.AddWithValue("@ID", DBNullValidator.DBNull(ID));

                SqlDataReader dr = cmComando.ExecuteReader();
                SmartDataReader smartDR = new SmartDataReader(dr);
                // At most one row can match the key, so only the first is read.
                if (smartDR.Read())
                {
                    grpOperador.PK_ID = smartDR.GetInt32(0);
                    grpOperador.Description = smartDR.GetString(1);
                    grpOperador.Smsc = smartDR.GetString(2);
                    grpOperador.IndicativoID = smartDR.GetInt32(3);
                    log.Debug(string.Format("GrupoOperador found ID {0}", grpOperador.PK_ID));
                }
                
            }
            catch (SqlException sqlex) { throw new DBMessage(sqlex.Number); }
            catch (Exception) { throw; }
            finally
            {
                // Closing the connection also ends the reader left open above.
                if (conn != null && conn.State == System.Data.ConnectionState.Open)
                    conn.Close();
            }
            return grpOperador;
        }
    }
}
