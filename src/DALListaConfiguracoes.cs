/*
 * Persists and reads rows of the ListaConfiguracoes table, where a row is identified by ListaID
 * together with ProtocoloID and also carries GrupoOperadorID and Nome. The IListaConfiguracoes
 * passed to the constructor supplies the values for Insert, Update and Delete, which call stored
 * procedures and accept only a return value of 1. The three read methods run parameterised SELECT
 * statements and build new objects instead. Each method gets the connection from
 * DALConnectionManager, opens it if needed and closes it in finally. SqlExceptions raised by
 * commands become DBMessage with the SQL error number, while connection failures become
 * CannotConnectException.
 */
using System;
using System.Collections;

using System.Text;
using System.Data.SqlClient;

using SafetyRally.Logger;

using TELNELIO.Utils;
using TELNELIO.ConnectionHelper;

using SRODL.ClassDefinition;
using SRODL.Interfaces;
using SRODL.Exceptions;
using SRODL.Exceptions.DAL;
namespace TELNELIO
{
	/// <summary>
	/// Each instance writes only the object given to its constructor; the lookup methods return new
	/// objects and leave that field alone.
	/// </summary>
	public class DALListaConfiguracoes: IDALListaConfiguracoes, IDALStructure 
	{
		#region Variaveis
		/// <summary>
		/// Only Insert, Delete and Update read this field, and it is never reassigned after
		/// construction.
		/// </summary>
		private IListaConfiguracoes listaConf;
		/// <summary>
		/// Logger from SRLogManager, used only for debug tracing.
		/// </summary>
		private ISRLog log;
		#endregion
		#region Constructors

		/// <summary>
		/// Inicialização das variáveis
		/// </summary>
		/// <param name="lstConf"></param>
		public DALListaConfiguracoes(IListaConfiguracoes lstConf)
		{
			log = SRLogManager.GetCommonLogger();
			log.Debug("Creating object DALListaConfiguracoes");
			// Kept without a null check; a null object surfaces as a NullReferenceException when a
			// write method reads its properties.
			listaConf = lstConf;
		}
		#endregion
		#region IDALStructure Members

        /// <summary>
        /// Inserir um elemento em BD
        /// </summary>
        /// 
		public void Insert()
		{
			log.Debug("Initializing ListaConfiguracoes insert method");
			// Null until a connection is obtained, so the finally block closes a connection only
			// if one was actually obtained and is open.
			SqlConnection connection = null;
			
			try
			{
				#region Connection
				//The connection instance is retrieved
				try
				{
					// Failures while getting or opening the connection, SqlException included,
					// become CannotConnectException here rather than DBMessage.
					connection = DALConnectionManager.GetInstance().Connection;
					//If the connection state is closed, the connection is opened
					if (connection.State != System.Data.ConnectionState.Open)
					{
						connection.Open();
					}
					log.Debug("Database Connection established");
				}
				catch (Exception e)
				{
					throw new CannotConnectException(e);
				}
				#endregion
				
				#region Command
				// Executed as a stored procedure because CommandType is set to StoredProcedure
				// before the call.
				String insertString = "[dbo].[InserirListaConfiguracoes]";
				SqlCommand command = new SqlCommand(insertString, connection);

				// No ListaID is sent: the procedure receives only ProtocoloID, GrupoOperadorID and
				// Nome, and this method neither reads nor updates listaConf.ListaID. Each value
				// passes through DBNullValidator, so a null Nome or an int holding Int32.MinValue
				// becomes SQL NULL.
				command.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(listaConf.ProtocoloID));
				command.Parameters.AddWithValue("@GrupoOperadorID", DBNullValidator.DBNull(listaConf.GrupoOperadorID));
                command.Parameters.AddWithValue("@Nome", DBNullValidator.DBNull(listaConf.Nome));

				// Declared as a ReturnValue parameter so the procedure's RETURN status can be read
				// after ExecuteNonQuery.
				command.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
				command.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;
		
				command.CommandType = System.Data.CommandType.StoredProcedure;
				command.ExecuteNonQuery();
				int retValue = (int) command.Parameters["@retValue"].Value;
				// Success means exactly 1; any other value, for example 0, throws
				// NotInsertedException after the procedure has run.
				if (retValue != 1)
				{
					throw new NotInsertedException("ListaConfiguracoes");
				}
				log.Debug("ListaConfiguracoes insertion succeded");
				#endregion
			}
			catch (SqlException sqlE)
			{
				// Only the SQL error number is kept in the DBMessage that replaces the
				// SqlException.
				throw new DBMessage(sqlE.Number);
			}
			catch (Exception)
			{
				// Rethrows non-SQL errors such as CannotConnectException unchanged, after the
				// finally block runs.
				throw;
			}
			finally
			{
				//Close the connection
				if (connection != null && connection.State == System.Data.ConnectionState.Open)
					connection.Close();
			}
		}

