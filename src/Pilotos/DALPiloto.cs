/*
 * Reads and writes pilots in SQL Server, where a pilot is a Piloto row joined to a Pessoa row on
 * PessoaID. Insert, Delete and Update send the held IPiloto's fields to stored procedures and
 * require a return value of 1. The read methods run SELECTs over the join and fill Piloto objects
 * column by column from a SmartDataReader. GetPilotosNotInProva lists pilots not yet entered in a
 * given prova, optionally adding back one chosen pilot. Each method gets its connection from
 * DALConnectionManager, opens it if needed and closes it in finally. Failures surface as
 * CannotConnectException or DBMessage; other exceptions in the read methods are logged before
 * being rethrown.
 */
#region Using Directives

using System;
using System.Data;
using System.Collections;
using System.Data.SqlClient;
using SRODL.ClassDefinition.RecursosHumanos;
using SRODL.Exceptions.DAL;
using SRODL.ClassDefinition.Pilotos;
using log4net;
using SRODL.Interfaces.Piloto;
using SafetyRally.Logger;

#endregion

namespace TELNELIO.Pilotos
{
    /// <summary>
    /// Data access for pilots: the write methods act on the IPiloto given at construction, while
    /// the query methods take their criteria from parameters and ignore it.
    /// </summary>
    public class DALPiloto : IDALPiloto
    {
        /// <summary>
        /// Pilot whose fields are read at call time to fill the stored procedure parameters; its
        /// PK_ID is the Pessoa id used by Delete and Update.
        /// </summary>
        private IPiloto pPiloto;
        private ISRLog log;
 
        #region Constructors
		
        /// <summary>
        /// Keeps the pilot reference as passed; no validation is done here.
        /// </summary>
        public DALPiloto(IPiloto pPilot)
        {
            log = SRLogManager.GetCommonLogger();
            
            log.Debug("Creating object DALPiloto");
            this.pPiloto = pPilot;
        }
		#endregion

        #region SRODL.Interfaces.IDALStructure Members

