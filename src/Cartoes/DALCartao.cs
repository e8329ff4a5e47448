/*
 * Saves SIM card records from an ICartaoSIM and reads them back. Writes go through stored
 * procedures and reads through plain SELECTs. Insert, Update and Delete act on the card given to
 * the constructor, while InserirGama, GetAllObjects and GetCartaoByID work only from their own
 * arguments. Every method follows one shape: take the connection from DALConnectionManager, open
 * it if it is not open, run one command, then close it in finally. Connection failures surface as
 * CannotConnectException and SQL errors as DBMessage with the server error number. A procedure
 * return value other than 1 raises a NotInserted, NotDeleted or NotUpdated exception.
 */
namespace TELNELIO.Cartoes {
    using SRODL.ClassDefinition.Cartoes;
    using SRODL.Interfaces.Cartoes;
    using SRODL.Interfaces;
    using SRODL.Exceptions.DAL;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using TELNELIO.ConnectionHelper;
    using TELNELIO.Utils;
    using System;
    using System.Collections;
    using SafetyRally.Logger;

    public class DALCartao : IDALCartao, IDALStructure {
		/// <summary>
		/// The card that Insert, Update and Delete write. It is assigned only in the constructor,
		/// so one instance always works on the same card object, though that object's properties
		/// may change between calls.
		/// </summary>
		private ICartaoSIM card;
        ISRLog log;

		public DALCartao(ICartaoSIM card) {
            this.log = SRLogManager.GetCommonLogger();
            log.Debug("Creating object DALCartao");
            this.card = card;
		}

		/// <summary>
		/// Calls [dbo].[InserirCartao] with the card's number, name, PIN, PIN flag and status. Only
		/// a procedure return value of exactly 1 counts as success; 0, -1 or any other value raises
		/// NotInsertedException. PK_ID is only logged here and is not read back from the database.
		/// </summary>
		public void Insert() {
            log.DebugFormat("Initializing Simcard insert method [{0}]", card.Numero);
			SqlConnection connection = null;
			try {
				try {
					try {
						// Open is skipped when the connection is already open. Any exception in
						// this block is wrapped in CannotConnectException, including a
						// SqlException from Open, so it never becomes a DBMessage.
						connection = DALConnectionManager.GetInstance().Connection;
						if (connection.State != ConnectionState.Open) {
							connection.Open();
						}
                        log.Debug("Database Connection established");
					} catch (Exception ex) {
						throw new CannotConnectException(ex);
					}

					string query = "[dbo].[InserirCartao]";
					SqlCommand command = new SqlCommand(query, connection);
                    command.Parameters.AddWithValue("@numero",
                        DBNullValidator.DBNull(card.Numero));
                    command.Parameters.AddWithValue("@designacao",
                        DBNullValidator.DBNull(card.Nome));
                    // When HasPin is false the PIN is sent as NULL even if card.Pin holds a value,
                    // while @temPin still carries false.
                    if (card.HasPin) {
                        command.Parameters.AddWithValue("@pin",
                            DBNullValidator.DBNull(card.Pin));
                    } else {
                        command.Parameters.AddWithValue("@pin",
                            DBNull.Value);
                    }
                    command.Parameters.AddWithValue("@temPin",
                        DBNullValidator.DBNull(card.HasPin));
                    command.Parameters.AddWithValue("@estadoCartaoID",
                        DBNullValidator.DBNull(card.StatusID));
					// The ReturnValue parameter receives the procedure's RETURN code only once
					// ExecuteNonQuery has run.
					command.Parameters.Add("@retValue", SqlDbType.Int);
					command.Parameters["@retValue"].Direction = 
						ParameterDirection.ReturnValue;
					command.CommandType = CommandType.StoredProcedure;

					command.ExecuteNonQuery();
					Int32 retValue = -1;
					retValue = (Int32)command.Parameters["@retValue"].Value;
					if(retValue != 1) {
                        throw new NotInsertedException("Cartão");
					}
                    log.DebugFormat("Simcard[{0}] ID[{1}] insertion succeded", card.Numero , card.PK_ID);
				} catch (SqlException ex) {
					throw new DBMessage(ex.Number);
				} catch {
					throw;
				}
			} finally {
				// Runs on success and failure alike and closes only a connection that is open, so
				// a connection that never opened is left as it is.
				if(connection != null && connection.State == ConnectionState.Open) {
					connection.Close();
				}
			}
		}