        /// <summary>
        /// Apagar um elemento em BD
        /// </summary>
        /// 
        public void Delete()
        {
            log.Debug("Initializing ListaConfiguracoes erasing method ");
            SqlConnection connection = null;
            try
            {
                #region Connection
                //The connection instance is retrieved
                try
                {
                    connection = DALConnectionManager.GetInstance().Connection;
                    //If the connection state is closed, the connection is opened
                    if (connection.State != System.Data.ConnectionState.Open)
                    {
                        connection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                #endregion
                #region Command
                String insertString = "[dbo].[ApagarListaConfiguracoes]";
                SqlCommand command = new SqlCommand(insertString, connection);
                // Delete sends only the key pair ListaID and ProtocoloID; GrupoOperadorID and Nome
                // play no part in choosing the row.
                command.Parameters.AddWithValue("@ListaID", DBNullValidator.DBNull(listaConf.ListaID));
                command.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(listaConf.ProtocoloID));
                command.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                command.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.ExecuteNonQuery();
                int retValue = -1;
                retValue = (int)command.Parameters["@retValue"].Value;
                // Any return other than 1, for example 0, raises NotDeletedException; the
                // connection is still closed in finally.
                if (retValue != 1)
                {
                    throw new NotDeletedException("ListaConfiguracoes");
                }
                log.Debug("ListaConfiguracoes deletion succeded");
                #endregion
            }
            catch (SqlException sqlE)
            {
                throw new DBMessage(sqlE.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                //Close the connection
                if (connection != null && connection.State == System.Data.ConnectionState.Open)
                    connection.Close();
            }
        }

        /// <summary>
        /// Actualiza um elemento em BD
        /// </summary>
        /// 
        public void Update()
        {
            log.Debug("Initializing ListaConfiguracoes insert method");
            SqlConnection connection = null;

            try
            {
                #region Connection
                //The connection instance is retrieved
                try
                {
                    connection = DALConnectionManager.GetInstance().Connection;
                    //If the connection state is closed, the connection is opened
                    if (connection.State != System.Data.ConnectionState.Open)
                    {
                        connection.Open();
                    }
                    log.Debug("Database Connection established");
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                #endregion
                #region Command
                String insertString = "[dbo].[ActualizarListaConfiguracoes]";
                SqlCommand command = new SqlCommand(insertString, connection);
                // Update sends the key pair plus both data columns, each through DBNullValidator,
                // so a null Nome is written as SQL NULL.
                command.Parameters.AddWithValue("@ListaID", DBNullValidator.DBNull(listaConf.ListaID));
                command.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(listaConf.ProtocoloID));
                command.Parameters.AddWithValue("@GrupoOperadorID", DBNullValidator.DBNull(listaConf.GrupoOperadorID));
                command.Parameters.AddWithValue("@Nome", DBNullValidator.DBNull(listaConf.Nome));

                command.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                command.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;

                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.ExecuteNonQuery();
                // As with the other write methods, only a return of exactly 1 passes; anything
                // else throws after the procedure has already run.
                int retValue = (int)command.Parameters["@retValue"].Value;
                if (retValue != 1)
                {
                    throw new NotInsertedException("ListaConfiguracoes");
                }
                log.Debug("ListaConfiguracoes update succeded");
                #endregion
            }
            catch (SqlException sqlE)
            {
                throw new DBMessage(sqlE.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                //Close the connection
                if (connection != null && connection.State == System.Data.ConnectionState.Open)
                    connection.Close();
            }
        }

        /// <summary>
        /// Retorna todos os elementos presentes em BD
        /// </summary>
        /// 

        public ArrayList GetAllObjects()
        {
            log.Debug("Initializing ListaConfiguracoes GetAllObjects method");
            SqlConnection connection = null;
            // Created up front, so an empty table yields an empty list, not null.
            ArrayList newArray = new ArrayList();
            try
            {
                #region Connection
                //The connection instance is retrieved
                try
                {
                    connection = DALConnectionManager.GetInstance().Connection;
                    //If the connection state is closed, the connection is opened
                    if (connection.State != System.Data.ConnectionState.Open)
                    {
                        connection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                #endregion

                #region Command
                // The reads below use ordinals 0 to 3 in this column order, with Nome read as a
                // string at index 3; reordering these columns would misassign the values.
                String selectString = @"SELECT listaID, protocoloID, GrupoOperadorID, Nome FROM [ListaConfiguracoes]";
                SqlCommand command = new SqlCommand(selectString, connection);
                SqlDataReader reader = command.ExecuteReader();
                //Secure the reader over DbNull values
                SmartDataReader wellSafeReader = new SmartDataReader(reader);
                // A new ListaConfiguracoes is built for each row, and rows are added in the order
                // the query returns them, with no ORDER BY.
                while (wellSafeReader.Read())
                {
                    IListaConfiguracoes listaConfiguracoes = new ListaConfiguracoes();
                	listaConfiguracoes.ListaID = wellSafeReader.GetInt32(0);
					listaConfiguracoes.ProtocoloID = wellSafeReader.GetInt32(1);
					listaConfiguracoes.GrupoOperadorID = wellSafeReader.GetInt32(2);
                    listaConfiguracoes.Nome = wellSafeReader.GetString(3);
					//Add members to the ArrayList
                    newArray.Add(listaConfiguracoes);
                }
                log.DebugFormat("Returning {0} ListaConfiguracoes", newArray.Count);
                #endregion
            }
            catch (SqlException sqlE)
            {
                throw new DBMessage(sqlE.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                //Close the connection
                if (connection != null && connection.State == System.Data.ConnectionState.Open)
                    connection.Close();
            }
            //Return ArrayList
            return newArray;
        }

        /// <summary>
        /// Devolve um objecto em BD
        /// </summary>
        /// <returns></returns>
        /// 
        public IListaConfiguracoes GetListaConfiguracoesByID(int ListaID, int ProtocoloID)
        {
            log.Debug("Initializing ListaConfiguracoes GetListaConfiguracoesByID method");
            SqlConnection connection = null;
            // Remains null if no row matches, which is then the return value.
            IListaConfiguracoes listaConfiguracoes = null;
            try
            {
                #region Connection
                //The connection instance is retrieved
                try
                {
                    connection = DALConnectionManager.GetInstance().Connection;
                    //If the connection state is closed, the connection is opened
                    if (connection.State != System.Data.ConnectionState.Open)
                    {
                        connection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                #endregion
                #region Command
                // Filters on the full key, ListaID and ProtocoloID, so at most one row is
                // expected.
                String selectString = @"SELECT listaID, protocoloID, GrupoOperadorID, Nome FROM [ListaConfiguracoes] WHERE ListaID = @Lista AND ProtocoloID = @Proto";
                SqlCommand command = new SqlCommand(selectString, connection);
                // The arguments are bound directly, not through DBNullValidator, so Int32.MinValue
                // is searched for as a number.
                command.Parameters.AddWithValue("@Lista", ListaID);
                command.Parameters.AddWithValue("@Proto", ProtocoloID);

                SqlDataReader reader = command.ExecuteReader();
                //Secure the reader over DbNull values
                SmartDataReader wellSafeReader = new SmartDataReader(reader);
                // Uses if rather than while, so only the first matching row is read.
                if (wellSafeReader.Read())
                {
                    listaConfiguracoes = new ListaConfiguracoes();
                    listaConfiguracoes.ListaID = wellSafeReader.GetInt32(0);
                    listaConfiguracoes.ProtocoloID = wellSafeReader.GetInt32(1);
                    listaConfiguracoes.GrupoOperadorID = wellSafeReader.GetInt32(2);
                    listaConfiguracoes.Nome = wellSafeReader.GetString(3);
                }
                // This branch only chooses the debug message; it does not change what is returned.
                if (listaConfiguracoes != null)
                {
                    log.DebugFormat("Returning ListaConfiguracoes object", listaConfiguracoes.Nome);
                }
                else
                {
                    log.Debug("ListaConfiguracoes object not found");
                }
                #endregion
            }
            catch (SqlException sqlE)
            {
                throw new DBMessage(sqlE.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                //Close the connection
                if (connection != null && connection.State == System.Data.ConnectionState.Open)
                    connection.Close();
            }
            // Null when no row has that ListaID and ProtocoloID pair; callers must check for it.
            return listaConfiguracoes;
        }

        /// <summary>
        /// Devolve os objectos de um grupo de operadores em BD
        /// </summary>
        /// <returns></returns>
        /// 
        public ArrayList GetListaConfiguracoesByOperadorID(int ProtocoloID, int GrupoOperadorID)
        {
            log.Debug("Initializing ListaConfiguracoes GetListaConfiguracoesByOperadorID method");
            SqlConnection connection = null;
            // Created before the query, so a filter that matches nothing returns an empty list,
            // never null.
            ArrayList newArray = new ArrayList();
            try
            {
                #region Connection
                //The connection instance is retrieved
                try
                {
                    connection = DALConnectionManager.GetInstance().Connection;
                    //If the connection state is closed, the connection is opened
                    if (connection.State != System.Data.ConnectionState.Open)
                    {
                        connection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }
                #endregion
                #region Command
                // Filters by ProtocoloID and GrupoOperadorID but not by ListaID, so several lists
                // can come back for one protocol and operator group.
                String selectString = @"SELECT listaID, protocoloID, GrupoOperadorID, Nome FROM [ListaConfiguracoes] where protocoloID = @ProtocoloID and GrupoOperadorID = @GrpID";
                SqlCommand command = new SqlCommand(selectString, connection);
                // Bound as given, without DBNullValidator, so no value is turned into NULL before
                // the comparison.
                command.Parameters.AddWithValue("@ProtocoloID", ProtocoloID);
                command.Parameters.AddWithValue("@GrpID", GrupoOperadorID);

                SqlDataReader reader = command.ExecuteReader();
                //Secure the reader over DbNull values
                SmartDataReader wellSafeReader = new SmartDataReader(reader);
                // Each row becomes a new ListaConfiguracoes filled by ordinal, in the same order
                // as the SELECT columns.
                while (wellSafeReader.Read())
                {
                    IListaConfiguracoes listaConfiguracoes = new ListaConfiguracoes();
                    listaConfiguracoes.ListaID = wellSafeReader.GetInt32(0);
                    listaConfiguracoes.ProtocoloID = wellSafeReader.GetInt32(1);
                    listaConfiguracoes.GrupoOperadorID = wellSafeReader.GetInt32(2);
                    listaConfiguracoes.Nome = wellSafeReader.GetString(3);
                    //Add members to the ArrayList
                    newArray.Add(listaConfiguracoes);
                }
                log.DebugFormat("Returning {0} ListaConfiguracoes", newArray.Count);
                #endregion
            }
            catch (SqlException sqlE)
            {
                throw new DBMessage(sqlE.Number);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                //Close the connection
                if (connection != null && connection.State == System.Data.ConnectionState.Open)
                    connection.Close();
            }
            //Return ArrayList
            return newArray;
        }
		#endregion
    }
}
