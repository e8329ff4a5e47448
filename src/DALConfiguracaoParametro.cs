/*
 * Persists and reads rows of the ConfiguracaoParametro table, where a row is identified by
 * ListaID, ComandoID, ProtocoloID and ParametroID together. The IConfiguracaoParametro given to
 * the constructor supplies every value that Insert, Update and Delete send to their stored
 * procedures, and each of these requires the procedure's return value to be exactly 1. The three
 * read methods ignore that object and build new ones from parameterised SELECT queries. Every
 * method takes the connection from DALConnectionManager, opens it if it is not already open, and
 * closes it in a finally block. A SqlException raised by a command is replaced by a DBMessage that
 * carries only the SQL error number.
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
	/// An instance writes only the object passed to its constructor, because the field is private
	/// and set nowhere else, so writing a different record needs a new instance.
	/// </summary>
	public class DALConfiguracaoParametro: IDALConfiguracaoParametro, IDALStructure 
	{
		#region Variaveis
		
		/// <summary>
		/// Source of every parameter value sent by Insert, Update and Delete; it is never
		/// reassigned after construction, and the read methods do not use it.
		/// </summary>
		private IConfiguracaoParametro configuracaoParametro;
		/// <summary>
		/// Logger taken from SRLogManager, used only for debug tracing of each method's start and
		/// outcome.
		/// </summary>
		private ISRLog log;
		#endregion
		#region Constructors

		/// <summary>
		/// Inicialização das variáveis
		/// </summary>
		/// <param name="confParametro"></param>
		public DALConfiguracaoParametro(IConfiguracaoParametro confParametro)
		{
			log = SRLogManager.GetCommonLogger();
			log.Debug("Creating object DALConfiguracaoParametro");
			// Stored as given, with no null check; a null object fails only later, with a
			// NullReferenceException when a write method reads its properties.
			configuracaoParametro = confParametro;
		}
		#endregion
		#region IDALStructure Members

        /// <summary>
        /// Inserir um elemento em BD
        /// </summary>
        /// 
		public void Insert()
		{
			log.Debug("Initializing ConfiguracaoParametro insert method");
			// Starts as null so the finally block can tell whether a connection was ever obtained
			// before it tries to close one.
			SqlConnection connection = null;
			
			try
			{
				#region Connection
				//The connection instance is retrieved
				try
				{
					// Any failure while getting or opening the connection, including a
					// SqlException from Open, is wrapped in CannotConnectException here, so it
					// never reaches the outer SqlException handler that produces DBMessage.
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
				// This is the name of a stored procedure, not SQL text; it runs as a procedure
				// only because CommandType is set to StoredProcedure before execution.
				String insertString = "[dbo].[InserirConfiguracaoParametro]";
				SqlCommand command = new SqlCommand(insertString, connection);
				// Each key and the value go through DBNullValidator, so a sentinel such as
				// Int32.MinValue in an int property, or a null string, is sent as SQL NULL rather
				// than as that value.
				command.Parameters.AddWithValue("@ListaID", DBNullValidator.DBNull(configuracaoParametro.ListaID));
				command.Parameters.AddWithValue("@ComandoID", DBNullValidator.DBNull(configuracaoParametro.ComandoID));
				command.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(configuracaoParametro.ProtocoloID));
				command.Parameters.AddWithValue("@ParametroID", DBNullValidator.DBNull(configuracaoParametro.ParametroID));
				command.Parameters.AddWithValue("@Valor", DBNullValidator.DBNull(configuracaoParametro.Valor));
				// Captures the procedure's RETURN value, which is how the procedure reports
				// success; it is not the row count that ExecuteNonQuery returns.
				command.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
				command.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;
		
				command.CommandType = System.Data.CommandType.StoredProcedure;
				command.ExecuteNonQuery();
				int retValue = (int) command.Parameters["@retValue"].Value;
				// Only exactly 1 counts as success; a return of 0, for example, raises
				// NotInsertedException after the command has already run, and the finally block
				// still closes the connection.
				if (retValue != 1)
				{
					throw new NotInsertedException("ConfiguracaoParametro");
				}
				log.Debug("ConfiguracaoParametro insertion succeded");
				#endregion
			}
			catch (SqlException sqlE)
			{
				// Any database error raised while the command runs becomes a DBMessage built from
				// sqlE.Number alone, so only the SQL error number is kept.
				throw new DBMessage(sqlE.Number);
			}
			catch (Exception)
			{
				// CannotConnectException, NotInsertedException and any other non-SQL error pass
				// through unchanged, and the finally block runs as they propagate.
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
            log.Debug("Initializing ConfiguracaoParametro erasing method ");
            // Delete follows the same sequence as Insert: connect, execute the procedure, check
            // the return value, then close in finally.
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
                // The procedure receives only the four key columns and no Valor, so the row is
                // chosen by its key alone.
                String insertString = "[dbo].[ApagarConfiguracaoParametro]";
                SqlCommand command = new SqlCommand(insertString, connection);
                command.Parameters.AddWithValue("@ListaID", DBNullValidator.DBNull(configuracaoParametro.ListaID));
                command.Parameters.AddWithValue("@ComandoID", DBNullValidator.DBNull(configuracaoParametro.ComandoID));
                command.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(configuracaoParametro.ProtocoloID));
                command.Parameters.AddWithValue("@ParametroID", DBNullValidator.DBNull(configuracaoParametro.ParametroID));
                command.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                command.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.ExecuteNonQuery();
                int retValue = -1;
                retValue = (int)command.Parameters["@retValue"].Value;
                // Any return other than 1, for example 0, raises NotDeletedException.
                if (retValue != 1)
                {
                    throw new NotDeletedException("ConfiguracaoParametro");
                }
                log.Debug("ConfiguracaoParametro deletion succeded");
                #endregion
            }
            catch (SqlException sqlE)
            {
                // As in Insert, only the SQL error number is carried into DBMessage.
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
            log.Debug("Initializing ConfiguracaoParametro insert method");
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
                // Sends the same five values as Insert: the four key fields alongside Valor. The
                // procedure's return value alone decides whether the update succeeded.
                String insertString = "[dbo].[ActualizarConfiguracaoParametro]";
                SqlCommand command = new SqlCommand(insertString, connection);
                command.Parameters.AddWithValue("@ListaID", DBNullValidator.DBNull(configuracaoParametro.ListaID));
                command.Parameters.AddWithValue("@ComandoID", DBNullValidator.DBNull(configuracaoParametro.ComandoID));
                command.Parameters.AddWithValue("@ProtocoloID", DBNullValidator.DBNull(configuracaoParametro.ProtocoloID));
                command.Parameters.AddWithValue("@ParametroID", DBNullValidator.DBNull(configuracaoParametro.ParametroID));
                command.Parameters.AddWithValue("@Valor", DBNullValidator.DBNull(configuracaoParametro.Valor));
                command.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                command.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;

                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.ExecuteNonQuery();
                // Success again requires a return value of exactly 1; any other value throws after
                // the procedure has already run.
                int retValue = (int)command.Parameters["@retValue"].Value;
                if (retValue != 1)
                {
                    throw new NotInsertedException("ConfiguracaoParametro");
                }
                log.Debug("ConfiguracaoParametro update succeded");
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
            log.Debug("Initializing ConfiguracaoParametro GetAllObjects method");
            SqlConnection connection = null;
            // Created before the try, so a table with no rows gives an empty list, never null.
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
                // The reads below use ordinals 0 to 4, so reordering these columns would change
                // which property each value is assigned to.
                String selectString = @"SELECT listaID, comandoID, protocoloID, parametroID, valor FROM [ConfiguracaoParametro]";
                SqlCommand command = new SqlCommand(selectString, connection);
                SqlDataReader reader = command.ExecuteReader();
                //Secure the reader over DbNull values
                SmartDataReader wellSafeReader = new SmartDataReader(reader);
                // A new ConfiguracaoParametro is built for each row and added in the order the
                // query returns rows; the query has no ORDER BY.
                while (wellSafeReader.Read())
                {
                    IConfiguracaoParametro confParametro = new ConfiguracaoParametro();
                	confParametro.ListaID = wellSafeReader.GetInt32(0);
					confParametro.ComandoID = wellSafeReader.GetInt32(1);
					confParametro.ProtocoloID = wellSafeReader.GetInt32(2);
					confParametro.ParametroID = wellSafeReader.GetInt32(3);
					confParametro.Valor = wellSafeReader.GetString(4);
                    //Add members to the ArrayList
                    newArray.Add(confParametro);
                }
                log.DebugFormat("Returning {0} ConfiguracaoParametro", newArray.Count);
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
        /// Retorna os elementos de um comando, protocolo e lista presentes em BD
        /// </summary>
        /// 

        public ArrayList GetConfiguracaoParametrosByComandoID(int ComandoID, int ProtocoloID, int ListaID)
        {
            log.Debug("Initializing ConfiguracaoParametro GetConfiguracaoParametrosByComandoID method");
            SqlConnection connection = null;
            // Returns an empty list when no row matches all three ids. ParametroID is not
            // filtered, so there is one entry for each matching row, whatever its ParametroID.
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
                // The arguments are bound as @CID, @PID and @LID exactly as given, without
                // DBNullValidator, so Int32.MinValue is compared as a number and is not turned
                // into NULL.
                String selectString = @"SELECT listaID, comandoID, protocoloID, parametroID, valor FROM [ConfiguracaoParametro] WHERE ComandoID = @CID AND ProtocoloID = @PID AND ListaID = @LID";
                SqlCommand command = new SqlCommand(selectString, connection);
                command.Parameters.AddWithValue("@CID", ComandoID);
                command.Parameters.AddWithValue("@PID", ProtocoloID);
                command.Parameters.AddWithValue("@LID", ListaID);

                SqlDataReader reader = command.ExecuteReader();
                //Secure the reader over DbNull values
                SmartDataReader wellSafeReader = new SmartDataReader(reader);
                // Uses the same ordinal-to-property mapping as GetAllObjects.
                while (wellSafeReader.Read())
                {
                    IConfiguracaoParametro confParametro = new ConfiguracaoParametro();
                    confParametro.ListaID = wellSafeReader.GetInt32(0);
                    confParametro.ComandoID = wellSafeReader.GetInt32(1);
                    confParametro.ProtocoloID = wellSafeReader.GetInt32(2);
                    confParametro.ParametroID = wellSafeReader.GetInt32(3);
                    confParametro.Valor = wellSafeReader.GetString(4);
                    //Add members to the ArrayList
                    newArray.Add(confParametro);
                }
                log.DebugFormat("Returning {0} ConfiguracaoParametro", newArray.Count);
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
        public IConfiguracaoParametro GetConfiguracaoParametroByID(int ListaID, int ComandoID, int ProtocoloID, int ParametroID)
        {
            log.Debug("Initializing ConfiguracaoParametro GetConfiguracaoParametroByID method");
            SqlConnection connection = null;
            // Stays null when no row matches, and in that case null is what the method returns.
            IConfiguracaoParametro confParametro = null;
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
                // All four key columns are matched, so this lookup is aimed at a single row; only
                // the first row read is used.
                String selectString = @"SELECT listaID, comandoID, protocoloID, parametroID, valor FROM [ConfiguracaoParametro] WHERE ComandoID = @CID AND ProtocoloID = @PID AND ListaID = @LID AND ParametroID = @PAID";
                SqlCommand command = new SqlCommand(selectString, connection);
                command.Parameters.AddWithValue("@CID", ComandoID);
                command.Parameters.AddWithValue("@PID", ProtocoloID);
                command.Parameters.AddWithValue("@LID", ListaID);
                command.Parameters.AddWithValue("@PAID", ParametroID);
                SqlDataReader reader = command.ExecuteReader();
                //Secure the reader over DbNull values
                SmartDataReader wellSafeReader = new SmartDataReader(reader);
                // Uses if rather than while, so at most one row is read.
                if (wellSafeReader.Read())
                {
                    confParametro = new ConfiguracaoParametro();
                    confParametro.ListaID = wellSafeReader.GetInt32(0);
                    confParametro.ComandoID = wellSafeReader.GetInt32(1);
                    confParametro.ProtocoloID = wellSafeReader.GetInt32(2);
                    confParametro.ParametroID = wellSafeReader.GetInt32(3);
                    confParametro.Valor = wellSafeReader.GetString(4);
                }
                // This check only chooses which debug message is written; when a row was found,
                // its Valor is logged.
                if (confParametro != null)
                {
                    log.DebugFormat("Returning ConfiguracaoParametro {0}", confParametro.Valor);
                }
                else
                {
                    log.Debug("Returning ConfiguracaoParametro"); 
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
            // Returned after the finally block has closed the connection; callers must expect null
            // when the key is not found.
            return confParametro;
        }

		#endregion
    }
}