		/// <summary>
		/// Deletes by card.PK_ID through [dbo].[ApagarCartao]; the number is used only in the log.
		/// Any return value other than 1, for example 0, raises NotDeletedException.
		/// </summary>
		public void Delete() {
            log.DebugFormat("Initializing Simcard erasing method [{0}]", card.Numero);
			SqlConnection connection = null;
			try {
				try {
					try {
						connection = DALConnectionManager.GetInstance().Connection;
						if (connection.State != ConnectionState.Open) {
							connection.Open();
						}
					} catch (Exception ex) {
						throw new CannotConnectException(ex);
					}
					string query = "[dbo].[ApagarCartao]";
					SqlCommand command = new SqlCommand(query, connection);
                    command.Parameters.AddWithValue("@ID",
                        DBNullValidator.DBNull(card.PK_ID));
					command.Parameters.Add("@retValue", SqlDbType.Int);
					command.Parameters["@retValue"].Direction = 
						ParameterDirection.ReturnValue;
					command.CommandType = CommandType.StoredProcedure;
					command.ExecuteNonQuery();
					Int32 retValue = -1;
					retValue = (Int32)command.Parameters["@retValue"].Value;
					if(retValue != 1) {
                        throw new NotDeletedException("Cartão");
					}
                    log.DebugFormat("Simcard deletion succeded [{0}]", card.Numero);
				} catch (SqlException ex) {
					throw new DBMessage(ex.Number);
				} catch {
					throw;
				}
			} finally {
				if(connection != null && connection.State == ConnectionState.Open) {
					connection.Close();
				}
			}
		}

		public void Update() {
			log.DebugFormat("initializing Simcard update method [{0}]",card.Numero);
			SqlConnection connection = null;
			try {
				try {
					try {
						connection = DALConnectionManager.GetInstance().Connection;
						if (connection.State != ConnectionState.Open) {
							connection.Open();
						}
					} catch (Exception ex) {
						throw new CannotConnectException(ex);
					}

					string query = "[dbo].[ActualizarCartao]";
					SqlCommand command = new SqlCommand(query, connection);
                    command.Parameters.AddWithValue("@id",
                        DBNullValidator.DBNull(card.PK_ID));
                    command.Parameters.AddWithValue("@numero",
                        DBNullValidator.DBNull(card.Numero));
                    command.Parameters.AddWithValue("@designacao",
                        DBNullValidator.DBNull(card.Nome));
                    if (card.HasPin) {
                        command.Parameters.AddWithValue("@pin",
                            DBNullValidator.DBNull(card.Pin));
                    } else {
                        command.Parameters.AddWithValue("@pin",
                            DBNull.Value);
                    }
                    command.Parameters.AddWithValue("@temPin",
                        DBNullValidator.DBNull(card.HasPin));
                    command.Parameters.AddWithValue("@estadoCartaoID",
                        DBNullValidator.DBNull(card.StatusID));
					command.Parameters.Add("@retValue", SqlDbType.Int);
					command.Parameters["@retValue"].Direction = 
						ParameterDirection.ReturnValue;
					command.CommandType = CommandType.StoredProcedure;
					command.ExecuteNonQuery();
					Int32 retValue = -1;
					retValue = (Int32)command.Parameters["@retValue"].Value;
					if(retValue != 1) {
                        throw new NotUpdatedException("Cartão");
					}
                    log.DebugFormat("Simcard update succeded [{0}]",card.Numero);
				} catch (SqlException ex) {
					throw new DBMessage(ex.Number);
				} catch {
					throw;
				}
			} finally {
				if(connection != null && connection.State == ConnectionState.Open) {
					connection.Close();
				}
			}
		}

