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
    ///  Classe DAL de Estado do Cartão
    /// </summary>
    public class DALEstadoCartao : IDALEstadoCartao
    {
        /// <summary>
        /// The status this instance saves, updates or deletes; GetAllObjects and
        /// GetEstadoCartaoByID ignore it and read straight from the table.
        /// </summary>
        private IEstadoCartaoSIM cardStatus;
        private ISRLog log;

        /// <summary>
        /// Construtor de DALEstadoCartao
        /// </summary>
        /// <param name="cardStatus">EstadoCartaoSIM</param>
        public DALEstadoCartao(IEstadoCartaoSIM cardStatus)
        {
            // The logger is taken before anything else so the constructor's own debug line can be
            // written.
            log = SRLogManager.GetCommonLogger();
            log.Debug("Creating object DALEstadoCartao");
            this.cardStatus = cardStatus;
        }

        #region Membros de IDALStructure
        /// <summary>
        /// Inserção de um Estado do cartão na BD
        /// </summary>
        public void Insert()
        {
            // Insert sends only Status and Observacoes; PK_ID is not passed, so the key of the new
            // row comes from the database side.
            log.DebugFormat("Initialing SimcardStatus Insert method [{0}]", cardStatus.Status);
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
                string sqlInsert = "[dbo].[InserirEstadoCartao]";
                //Definir o objecto SqlCommand
                SqlCommand cmComando = new SqlCommand(sqlInsert, conn);


                //Definir os parameters do comando
                cmComando.Parameters.AddWithValue("@estado", DBNullValidator.DBNull(cardStatus.Status));
                // DBNullValidator.DBNull lets a null property reach the procedure as a database
                // NULL.
                cmComando.Parameters.AddWithValue("@observacoes", DBNullValidator.DBNull(cardStatus.Observacoes));

                // The procedure reports success through its RETURN value, read back after
                // execution; only 1 counts as success.
                cmComando.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                cmComando.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;

                //Defenir o tipo de comando que queremos dar
                cmComando.CommandType = System.Data.CommandType.StoredProcedure;

                //Executar o comando SQL
                cmComando.ExecuteNonQuery();
                int val = -1;
                // The cast assumes the procedure always returns an int; the value is read only
                // after ExecuteNonQuery has run.
                val = (int)cmComando.Parameters["@retValue"].Value;
                // Any value other than 1, including 0 when nothing was written, is turned into
                // NotInsertedException.
                if (val != 1)
                {
                    throw new NotInsertedException("Estado Cartão");
                }
                log.DebugFormat("SimcardStatus [{0}] insertion succeded", cardStatus.Status);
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
        /// Remove um Estado do cartão da bd
        /// </summary>
        public void Delete()
        {
            // Delete sends only PK_ID; Status is used only for the log lines.
            log.DebugFormat("Initilizing SimcardStatus Delete method [{0}]", cardStatus.Status);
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
                string sqlDelete = "[dbo].[ApagarEstadoCartao]";
                //Definir o objecto SqlCommand
                SqlCommand cmComando = new SqlCommand(sqlDelete, conn);

                //Definir os parameters do comando
                cmComando.Parameters.AddWithValue("@id", DBNullValidator.DBNull(cardStatus.PK_ID));

                // Same return-value contract as Insert: 1 means exactly the expected outcome.
                cmComando.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                cmComando.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;

                //Defenir o tipo de comando que queremos dar
                cmComando.CommandType = System.Data.CommandType.StoredProcedure;

                //Executar o comando SQL
                cmComando.ExecuteNonQuery();
                int val = -1;
                val = (int)cmComando.Parameters["@retValue"].Value;
                // A missing ID yields a return other than 1 and so NotDeletedException rather than
                // a silent no-op.
                if (val != 1)
                {
                    throw new NotDeletedException("Estado Cartão");
                }

                log.DebugFormat("SimcardStatus [{0}] deletion succeded", cardStatus.Status);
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
        /// Actualiza os dados de um Estado do cartão na bd
        /// </summary>
        public void Update()
        {
            // Update identifies the row by PK_ID and overwrites both Status and Observacoes, so
            // both must be filled.
            log.DebugFormat("initializing SmcardStatus Update method [{0}]", cardStatus.Status);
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
                string sqlUpdate = "[dbo].[ActualizarEstadoCartao]";

                //Definir o objecto SqlCommand
                SqlCommand cmComando = new SqlCommand(sqlUpdate, conn);

                //Definir os parameters do comando
                cmComando.Parameters.AddWithValue("@id", DBNullValidator.DBNull(cardStatus.PK_ID));
                cmComando.Parameters.AddWithValue("@estado", DBNullValidator.DBNull(cardStatus.Status));
                cmComando.Parameters.AddWithValue("@observacoes", DBNullValidator.DBNull(cardStatus.Observacoes));

                // The procedure's RETURN value is the only success signal checked here.
                cmComando.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                cmComando.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;

                //Defenir o tipo de comando que queremos dar
                cmComando.CommandType = System.Data.CommandType.StoredProcedure;

                //Executar o comando SQL
                cmComando.ExecuteNonQuery();

                int val = -1;
                val = (int)cmComando.Parameters["@retValue"].Value;
                // A return of 0, for example an unknown ID, surfaces as NotUpdatedException.
                if (val != 1)
                {
                    throw new NotUpdatedException("Estado Cartão");
                }

                log.DebugFormat("SimcardStatus [{0}] updating succeded", cardStatus.Status);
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
        /// Retorna um ArrayList com todos Estados do cartão gerados e que estão na BD
        /// </summary>
        /// <returns>ArrayList de elementos do tipo EstadoCartaoSIM</returns>
        public ArrayList GetAllObjects()
        {
            // Returns an empty list, not null, when the table has no rows.
            log.Debug("initializing SmcardStatus GetAllObjects method");
            SqlConnection conn = null;
            ArrayList alEstadoCartao = new ArrayList();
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
                string sqlSelect = "SELECT * FROM [Estadocartao]";

                //Definir o objecto SqlCommand
                SqlCommand cmComando = new SqlCommand(sqlSelect, conn);

                // The reader is not closed explicitly; closing the connection in finally ends it.
                SqlDataReader dr = cmComando.ExecuteReader();
                SmartDataReader smartDR = new SmartDataReader(dr);

                while (smartDR.Read())
                {
                    // Ordinals 0, 1 and 2 must match the column order of the table.
                    IEstadoCartaoSIM tempEstadoCartao = new EstadoCartaoSIM(smartDR.GetInt32(0),
                                                                        smartDR.GetString(1),
                                                                        smartDR.GetString(2)
                                                                        );
                    alEstadoCartao.Add(tempEstadoCartao);
                }
                // Only a non-SQL error is logged here; SqlException is translated into DBMessage
                // with its error number.
                log.Debug(string.Format("Returning {0} SimcardStatus", alEstadoCartao.Count));
            }
            catch (SqlException sqlex) { throw new DBMessage(sqlex.Number); }
            catch (Exception ex) { log.Error(ex); throw; }
            finally
            {
                //Libertar a ligação para connection pool
                if (conn != null && conn.State == System.Data.ConnectionState.Open)
                    conn.Close();
            }
            return alEstadoCartao;
        }
        #endregion

        /// <summary>
        /// Retorna um EstadoCartao existente na bd através do seu identificador (ID)
        /// </summary>
        /// <param name="ID">id do Estado do Cartão</param>
        /// <returns>Elemento da classe EstadoCartaoSIM</returns>
        public IEstadoCartaoSIM GetEstadoCartaoByID(int ID)
        {
            log.DebugFormat("Initializing SimcardStatus GetEstadoCartaoByID method ID {0}", ID);
            SqlConnection conn = null;
            // A default object is returned when no row matches, so callers get an empty status
            // rather than null.
            IEstadoCartaoSIM ecSim = new EstadoCartaoSIM();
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
                string sqlSelect = "SELECT * FROM [estadoCartao] WHERE [estadoCartaoID] = @ID";
                //Definir o objecto SqlCommand
                SqlCommand cmComando = new SqlCommand(sqlSelect, conn);
                cmComando.Parameters.AddWithValue("@ID", DBNullValidator.DBNull(ID));

                SqlDataReader dr = cmComando.ExecuteReader();
                SmartDataReader smartDR = new SmartDataReader(dr);
                // Only the first row is read; the WHERE on the key allows at most one.
                if (smartDR.Read())
                {
                    ecSim.PK_ID = smartDR.GetInt32(0);
                    ecSim.Status = smartDR.GetString(1);
                    ecSim.Observacoes = smartDR.GetString(2);
                    log.Debug(string.Format("SimcardStatus found ID {0}", ecSim.PK_ID));
                }
                
            }
            catch (SqlException sqlex) { throw new DBMessage(sqlex.Number); }
            catch (Exception) { throw; }
            finally
            {
                // Closing the connection here also ends the open reader before the object is
                // returned.
                if (conn != null && conn.State == System.Data.ConnectionState.Open)
                    conn.Close();
            }
            return ecSim;
        }
    }
}
