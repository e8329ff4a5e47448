using System;
using System.Data;
using System.Data.SqlClient;
using SRODL.Exceptions.DAL;
using SRODL.Interfaces;
using TELNELIO.ConnectionHelper;
using TELNELIO.Utils;

using SafetyRally.Logger;

using SRODL.ClassDefinition;

namespace TELNELIO.Utils
{
	/// <summary>
	/// Looks up localized error texts from the MensagemErro table by error code and nationality.
	/// </summary>
	public class MensagemErro : IDALMensagemErro
	{
		private ISRLog log;

		/// <summary>
		/// The logger is supplied by the caller rather than taken from SRLogManager, unlike the
		/// other data access classes.
		/// </summary>
		public MensagemErro(ISRLog log)
		{
			this.log = log;
		}

		/// <summary>
		/// Get the textual description for a included error code
		/// </summary>
		/// <param name="errorCode">the error code that will be used to do the DB lookup</param>
		/// <param name="nacionalityID">the nationality of the message</param>
		/// <exception cref="SRODL.Exceptions.DAL.CannotConnectException">Exception thrown id the connection with the DB can't be established</exception>
		/// <exception cref="SRODL.Exceptions.DAL.ErrorCodeMessageNotFoundException">Exception thrown if the error code message isn't found</exception>
		/// <returns></returns>
		public string ObterDescricaoErro(int errorCode, int nacionalityID)
		{
			log.DebugFormat("Obtaining Error message for code {0}/{1}", errorCode, nacionalityID);
			
			SqlConnection connection = null;
			string desc = "";
			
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
				String selectString = "SELECT [mensagem] FROM [MensagemErro] WHERE [erroID] = @ErroID and [NacionalidadeID] = @nacionalityID";
				SqlCommand command = new SqlCommand(selectString, connection);
				
				command.Parameters.AddWithValue("@ErroID", DBNullValidator.DBNull(errorCode));
				command.Parameters.AddWithValue("@nacionalityID", DBNullValidator.DBNull(nacionalityID));
		
				//Cast the result to the appropriate type
				desc = (string)command.ExecuteScalar();
				// ExecuteScalar returns null when no row matches; a NULL column comes back as
				// DBNull, and the cast above then throws InvalidCastException.
				if(desc == null)
				{
					throw new ErrorCodeMessageNotFoundException("N.D.");
				}
				log.DebugFormat("String obtained {0}", desc);
				#endregion
			}
			catch (SqlException sqlE)
			{
				// A SQL failure is reported as a missing message, using the server message text.
				throw new ErrorCodeMessageNotFoundException(sqlE.Message);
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
			return desc;
		}
	}
}
