/*
 * Reads and writes image-group records (id, path, description) for the IGrupoImagem object given
 * to the constructor. Insert, Update and Delete each run one stored procedure with values taken
 * from that object, and they treat any return value other than 1 as a failure. GetAllObjects and
 * GetGrupoImagemByID run plain SELECT statements and build new GrupoImagem objects from columns 0
 * to 2. Every method takes its connection from the shared DALConnectionManager instance, opens it
 * only when it is not already open, and closes it in finally. A connection failure becomes
 * CannotConnectException, a SqlException becomes DBMessage carrying only the server error number,
 * and any other exception is rethrown as it is.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Collections;
using TELNELIO.Utils;

using SRODL.ClassDefinition;
using SRODL.ClassDefinition.Rotas;
using SRODL.Interfaces;
using SRODL.Interfaces.Rotas;
using SRODL.Exceptions.DAL;

using log4net;
using SafetyRally.Logger;


namespace TELNELIO.Rotas{
    /// <summary>
    /// Insert, Update and Delete read the fields of the stored pGrupoImagem at call time, so
    /// changes made to that object after construction are used. The two read methods take their
    /// input as arguments and build new objects.
    /// </summary>
    public class DALGrupoImagem:IDALGrupoImagem, IDALStructure{
        #region "Variables"
        /// <summary>
        /// The record written by Insert, Update and Delete. The read methods do not touch it,
        /// because GetAllObjects declares a local variable with the same name.
        /// </summary>
        private IGrupoImagem pGrupoImagem;
        private ISRLog log;
        #endregion

        #region "Construtor"
        public DALGrupoImagem(IGrupoImagem pGrupoImagem){
            log = SRLogManager.GetCommonLogger();     
            log.Debug("creating object DALGrupoImagem"); 
            this.pGrupoImagem = pGrupoImagem;
        }
        #endregion

        #region "Public Methods"

        public void Insert(){
            log.DebugFormat("Initializing GrupoImagem Insert method [Valor={0}]", pGrupoImagem.GrupoImagemID);           

            SqlConnection conn = null;
            try{
                try{
                    // The connection comes from a shared manager and may already be open, so it is
                    // opened only when needed. Any failure here, including one thrown inside the
                    // manager, is wrapped in CannotConnectException before the SQL catch below can
                    // see it.
                    conn = ConnectionHelper.DALConnectionManager.GetInstance().Connection; 
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e){
                    throw new CannotConnectException(e);
                }

                string spname = "[dbo].[InserirGrupoImagem]";

                SqlCommand cmd = new SqlCommand(spname, conn);
                // No id parameter is sent on insert, unlike Update and Delete. Only path and
                // description are bound, each after passing through DBNullValidator.DBNull.
                cmd.Parameters.AddWithValue("@caminho", DBNullValidator.DBNull(pGrupoImagem.Caminho));
                cmd.Parameters.AddWithValue("@descricao", DBNullValidator.DBNull(pGrupoImagem.Descricao));

                //output parameters
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                // The procedure's RETURN code arrives in this parameter after execution. It must
                // be added before ExecuteNonQuery for its value to be readable afterwards.
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();

                int retValue = -1;
                // A SQL Server procedure that ends without an explicit RETURN gives 0, which fails
                // the check below.
                retValue = (int)cmd.Parameters["@retValue"].Value;

                // Only exactly 1 counts as success. A return of 0, -1 or any other value raises
                // NotInsertedException.
                if (retValue != 1){
                    throw new NotInsertedException("GrupoImagem");
                }

                log.DebugFormat("GrupoImagem[{0}] insert succeded",pGrupoImagem.GrupoImagemID);
            }
            catch (SqlException e){
                // Only e.Number is handed to DBMessage, so callers see the SQL error number but
                // not the SqlException itself.
                throw new DBMessage(e.Number);
            }
            catch (Exception){
                // A bare throw keeps the original stack, so CannotConnectException and
                // NotInsertedException reach the caller unchanged.
                throw;
            }
            finally{
                // This runs after success and after failure alike and leaves the shared connection
                // closed. The next call reopens it through the state check at its start.
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        public void Delete(){
            log.DebugFormat("Initializing GrupoImagem delete method [Valor={0}]", pGrupoImagem.GrupoImagemID);

            SqlConnection conn = null;
            try{
                try{
                    conn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;

                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e){
                    throw new CannotConnectException(e);
                }

                string spname = "[dbo].[ApagarGrupoImagem]";

                SqlCommand cmd = new SqlCommand(spname, conn);
                // Only the id is sent to identify the row. Path and description are not used by
                // Delete.
                cmd.Parameters.AddWithValue("@grupoimagemID", DBNullValidator.DBNull(pGrupoImagem.GrupoImagemID));

                //output parameters
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();

                int retValue = -1;
                retValue = (int)cmd.Parameters["@retValue"].Value;

                // The success rule is the same as in Insert: the procedure must return exactly 1.
                if (retValue != 1)
                {
                    throw new NotInsertedException("Marco");
                }

                log.DebugFormat("GrupoImagem[{0}] delete succeded", pGrupoImagem.GrupoImagemID);
            }
            catch (SqlException e){
                throw new DBMessage(e.Number);
            }
            catch (Exception){
                throw;
            }
            finally{
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        public void Update(){
            log.DebugFormat("Initializing GrupoImagem update method [Valor={0}]", pGrupoImagem.GrupoImagemID);

            SqlConnection conn = null;

            try{
                try{
                    conn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;

                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e){
                    throw new CannotConnectException(e);
                }

                string spname = "[dbo].[ActualizarGrupoImagem]";

                SqlCommand cmd = new SqlCommand(spname, conn);
                // All three fields of the record are sent: the id together with the path and
                // description values.
                cmd.Parameters.AddWithValue("@grupoimagemid", DBNullValidator.DBNull(pGrupoImagem.GrupoImagemID));
                cmd.Parameters.AddWithValue("@caminho", DBNullValidator.DBNull(pGrupoImagem.Caminho));
                cmd.Parameters.AddWithValue("@descricao", DBNullValidator.DBNull(pGrupoImagem.Descricao));

                //output parameters
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();

                int retValue = -1;
                retValue = (int)cmd.Parameters["@retValue"].Value;

                if (retValue != 1)
                {
                    throw new NotInsertedException("GrupoImagem");
                }

                log.DebugFormat("GrupoImagem[{0}] update succeded", pGrupoImagem.GrupoImagemID);
            }
            catch (SqlException e){
                throw new DBMessage(e.Number);
            }
            catch (Exception){
                throw;
            }
            finally{
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        /// <summary>
        /// Reads every row of grupoimagem with no filter and no ORDER BY, so the list order is
        /// whatever the server returns. An empty table gives an empty list, not null.
        /// </summary>
        public ArrayList GetAllObjects(){
            SqlConnection conn=null;
            ArrayList objList = new ArrayList();

            try{
                try{
                    conn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;

                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e){
                    throw new CannotConnectException(e);
                }

                String sqlQuery = "SELECT grupoimagemid, caminho, descricao FROM grupoimagem";

                SqlCommand cmd = new SqlCommand(sqlQuery, conn);
                SqlDataReader reader = cmd.ExecuteReader();
                SmartDataReader smartReader = new SmartDataReader(reader);

                // The column indexes must match the order in the SELECT above: 0 is the id, 1 the
                // path and 2 the description.
                while (smartReader.Read()){
                    // This local variable shadows the field of the same name, so the field is left
                    // unchanged while the list is built.
                    IGrupoImagem pGrupoImagem = new GrupoImagem(
                        smartReader.GetInt32(0)
                        , smartReader.GetString(1)
                        , smartReader.GetString(2));

                    objList.Add(pGrupoImagem);
                }

                log.Debug(String.Format("Returning {0} GrupoImagem", objList.Count));
            }
            catch (SqlException e){                
                throw new DBMessage(e.Number);
            }
            catch (Exception){               
                throw;
            }
            finally{
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }

            return objList;
        }

        /// <summary>
        /// Returns null when no row has the given id, so callers must check the result. The id is
        /// bound as a parameter rather than placed in the SQL text.
        /// </summary>
        public IGrupoImagem GetGrupoImagemByID(int grupoImagemID){
            SqlConnection conn = null;
            IGrupoImagem pGrupoImagem = null;

            try{
                try{
                    conn = ConnectionHelper.DALConnectionManager.GetInstance().Connection;

                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                }
                catch (Exception e){
                    throw new CannotConnectException(e);
                }

                String sqlQuery = "SELECT grupoimagemid, caminho, descricao FROM grupoimagem where grupoimagemid = @grupoimagem";

                SqlCommand cmd = new SqlCommand(sqlQuery, conn);
                cmd.Parameters.AddWithValue("@grupoimagem", grupoImagemID);
                SqlDataReader reader = cmd.ExecuteReader();
                SmartDataReader smartReader = new SmartDataReader(reader);

                // Only the first row is read. If the id matched more than one row, the others
                // would be ignored.
                if (smartReader.Read()){
                    pGrupoImagem = new GrupoImagem(
                        smartReader.GetInt32(0)
                        , smartReader.GetString(1)
                        , smartReader.GetString(2));

                    log.DebugFormat("Returning GrupoImagem {0}", pGrupoImagem.Descricao);
                }
                else{
                    log.Debug("GrupoImagemID Not Found");
                }
            }
            catch (SqlException e){
                throw new DBMessage(e.Number);
            }
            catch (Exception){              
                throw;
            }
            finally{
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }

            return pGrupoImagem;
        }
        #endregion
    }
}