		/// <summary>
		/// Builds one new CartaoSIM for each row of [Cartao], in reader order, and returns an empty
		/// list rather than null when there are no rows. Fields are read by ordinal from SELECT *,
		/// so the method depends on the table's column order: 0 id, 1 number, 2 name, 3 PIN, 4 PIN
		/// flag, 5 status.
		/// </summary>
		public ArrayList GetAllObjects() {
            log.Debug("Initializing Simcard GetAllObjects method");
			SqlConnection connection = null;
			ArrayList cardList = new ArrayList();
			try {
				try {
					try {
						connection = DALConnectionManager.GetInstance().Connection;
						if (connection.State != ConnectionState.Open) {
							connection.Open();
						}
					} catch (Exception ex) {
						throw new CannotConnectException(ex);
					}
                    SqlCommand com = new SqlCommand(
                    "SELECT * FROM [Cartao]",
                    connection);

					//Execute the query
					SqlDataReader reader = com.ExecuteReader();
					SmartDataReader dataReader = new SmartDataReader(reader);
					while (dataReader.Read()) {
                        ICartaoSIM sim =
                            new CartaoSIM();
                        sim.PK_ID = dataReader.GetInt32(0);
                        sim.Numero = dataReader.GetString(1);
                        sim.Nome = dataReader.GetString(2);
                        sim.HasPin = dataReader.GetBoolean(4);
                        // The PIN column is text, so leading zeros are kept: 0123 comes back as "0123".
                        sim.Pin = dataReader.GetString(3);
                        sim.StatusID = dataReader.GetInt32(5);
                        cardList.Add(sim);
					}
                    log.Debug(String.Format(
                        "Returning {0} Simcards",
                        cardList.Count));
				} catch (SqlException ex) {
					throw new DBMessage(ex.Number);
				} catch {
					throw;
				}
			} finally {
				if(connection != null && connection.State == ConnectionState.Open) {
					connection.Close();
				}
			}
			return cardList;
		}

