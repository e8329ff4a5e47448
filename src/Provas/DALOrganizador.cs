/*
 * Persists and loads Organizador records, built here from an integer ID and a name. Insert, Update
 * and Delete take their values from the IOrganizador given to the constructor and call stored
 * procedures whose integer return value must be 1; the two queries read the Organizador table
 * directly and build new Organizador objects. Each method opens the connection from
 * DALConnectionManager only if it is not already open and closes it in finally. A failure to
 * connect becomes CannotConnectException, a SqlException during the command becomes DBMessage with
 * the server error number, and every other exception is rethrown unchanged.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

using SafetyRally.Logger;
using TELNELIO.ConnectionHelper;
using SRODL.ClassDefinition.Provas;
using SRODL.Exceptions.DAL;
using SRODL.Exceptions;
using TELNELIO.Utils;
using SRODL.Interfaces.Provas;

namespace TELNELIO.Provas
{
    public class DALOrganizador : SRODL.Interfaces.Provas.IDALOrganizador
    {
        /// <summary>
        /// Source of the values for the write methods; the query methods never read it.
        /// </summary>
        private SRODL.ClassDefinition.Provas.IOrganizador pOrganizador;
        private SafetyRally.Logger.ISRLog log =  SafetyRally.Logger.SRLogManager.GetCommonLogger();
        
        /// <summary>
        /// No null check, so a null pOrg only fails later, at the first pOrganizador access in
        /// Insert, Update or Delete.
        /// </summary>
        public DALOrganizador(SRODL.ClassDefinition.Provas.IOrganizador pOrg)
        {
            log.Debug("creating object DALOrganizador");
            pOrganizador = pOrg;
        }

        #region Métodos a Implementar

        #region IDALStructure Members

        /// <summary>
        /// Sends only Nome; no ID is passed, so this code does not choose it. Any return other than
        /// 1, such as 0 or -1, ends in NotInsertedException.
        /// </summary>
        public void Insert()
        {
            log.DebugFormat("Initializing Organizador Insert method [Valor={0}]", pOrganizador.Nome);

            SqlConnection con = null;

            try
            {
                // Failures while getting or opening the connection are wrapped here, so the later
                // SqlException handler only sees command errors.
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;
                    if (con.State != ConnectionState.Open)
                        con.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                string cSql = "[dbo].[InserirOrganizador]";
                SqlCommand cmd = new SqlCommand(cSql, con);

                cmd.Parameters.AddWithValue("@nome", DBNullValidator.DBNull(pOrganizador.Nome));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();

                int ret = -1;
                
                ret = (int)cmd.Parameters["@retValue"].Value;
                
                if (ret != 1)
                {
                    throw new NotInsertedException("Organizador");
                }

                log.DebugFormat("Organizador[{0}] insert succeded", pOrganizador.Nome);
            }
            catch (SqlException ex)
            {
                // SqlException is sealed, so the CannotConnectException and NotInsertedException
                // thrown inside the try never match here and go to the plain rethrow below.
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Closes only a connection that exists and is open; a failed lookup leaves con
                // null and a failed Open leaves it not Open.
                if (con != null)
                    if (con.State == ConnectionState.Open)
                        con.Close();
            }
        }

        public void Delete()
        {
            log.DebugFormat("initializing Organizador delete method [{0}]",pOrganizador.Nome);

            SqlConnection con = null;

            try
            {
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;
                    if (con.State != ConnectionState.Open)
                        con.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                string cSql = "[dbo].[ApagarOrganizador]";
                SqlCommand cmd = new SqlCommand(cSql, con);

                cmd.Parameters.AddWithValue("@ID", DBNullValidator.DBNull(pOrganizador.PK_ID));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();

                int ret = -1;
                
                ret = (int)cmd.Parameters["@retValue"].Value;
                
                if (ret != 1)
                {
                    throw new NotDeletedException("Organizador");
                }

                log.DebugFormat("Organizador [{0}] delete succedded", pOrganizador.Nome);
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
                if (con != null)
                    if (con.State == ConnectionState.Open)
                        con.Close();
            }
        }

        public void Update()
        {
            log.DebugFormat("Initializing Organizador update method [{0}]", pOrganizador.Nome);

            SqlConnection con = null;

            try
            {
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;
                    if (con.State != ConnectionState.Open)
                        con.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                string cSql = "[dbo].[ActualizarOrganizador]";
                SqlCommand cmd = new SqlCommand(cSql, con);

                cmd.Parameters.AddWithValue("@organizadorID", DBNullValidator.DBNull(pOrganizador.PK_ID));
                cmd.Parameters.AddWithValue("@nome", DBNullValidator.DBNull(pOrganizador.Nome));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();

                int ret = -1;
                
                ret = (int)cmd.Parameters["@retValue"].Value;
               

                if (ret != 1)
                {
                    throw new NotUpdatedException("Organizador");
                }

                log.DebugFormat("Organizador[{0}] update succeded", pOrganizador.Nome);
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
                if (con != null)
                    if (con.State == ConnectionState.Open)
                        con.Close();
            }
        }

        /// <summary>
        /// Returns every Organizador row in an ArrayList, empty rather than null when the table has
        /// no rows.
        /// </summary>
        public ArrayList GetAllObjects()
        {
            SqlConnection con = null;
            ArrayList lst = new ArrayList();
            try
            {
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;
                    if (con.State != ConnectionState.Open)
                        con.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                // SELECT * ties the ordinals below to the table's column order: column 0 must be
                // the integer ID and column 1 the name, so adding or reordering columns changes
                // what the constructor receives.
                SqlCommand cmd = new SqlCommand("SELECT * FROM Organizador", con);
                SqlDataReader rdr = cmd.ExecuteReader();

                SmartDataReader smd = new SmartDataReader(rdr);

                while (smd.Read())
                {
                    IOrganizador org = new Organizador(smd.GetInt32(0), smd.GetString(1));
                    lst.Add(org);
                }
                log.Debug(String.Format("Returning {0} Organizador", lst.Count));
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
                if (con != null)
                    if (con.State == ConnectionState.Open)
                        con.Close();
            }
            return lst;
        }

        /// <summary>
        /// Returns the Organizador with the given organizadorID, or null when none matches.
        /// </summary>
        public IOrganizador GetOrganizadorByID(int organizadorID) 
        {
            SqlConnection con = null;
            IOrganizador org = null;
            try
            {
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;
                    if (con.State != ConnectionState.Open)
                        con.Open();
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                SqlCommand cmd = new SqlCommand("SELECT * FROM Organizador where organizadorID = @ID", con);
                // The ID is bound as a parameter rather than concatenated into the SQL text.
                cmd.Parameters.AddWithValue("@ID", organizadorID);
                SqlDataReader rdr = cmd.ExecuteReader();

                SmartDataReader smd = new SmartDataReader(rdr);

                // An if rather than a loop: only the first row read is turned into an Organizador.
                if (smd.Read())
                {
                    org = new Organizador(smd.GetInt32(0), smd.GetString(1));
                }
                // Logs the name found, or the text null when no row matched.
                log.Debug(String.Format("Returning {0} Organizador", org == null ? "null" : org.Nome));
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
                if (con != null)
                    if (con.State == ConnectionState.Open)
                        con.Close();
            }
            return org;
        }

        #endregion
        
        #endregion
    }
}