        /// <summary>
        /// Adds a pilot through InserirPiloto with the person fields and pilot number; PK_ID is not
        /// sent, so the key is left to the procedure.
        /// </summary>
        public void Insert()
        {
            log.DebugFormat("Initializing Piloto inserting method [{0}]", pPiloto.Nome);

            SqlConnection conn = null;
            try
            {
                // Any failure while obtaining or opening the connection is wrapped in
                // CannotConnectException here. Because it is not a SqlException, the outer
                // SqlException handler cannot turn it into DBMessage.
                try
                {
                    conn = TELNELIO.ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open) 
                    { 
                        conn.Open(); 
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                SqlCommand cmd = new SqlCommand("dbo.InserirPiloto", conn);

                cmd.CommandType = CommandType.StoredProcedure;

                // Each value passes through DBNullValidator.DBNull before binding; the parameter
                // names must match those declared by the stored procedure.
                cmd.Parameters.Add(new SqlParameter("@nome", TELNELIO.Utils.DBNullValidator.DBNull(pPiloto.Nome)));
                cmd.Parameters.Add(new SqlParameter("@bi", TELNELIO.Utils.DBNullValidator.DBNull(pPiloto.BI)));
                cmd.Parameters.Add(new SqlParameter("@contribuinte", TELNELIO.Utils.DBNullValidator.DBNull(pPiloto.Contribuinte)));
                cmd.Parameters.Add(new SqlParameter("@morada", TELNELIO.Utils.DBNullValidator.DBNull(pPiloto.Morada)));
                cmd.Parameters.Add(new SqlParameter("@telefone", TELNELIO.Utils.DBNullValidator.DBNull(pPiloto.Telefone)));
                cmd.Parameters.Add(new SqlParameter("@numPiloto", TELNELIO.Utils.DBNullValidator.DBNull(pPiloto.NumeroPiloto)));
                // Receives the procedure's RETURN integer, which is the only success signal
                // checked; the row count from ExecuteNonQuery is ignored.
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();
                int result = -1;
                result = (int)cmd.Parameters["@retValue"].Value;
                // For example, a return of 0 or -1 throws NotInsertedException; the exception is
                // then rethrown unchanged by the generic handler below.
                if (result != 1)
                {
                    throw new NotInsertedException("Piloto");
                }
                log.Debug(String.Format("Piloto Insert Stored Procedure method result {0}", result));
            }
            catch (SqlException e)
            {
                // SQL errors during execution are reduced to a DBMessage carrying only the server
                // error number.
                throw new DBMessage(e.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Closing only an open, non-null connection avoids a second exception when the
                // connection was never obtained.
                if ((conn != null) && (conn.State == ConnectionState.Open)) 
                { 
                    conn.Close(); 
                }
            }
        }

        /// <summary>
        /// Removes the pilot through ApagarPiloto keyed only by PK_ID; any return other than 1
        /// raises NotDeletedException.
        /// </summary>
        public void Delete()
        {
            log.DebugFormat("Initializing Piloto deleting method [{0}]", pPiloto.Nome);

            SqlConnection conn = null;
            try
            {
                try
                {
                    conn = TELNELIO.ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open) 
                    { 
                        conn.Open(); 
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                SqlCommand cmd = new SqlCommand("dbo.ApagarPiloto", conn);

                cmd.CommandType = CommandType.StoredProcedure;

                // PK_ID is the Pessoa id, the same value the read methods load into PK_ID.
                cmd.Parameters.Add(new SqlParameter("@ID", TELNELIO.Utils.DBNullValidator.DBNull(pPiloto.PK_ID)));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();
                int result = -1;
                result = (int)cmd.Parameters["@retValue"].Value;
                if (result != 1)
                {
                    throw new NotDeletedException("Piloto");
                }
                log.Debug(String.Format("Piloto Stored Procedure method result {0}", result));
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
                if ((conn != null) && (conn.State == ConnectionState.Open)) 
                { 
                    conn.Close(); 
                }
            }
        }

        /// <summary>
        /// Sends all person fields plus the pilot number for the row matched by PK_ID to
        /// ActualizarPiloto. UltimaEquipa is not passed, so it is not written here. A return other
        /// than 1 raises NotUpdatedException.
        /// </summary>
        public void Update()
        {
            SqlConnection conn = null;
            try
            {
                try
                {
                    conn = TELNELIO.ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open) 
                    { 
                        conn.Open(); 
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                SqlCommand cmd = new SqlCommand("dbo.ActualizarPiloto", conn);

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@id", TELNELIO.Utils.DBNullValidator.DBNull(pPiloto.PK_ID)));
                cmd.Parameters.Add(new SqlParameter("@nome", TELNELIO.Utils.DBNullValidator.DBNull(pPiloto.Nome)));
                cmd.Parameters.Add(new SqlParameter("@bi", TELNELIO.Utils.DBNullValidator.DBNull(pPiloto.BI)));
                cmd.Parameters.Add(new SqlParameter("@contribuinte", TELNELIO.Utils.DBNullValidator.DBNull(pPiloto.Contribuinte)));
                cmd.Parameters.Add(new SqlParameter("@morada", TELNELIO.Utils.DBNullValidator.DBNull(pPiloto.Morada)));
                cmd.Parameters.Add(new SqlParameter("@telefone", TELNELIO.Utils.DBNullValidator.DBNull(pPiloto.Telefone)));
                cmd.Parameters.Add(new SqlParameter("@numPiloto", TELNELIO.Utils.DBNullValidator.DBNull(pPiloto.NumeroPiloto)));
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();
                int result = -1;
                result = (int)cmd.Parameters["@retValue"].Value;
                if (result != 1)
                {
                    throw new NotUpdatedException("Piloto");
                }
                log.Debug(String.Format("Piloto Update Stored Procedure method result {0}", result));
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
                if ((conn != null) && (conn.State == ConnectionState.Open)) 
                { 
                    conn.Close(); 
                }
            }
        }
        #endregion

        #region Methods referent to all the Piloto objects

        ///<summary>Method that gets all the pilots</summary>
        public ArrayList GetAllObjects()
        {
            SqlConnection conn = null;
            ArrayList pPilotoArray = new ArrayList();
            try
            {
                try
                {
                    conn = TELNELIO.ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open) 
                    { 
                        conn.Open(); 
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                // The join keeps only people who also have a Piloto row; PK_ID is filled from
                // Pessoa.pessoaID. The eight selected columns are read back by position below, so
                // their order must not change.
                SqlCommand cmd = new SqlCommand("SELECT P.[pessoaID], P.[nome], P.[bi], P.[contribuinte], P.[morada], P.[telefone], Pil.[numPiloto], Pil.[ultimaEquipa] FROM Piloto Pil,Pessoa P WHERE Pil.PessoaID = P.PessoaID", conn);
                SqlDataReader startDR = cmd.ExecuteReader();
                TELNELIO.Utils.SmartDataReader dr = new TELNELIO.Utils.SmartDataReader(startDR);
                while (dr.Read())
                {
                    IPiloto piloto = new Piloto();
                    // The index order here mirrors the SELECT list; adding or moving a column in
                    // the query means shifting these indexes too.
                    piloto.PK_ID = dr.GetInt32(0);
                    piloto.Nome = dr.GetString(1);
                    piloto.BI = dr.GetString(2);
                    piloto.Contribuinte = dr.GetString(3);
                    piloto.Morada = dr.GetString(4);
                    piloto.Telefone = dr.GetString(5);
                    piloto.NumeroPiloto = dr.GetString(6);
                    piloto.UltimaEquipa = dr.GetString(7);

                    pPilotoArray.Add(piloto);
                }

                log.Debug(String.Format("Returning {0} Pilotos", pPilotoArray.Count));
            }
            catch (SqlException e)
            {
                throw new DBMessage(e.Number);
            }
            catch (Exception e)
            {
                // Non-SQL failures, including CannotConnectException and failures while reading
                // column values, are logged at error level before being rethrown.
                log.Error(e);

                throw;
            }
            finally
            {
                if ((conn != null) && (conn.State == ConnectionState.Open)) 
                { 
                    conn.Close(); 
                }
            }
            return pPilotoArray;
        }

        ///<summary>Method that gets the Pilot for the specified ID.</summary>
        public IPiloto GetPilotoByID(int PilotoID)
        {
            SqlConnection conn = null;
            IPiloto piloto = null;
            try
            {
                try
                {
                    conn = TELNELIO.ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open) 
                    { 
                        conn.Open(); 
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                // Same join and column order as GetAllObjects, narrowed to one person id supplied
                // as a parameter.
                SqlCommand cmd = new SqlCommand("SELECT P.[pessoaID], P.[nome], P.[bi], P.[contribuinte], P.[morada], P.[telefone], Pil.[numPiloto], Pil.[ultimaEquipa] FROM Piloto Pil,Pessoa P WHERE Pil.PessoaID = P.PessoaID and P.pessoaID = @ID", conn);
                cmd.Parameters.AddWithValue("@ID", PilotoID);

                SqlDataReader dataReader = cmd.ExecuteReader();
                TELNELIO.Utils.SmartDataReader dr = new TELNELIO.Utils.SmartDataReader(dataReader);
                // Only the first row is used; if the id has no Piloto row, piloto stays null and
                // null is returned.
                if (dr.Read())
                {
                    piloto = new Piloto();
                    piloto.PK_ID = dr.GetInt32(0);
                    piloto.Nome = dr.GetString(1);
                    piloto.BI = dr.GetString(2);
                    piloto.Contribuinte = dr.GetString(3);
                    piloto.Morada = dr.GetString(4);
                    piloto.Telefone = dr.GetString(5);
                    piloto.NumeroPiloto = dr.GetString(6);
                    piloto.UltimaEquipa = dr.GetString(7);
                    log.DebugFormat("Returning Piloto {0}" , piloto.Nome);
                }
                else
                {
                    log.Debug("Piloto Not Found");
                }

            }
            catch (SqlException e)
            {
                throw new DBMessage(e.Number);
            }
            catch (Exception e)
            {
                log.Error(e);

                throw;
            }
            finally
            {
                if ((conn != null) && (conn.State == ConnectionState.Open)) 
                { 
                    conn.Close(); 
                }
            }
            return piloto;
        }

        /// <summary>Gets Pilots not in Prova</summary>
        /// <param name="provaID">The provaID.</param>
        /// <returns>Arraylist with Pilotos</returns>
        public ArrayList GetPilotosNotInProva(int provaID)
        {
            // int.MinValue is the marker for no extra pilot, so this overload returns only pilots
            // not entered in the prova.
            return GetPilotosNotInProva(provaID, int.MinValue);
        }

        /// <summary>Gets Pilots not in Prova</summary>
        /// <param name="provaID">The provaID.</param>
        /// <param name="pilotoID">If <see cref="int.MinValue"/> is passed, it returns only free pilots. 
        /// Otherwise, apart from the free pilots it also returns that specific pilot.</param>
        /// <returns>Arraylist with <see cref="IPiloto">Pilotos</see></returns>
        public ArrayList GetPilotosNotInProva(int provaID, int pilotoID)
        {
            SqlConnection conn = null;
            ArrayList pPilotoArray = new ArrayList();
            try
            {
                try
                {
                    conn = TELNELIO.ConnectionHelper.DALConnectionManager.GetInstance().Connection;
                    if (conn.State != ConnectionState.Open) 
                    { 
                        conn.Open(); 
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                SqlCommand cmd;
                // The sentinel picks the query: int.MinValue gives only the free pilots, any other
                // value also includes that one pilot.
                if (pilotoID == int.MinValue)
                {
                    // isnull(PilotoID, -1) matters because NOT IN against a list containing NULL
                    // yields no rows. Without it, one participation row with a null PilotoID would
                    // hide every pilot; -1 keeps the test working as long as no real pessoaID is
                    // -1.
                    cmd = new SqlCommand("SELECT P.[pessoaID], P.[nome], P.[bi], P.[contribuinte], P.[morada], P.[telefone], Pil.[numPiloto], Pil.[ultimaEquipa] FROM Piloto Pil,Pessoa P WHERE Pil.PessoaID = P.PessoaID and P.pessoaID NOT IN (select isnull(PilotoID, -1) from participacaoprova where ProvaID = @provaID)", conn);
                    cmd.Parameters.AddWithValue("@provaID", provaID);
                }
                else
                {
                    // UNION adds the chosen pilot back even when already entered. For example,
                    // with provaID 5 and pilotoID 12 where 12 already takes part in prova 5, the
                    // first part skips 12 and the second returns it. If 12 is also free, UNION
                    // drops the duplicate row.
                    cmd = new SqlCommand("SELECT P.[pessoaID], P.[nome], P.[bi], P.[contribuinte], P.[morada], P.[telefone], Pil.[numPiloto], Pil.[ultimaEquipa] FROM Piloto Pil,Pessoa P WHERE Pil.PessoaID = P.PessoaID and P.pessoaID NOT IN (select isnull(PilotoID,-1) from participacaoprova where ProvaID = @provaID) union (SELECT P.[pessoaID], P.[nome], P.[bi], P.[contribuinte], P.[morada], P.[telefone], Pil.[numPiloto], Pil.[ultimaEquipa] FROM Piloto Pil,Pessoa P where Pil.PessoaID = P.PessoaID and Pil.PessoaID = @pessoaID)", conn);
                    cmd.Parameters.AddWithValue("@provaID", provaID);
                    cmd.Parameters.AddWithValue("@pessoaID", pilotoID);
                }

                SqlDataReader startDR = cmd.ExecuteReader();
                TELNELIO.Utils.SmartDataReader dr = new TELNELIO.Utils.SmartDataReader(startDR);
                // Rows are mapped exactly as in GetAllObjects; when no pilot qualifies, the list
                // comes back empty rather than null.
                while (dr.Read())
                {
                    IPiloto piloto = new Piloto();
                    piloto.PK_ID = dr.GetInt32(0);
                    piloto.Nome = dr.GetString(1);
                    piloto.BI = dr.GetString(2);
                    piloto.Contribuinte = dr.GetString(3);
                    piloto.Morada = dr.GetString(4);
                    piloto.Telefone = dr.GetString(5);
                    piloto.NumeroPiloto = dr.GetString(6);
                    piloto.UltimaEquipa = dr.GetString(7);

                    pPilotoArray.Add(piloto);
                }
                log.DebugFormat("Returning {0} Pilotos", pPilotoArray.Count);
            }
            catch (SqlException e)
            {
                throw new DBMessage(e.Number);
            }
            catch (Exception e)
            {
                log.Error(e);

                throw;
            }
            finally
            {
                if ((conn != null) && (conn.State == ConnectionState.Open)) 
                { 
                    conn.Close(); 
                }
            }
            return pPilotoArray;
        }

        #endregion		
    }
}