		/// <summary>
		/// Inserts a range of cards in one call to [dbo].[InserirGamaCartoes]. It passes the first
		/// number, how many cards to create, a name with its starting counter, the PIN settings and
		/// a status. It ignores the constructor's card.
		/// </summary>
		public void InserirGama(string numeroInicial, int numTotal, string nome, int nomeCounter, bool hasPin, string pin, int estado) {
            this.log.Debug("Initializing Simcard InserirGama method");
			SqlConnection connection = null;
			try {
				try {
					try {
						connection = DALConnectionManager.GetInstance().Connection;
						if (connection.State != ConnectionState.Open) {
							connection.Open();
						}
					} catch (Exception ex) {
						throw new CannotConnectException(ex);
					}
                    SqlCommand command = new SqlCommand("[dbo].[InserirGamaCartoes]", connection);
                    command.CommandType = CommandType.StoredProcedure;

                    // This parameter is added before the inputs and made Output further down.
                    // Stored procedure parameters bind by name, so its position in the collection
                    // does not matter.
                    command.Parameters.Add("@totalInseridos", SqlDbType.Int);
                    command.Parameters.Add(
                        new SqlParameter("@numInicial",DBNullValidator.DBNull(numeroInicial)));
                    command.Parameters.Add(
                        new SqlParameter("@numTotal", DBNullValidator.DBNull(numTotal)));
                    command.Parameters.Add(
                        new SqlParameter("@nome", DBNullValidator.DBNull(nome)));
                    command.Parameters.Add(
                        new SqlParameter("@numInicialNome", DBNullValidator.DBNull(nomeCounter)));
                    command.Parameters.Add(
                        new SqlParameter("@temPin", DBNullValidator.DBNull(hasPin)));
                    command.Parameters.Add(
                        new SqlParameter("@pin", DBNullValidator.DBNull(pin)));
                    command.Parameters.Add(
                        new SqlParameter("@estado", DBNullValidator.DBNull(estado)));
                    command.Parameters["@totalInseridos"].Direction = ParameterDirection.Output;

                    command.Parameters.Add("@retValue", SqlDbType.Int);
                    command.Parameters["@retValue"].Direction = 
						ParameterDirection.ReturnValue;

					command.ExecuteNonQuery();
                    Int32 retValue = -1;
                    Int32 totalInseridos = -1;
					retValue = (Int32)command.Parameters["@retValue"].Value;
                    // The value is unboxed straight to Int32, so a NULL output would throw
                    // InvalidCastException, which the bare catch rethrows.
                    totalInseridos = (Int32)command.Parameters["@totalInseridos"].Value;
                    // A short count is only logged as a warning. With numTotal 50 and 48 inserted,
                    // the log reads "Simcards inserted 48 from a total 50", and the method still
                    // succeeds if the return value is 1.
                    if (totalInseridos == numTotal) {
                        this.log.DebugFormat("Simcards inserted {0}", totalInseridos);
                    } else {
                        this.log.WarnFormat("Simcards inserted {0} from a total {1}", totalInseridos, numTotal);
                    }
					// The count is logged before this check, so a failed range still records how
					// many cards were reported inserted.
					if(retValue != 1) {
                        throw new NotInsertedException("Card Range");
					}
				} catch (SqlException ex) {
					throw new DBMessage(ex.Number);
				} catch {
					throw;
				}
			} finally {
				if(connection != null && connection.State == ConnectionState.Open) {
					connection.Close();
				}
			}
        }
        
        /// <summary>
        /// Looks up one card by cartaoID with a parameterised query and reads only the first row.
        /// When nothing matches it still returns a new, unfilled CartaoSIM rather than null, so
        /// callers must inspect the fields. The local card hides the card field, which this method
        /// does not touch.
        /// </summary>
        public ICartaoSIM GetCartaoByID(int ID) {
            this.log.DebugFormat("Initializing Simcard GetCartoesByID method ID {0}", ID);
            SqlConnection connection = null;
            ICartaoSIM card = new CartaoSIM();
            try {
                try {
                    try {
                        connection = DALConnectionManager.GetInstance().Connection;
                        if (connection.State != ConnectionState.Open) {
                            connection.Open();
                        }
                    } catch (Exception ex) {
                        throw new CannotConnectException(ex);
                    }
                    SqlCommand com = new SqlCommand(
                    "SELECT * FROM cartao WHERE [cartaoID] = @ID",
                    connection);
                    com.Parameters.AddWithValue("@ID",
                        DBNullValidator.DBNull(ID));
                    //Execute the query
                    SqlDataReader reader = com.ExecuteReader();
                    SmartDataReader dataReader = new SmartDataReader(reader);
                    if (dataReader.Read()) {
                        card.PK_ID = dataReader.GetInt32(0);
                        card.Numero = dataReader.GetString(1);
                        card.Nome = dataReader.GetString(2);                      
                        card.HasPin = dataReader.GetBoolean(4);
                        // The PIN is read as text, as in GetAllObjects.
                        card.Pin = dataReader.GetString(3);
                        card.StatusID = dataReader.GetInt32(5);
                        this.log.Debug(String.Format("Simcard found ID {0}", card.PK_ID));
                    }
                } catch (SqlException ex) {
                    throw new DBMessage(ex.Number);
                } catch {
                    throw;
                }
            } finally {
                if (connection != null && connection.State == ConnectionState.Open) {
                    connection.Close();
                }
            }
            return card;
        }


	}
}
