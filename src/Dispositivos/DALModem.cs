using System;
using System.Text;
using System.Collections;
using System.Data.SqlClient;
using SRODL.ClassDefinition.Dispositivos;
using SRODL.Interfaces.Dispositivos;
using TELNELIO.ConnectionHelper;
using SRODL.Exceptions.DAL;
using TELNELIO.Utils;
using SafetyRally.Logger;
using System.Collections.Generic;
using SRODL.ClassDefinition.Cartoes;
using SRODL.ClassDefinition.Provas;
using System.Data;

namespace TELNELIO.Dispositivos
{
    /// <summary>
    /// Camada de Acesso a Dados da tabela Modem
    /// </summary>
    public class DALModem : IDALModem, IDALStructure
    {
        /// <summary>
        /// This is the modem that Insert, Update, Delete and InsertWithCards work on; the query
        /// methods build new Modem objects and do not read it.
        /// </summary>
        private IModem modem = null;
        private ISRLog log;

        /// <summary>
        /// Construtor da Classe DALModem
        /// </summary>
        /// <param name="modem">Modem a gerir pela camada de acesso a dados</param>
        public DALModem(IModem modem)
        {
            log = SRLogManager.GetCommonLogger();
            log.Debug("Creating object DALModem");

            //Inicializar o modem interno
            this.modem = modem;
        }

        /// <summary>
        /// Insere um objecto Modem na Base de Dados
        /// </summary>
        public void Insert()
        {
            SqlConnection connection = null;
            try
            {
                try
                {
                    //Criar e Abrir ligação com a base de dados
                    connection = DALConnectionManager.GetInstance().Connection;   //Nova Libraria
                    // The connection comes from a shared manager and may already be open, so it is
                    // opened only when needed.
                    if (connection.State != ConnectionState.Open)
                    {
                        connection.Open();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure to get or open the connection is wrapped as
                    // CannotConnectException, so callers can tell connection errors apart from SQL
                    // errors.
                    throw new CannotConnectException(ex);
                }

                //---Criar um comando para invocar a stored procedure---
                SqlCommand cmd = new SqlCommand("[dbo].[InserirModem]", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                //Designacao
                cmd.Parameters.Add(new SqlParameter("@designacao", DBNullValidator.DBNull(modem.Designacao)));
                //Marca
                cmd.Parameters.Add(new SqlParameter("@marcaID", DBNullValidator.DBNull(modem.MarcaID)));
                //IMEI
                cmd.Parameters.Add(new SqlParameter("@imei", DBNullValidator.DBNull(modem.IMEI)));
                //Baudrate
                cmd.Parameters.Add(new SqlParameter("@baudrate", DBNullValidator.DBNull(modem.Baudrate)));
                //Handler
                cmd.Parameters.Add(new SqlParameter("@handler", DBNullValidator.DBNull(modem.Handler)));

                //Parametros Output
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                // The stored procedure's RETURN value is read through this parameter; 1 is taken
                // as success and any other value raises NotInsertedException.
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                //--- Executa a stored procedure que trata de inserir um Modem ---
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();

                //Validar resultado da operação
                int result = -1;
                // The return value is available only after ExecuteNonQuery has finished.
                result = (int)cmd.Parameters["@retValue"].Value;
                if (result != 1)
                {
                    throw new NotInsertedException("Modem");
                }

                log.Debug(string.Format("Modem insert stored procedure method result {0}", result));
            }
            catch (SqlException ex)
            {
                //Invocar excepção que regista a mensagem de erro respectiva
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                // Other exceptions, including NotInsertedException and CannotConnectException, are
                // rethrown unchanged with their stack kept.
                throw;//Lançar novamente a excepção para ser tratada pelo nivel superior
            }
            finally
            {
                //Fecha a ligação com a DB
                if ((connection != null) && (connection.State == ConnectionState.Open))
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Apaga um objecto Modem da Base de Dados
        /// </summary>
        public void Delete()
        {
            SqlConnection connection = null;
            try
            {
                try
                {
                    //Criar e Abrir ligação com a base de dados
                    connection = DALConnectionManager.GetInstance().Connection;   //Nova Libraria
                    if (connection.State != ConnectionState.Open)
                    {
                        connection.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                //---Criar um comando para invocar a stored procedure---
                SqlCommand cmd = new SqlCommand("dbo.ApagarModem", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                // Only PK_ID identifies the modem to delete; the other fields are ignored.
                cmd.Parameters.Add(new SqlParameter("@ID", DBNullValidator.DBNull(modem.PK_ID)));

                //Parametros Output
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                //--- Executa a stored procedure que trata de apagar um Modem ---
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();

                //Validar resultado da operação
                int result = -1;
                result = (int)cmd.Parameters["@retValue"].Value;
                // Any return value other than 1, such as when no modem with this ID exists, is
                // reported as NotDeletedException.
                if (result != 1)
                {
                    throw new NotDeletedException("Modem");
                }

                log.Debug(string.Format("Modem Delete Stored procedure result {0}", result));
            }
            catch (SqlException ex)
            {
                //Invocar excepção que regista a mensagem de erro respectiva
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;//Lançar novamente a excepção para ser tratada pelo nivel superior
            }
            finally
            {
                //Fecha a ligação com a DB
                if ((connection != null) && (connection.State == ConnectionState.Open))
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Actualiza um objecto Modem da Base de Dados
        /// </summary>
        public void Update()
        {
            SqlConnection connection = null;
            try
            {
                try
                {
                    //Criar e Abrir ligação com a base de dados
                    connection = DALConnectionManager.GetInstance().Connection;   //Nova Libraria
                    if (connection.State != ConnectionState.Open)
                    {
                        connection.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                //---Criar um comando para invocar a stored procedure---
                SqlCommand cmd = new SqlCommand("dbo.ActualizarModem", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                //ID
                cmd.Parameters.Add(new SqlParameter("@id", DBNullValidator.DBNull(modem.PK_ID)));
                //Designacao
                cmd.Parameters.Add(new SqlParameter("@designacao", DBNullValidator.DBNull(modem.Designacao)));
                //Marca
                cmd.Parameters.Add(new SqlParameter("@marcaID", DBNullValidator.DBNull(modem.MarcaID)));
                //Activo
                cmd.Parameters.Add(new SqlParameter("@activo", DBNullValidator.DBNull(modem.Activo)));
                //Porta COM
                cmd.Parameters.Add(new SqlParameter("@portaCOM", DBNullValidator.DBNull(modem.PortaCOM)));
                //IMEI
                cmd.Parameters.Add(new SqlParameter("@imei", DBNullValidator.DBNull(modem.IMEI)));
                //Baudrate
                cmd.Parameters.Add(new SqlParameter("@baudrate", DBNullValidator.DBNull(modem.Baudrate)));
                //Handler
                cmd.Parameters.Add(new SqlParameter("@handler", DBNullValidator.DBNull(modem.Handler)));
                //Parametros Output
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                //--- Executa a stored procedure que trata de actualizar o Modem ---
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();

                //Validar resultado da operação
                int result = -1;
                result = (int)cmd.Parameters["@retValue"].Value;
                // Any return value other than 1 is reported as NotUpdatedException.
                if (result != 1)
                {
                    throw new NotUpdatedException("Modem");
                }

                log.Debug(string.Format("Modem Update Stored Procedure method result {0}", result));
            }
            catch (SqlException ex)
            {
                //Invocar excepção que regista a mensagem de erro respectiva
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;//Lançar novamente a excepção para ser tratada pelo nivel superior
            }
            finally
            {
                //Fecha a ligação com a DB
                if ((connection != null) && (connection.State == ConnectionState.Open))
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Procura todos os objectos Modem da Base de Dados
        /// </summary>
        /// <returns>Lista de Objectos Modem existentes</returns>
        public ArrayList GetAllObjects()
        {
            SqlConnection connection = null;
            // The list is created before the query, so an empty table gives an empty list and
            // never null.
            ArrayList Modems = new ArrayList();

            try
            {
                try
                {
                    //Criar e Abrir ligação com a base de dados
                    connection = DALConnectionManager.GetInstance().Connection;   //Nova Libraria
                    if (connection.State != ConnectionState.Open)
                    {
                        connection.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                //---Criar um comando para executar a query de seleccao
                SqlCommand cmd = new SqlCommand("SELECT D.[dispositivoID], D.[designacao], D.[marcaID], D.[activo], M.[portaCOM], M.[imei], M.[baudrate], M.[handler] " +
                    "FROM [DispositivoComunicacao] D, [Modem] M WHERE D.dispositivoID = M.dispositivoID", connection);

                SqlDataReader reader = cmd.ExecuteReader();
                SmartDataReader sReader = new SmartDataReader(reader);

                //Ler todos os objectos retornados pela tabela Modem
                while (sReader.Read())
                {
                    //Instanciar um novo objecto da interface Modem
                    IModem modem = new SRODL.ClassDefinition.Dispositivos.Modem();

                    // The column indexes follow the SELECT list above, so a change to the column
                    // order must be made here as well.
                    modem.PK_ID = sReader.GetInt32(0);
                    modem.Designacao = sReader.GetString(1);
                    modem.MarcaID = sReader.GetInt32(2);
                    modem.Activo = sReader.GetBoolean(3);
                    modem.PortaCOM = sReader.GetString(4);
                    modem.IMEI = sReader.GetString(5);
                    modem.Baudrate = sReader.GetString(6);
                    modem.Handler = sReader.GetInt32(7);

                    //Adicionar o objecto à lista de Modems
                    Modems.Add(modem);
                }

                log.Debug(string.Format("Returning {0} Modems", Modems.Count));
            }
            catch (SqlException ex)
            {
                //Invocar excepção que regista a mensagem de erro respectiva
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;//Lançar novamente a excepção para ser tratada pelo nivel superior
            }
            finally
            {
                //Fecha a ligação com a DB
                if ((connection != null) && (connection.State == ConnectionState.Open))
                {
                    connection.Close();
                }
            }

            //Retorna a lista de Modems
            return Modems;
        }

        /// <summary>
        /// Procura a informação de um modem pelo seu IMEI
        /// </summary>
        /// <param name="imei">IMEI do modem a encontrar</param>
        /// <returns>Objecto Modem encontrado</returns>
        public IModem GetModemByIMEI(string imei)
        {
            log.DebugFormat("Initializing Modem GetModemByIMEI method IMEI {0}", imei);

            //Variável de conexão à base de dados
            SqlConnection connection = null;
            // When no row matches, this empty Modem is returned instead of null, so callers must
            // check its fields to tell "not found" from a real modem.
            IModem modem = new Modem();

            try
            {
                try
                {
                    //Criar e Abrir ligação com a base de dados
                    connection = DALConnectionManager.GetInstance().Connection;
                    if (connection.State != ConnectionState.Open)
                    {
                        connection.Open();
                    }
                }
                catch (Exception ex)
                {
                    //tratamento da excepção ao nivel da DAL
                    throw new CannotConnectException(ex);
                }

                //---Criar um comando para executar a query de seleccao
                SqlCommand cmd = new SqlCommand("SELECT D.[dispositivoID], D.[designacao], D.[marcaID], D.[activo], M.[portaCOM], M.[imei], M.[baudrate], M.[handler] " +
                    "FROM [DispositivoComunicacao] D, [Modem] M WHERE D.dispositivoID = M.dispositivoID and M.imei = @imei", connection);
                // The IMEI is passed as a parameter rather than joined into the SQL text, so its
                // content cannot change the query.
                cmd.Parameters.AddWithValue("@imei", DBNullValidator.DBNull(imei));

                //--- Executa a procura ---

                SqlDataReader reader = cmd.ExecuteReader();
                SmartDataReader sReader = new SmartDataReader(reader);

                //--- percorre o único resultado a devolver
                if (sReader.Read())
                {
                    modem.PK_ID = sReader.GetInt32(0);
                    modem.Designacao = sReader.GetString(1);
                    modem.MarcaID = sReader.GetInt32(2);
                    modem.Activo = sReader.GetBoolean(3);
                    modem.PortaCOM = sReader.GetString(4);
                    modem.IMEI = sReader.GetString(5);
                    modem.Baudrate = sReader.GetString(6);
                    modem.Handler = sReader.GetInt32(7);

                    log.Debug(string.Format("Modem found ID {0}", modem.PK_ID));
                }
            }
            catch (SqlException ex)
            {
                //Invocar excepção que regista a mensagem de erro respectiva
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;//Lançar novamente a excepção para ser tratada pelo nivel superior
            }
            finally
            {
                //Fecha a ligação com a DB
                if ((connection != null) && (connection.State == ConnectionState.Open))
                {
                    connection.Close();
                }
            }

            return modem;
        }

        /// <summary>
        /// Obtem uma lista das baudrates distintas na tabela modem
        /// </summary>
        /// <returns>Uma lista com as baudrates</returns>
        public Dictionary<int, int> GetArrayDistinctBaudrates()
        {
            log.Debug("Listing Distinct Baudrates");

            SqlConnection connection = null; //Variável de conexão à base de dados
            // An empty modem table gives an empty dictionary.
            Dictionary<int, int> baudrates = new Dictionary<int, int>();

            try
            {
                try
                {
                    //Criar e Abrir ligação com a base de dados
                    connection = DALConnectionManager.GetInstance().Connection;   //Nova Libraria
                    if (connection.State != ConnectionState.Open)
                    {
                        connection.Open();
                    }
                }
                catch (Exception ex)
                {
                    //tratamento da excepção ao nivel da DAL
                    throw new CannotConnectException(ex);
                }

                //---Criar um comando para executar a query de seleccao
                SqlCommand cmd = new SqlCommand("SELECT [baudrate], COUNT(*) AS Total FROM [dbo].[modem] GROUP BY [baudrate]", connection);

                //--- Executa a procura ---

                SqlDataReader reader = cmd.ExecuteReader();
                SmartDataReader sReader = new SmartDataReader(reader);


                //--- percorre os resultados a devolver
                while (sReader.Read())
                {
                    // The baudrate column is read as a string and converted with int.Parse, so a
                    // non-numeric value throws FormatException. The key is the baudrate and the
                    // value is the number of modems using it; for example, three modems at 9600
                    // and one at 115200 give {9600: 3, 115200: 1}.
                    baudrates.Add(int.Parse(sReader.GetString(0)), sReader.GetInt32(1));
                }


                log.Debug(string.Format("Returning {0} Distinct Baudrates", baudrates.Count));
            }
            catch (SqlException ex)
            {
                //Invocar excepção que regista a mensagem de erro respectiva
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;//Lançar novamente a excepção para ser tratada pelo nivel superior
            }
            finally
            {
                //Fecha a ligação com a DB
                if ((connection != null) && (connection.State == ConnectionState.Open))
                {
                    connection.Close();
                }
            }

            return baudrates;            
        }

        /// <summary>
        /// Obtem uma lista dos modems activos
        /// </summary>
        /// <returns>Uma lista com os modems activos</returns>
        public Dictionary<string, IModem> GetActiveModems()
        {
            log.Debug("Listing Active Modems");

            SqlConnection connection = null; //Variável de conexão à base de dados
            Dictionary<string, IModem> Modems = new Dictionary<string, IModem>();

            try
            {
                try
                {
                    //Criar e Abrir ligação com a base de dados
                    connection = DALConnectionManager.GetInstance().Connection;   //Nova Libraria
                    if (connection.State != ConnectionState.Open)
                    {
                        connection.Open();
                    }
                }
                catch (Exception ex)
                {
                    //tratamento da excepção ao nivel da DAL
                    throw new CannotConnectException(ex);
                }

                //---Criar um comando para executar a query de seleccao
                SqlCommand cmd = new SqlCommand("SELECT D.[dispositivoID], D.[designacao], D.[marcaID], D.[activo], M.[portaCOM], M.[imei], M.[baudrate], M.[handler] " +
                    "FROM [DispositivoComunicacao] D, [Modem] M WHERE D.dispositivoID = M.dispositivoID and D.activo = 1", connection);

                //--- Executa a procura ---

                SqlDataReader reader = cmd.ExecuteReader();
                SmartDataReader sReader = new SmartDataReader(reader);

                //--- percorre os resultados a devolver
                while (sReader.Read())
                {
                    IModem modem = new SRODL.ClassDefinition.Dispositivos.Modem();
                    
                    modem.PK_ID = sReader.GetInt32(0);
                    modem.Designacao = sReader.GetString(1);
                    modem.MarcaID = sReader.GetInt32(2);
                    modem.Activo = sReader.GetBoolean(3);
                    modem.PortaCOM = sReader.GetString(4);
                    modem.IMEI = sReader.GetString(5);
                    modem.Baudrate = sReader.GetString(6);
                    modem.Handler = sReader.GetInt32(7);
                    
                    //Adicionar o objecto à lista de Modems
                    Modems.Add(modem.IMEI, modem);                    
                }

                log.Debug(string.Format("Returning {0} active Modems", Modems.Count));
            }
            catch (SqlException ex)
            {
                //Invocar excepção que regista a mensagem de erro respectiva
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;//Lançar novamente a excepção para ser tratada pelo nivel superior
            }
            finally
            {
                //Fecha a ligação com a DB
                if ((connection != null) && (connection.State == ConnectionState.Open))
                {
                    connection.Close();
                }
            }

            return Modems;  
        }


        /// <summary>
        /// Procura a informação de um modem pelo seu ID
        /// </summary>
        /// <param name="ModemID">ID do modem a encontrar</param>
        /// <returns>Objecto Modem encontrado</returns>
        public IModem GetModemByID(int ModemID)
        {
            log.DebugFormat("Initializing Modem GetModemByID method ModemID {0}", ModemID);

            //Variável de conexão à base de dados
            SqlConnection connection = null;
            // Unlike GetModemByIMEI, this method returns null when no row matches the ID.
            IModem modem = null;

            try
            {
                try
                {
                    //Criar e Abrir ligação com a base de dados
                    connection = DALConnectionManager.GetInstance().Connection;
                    if (connection.State != ConnectionState.Open)
                    {
                        connection.Open();
                    }
                }
                catch (Exception ex)
                {
                    //tratamento da excepção ao nivel da DAL
                    throw new CannotConnectException(ex);
                }

                //---Criar um comando para executar a query de seleccao
                SqlCommand cmd = new SqlCommand("SELECT D.[dispositivoID], D.[designacao], D.[marcaID], D.[activo], M.[portaCOM], M.[imei], M.[baudrate], M.[handler] " +
                    "FROM [DispositivoComunicacao] D, [Modem] M WHERE D.dispositivoID = M.dispositivoID and M.dispositivoID = @ID", connection);
                cmd.Parameters.AddWithValue("@ID", DBNullValidator.DBNull(ModemID));

                //--- Executa a procura ---

                SqlDataReader reader = cmd.ExecuteReader();
                SmartDataReader sReader = new SmartDataReader(reader);

                //--- percorre o único resultado a devolver
                if (sReader.Read())
                {
                    modem = new Modem();
                    modem.PK_ID = sReader.GetInt32(0);
                    modem.Designacao = sReader.GetString(1);
                    modem.MarcaID = sReader.GetInt32(2);
                    modem.Activo = sReader.GetBoolean(3);
                    modem.PortaCOM = sReader.GetString(4);
                    modem.IMEI = sReader.GetString(5);
                    modem.Baudrate = sReader.GetString(6);
                    modem.Handler = sReader.GetInt32(7);

                    log.DebugFormat("Modem found ID {0}", modem.Designacao);
                }
                else
                {
                    log.Debug("Modem not found");
                }
            }
            catch (SqlException ex)
            {
                //Invocar excepção que regista a mensagem de erro respectiva
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;//Lançar novamente a excepção para ser tratada pelo nivel superior
            }
            finally
            {
                //Fecha a ligação com a DB
                if ((connection != null) && (connection.State == ConnectionState.Open))
                {
                    connection.Close();
                }
            }

            return modem;
        }

        /// <summary>
        /// Obtem a lista dos Modems que estão livres para serem associados a uma prova
        /// </summary>
        /// <param name="ProvaID">ID da prova busca da lista</param>
        /// <returns>Lista de Modems</returns>
        public ArrayList GetFreeModems(int ProvaID)
        {
            log.DebugFormat("Initializing Modem GetFreeModems method ProvaID {0}", ProvaID);

            //Variável de conexão à base de dados
            SqlConnection connection = null;
            ArrayList ModemsSemNada = new ArrayList();

            try
            {
                try
                {
                    //Criar e Abrir ligação com a base de dados
                    connection = DALConnectionManager.GetInstance().Connection;
                    if (connection.State != ConnectionState.Open)
                    {
                        connection.Open();
                    }
                }
                catch (Exception ex)
                {
                    //tratamento da excepção ao nivel da DAL
                    throw new CannotConnectException(ex);
                }

                //---Criar um comando para executar a query de seleccao
                SqlCommand cmd = new SqlCommand("SELECT D.[dispositivoID], D.[designacao], D.[marcaID], D.[activo], M.[portaCOM], M.[imei], M.[baudrate], M.[handler] " +
                    "FROM [DispositivoComunicacao] D, [Modem] M WHERE D.dispositivoID = M.dispositivoID and M.dispositivoID not in( select dispositivoID from configmodem where provaID = @ID)", connection);
                cmd.Parameters.AddWithValue("@ID", DBNullValidator.DBNull(ProvaID));

                //--- Executa a procura ---
                SqlDataReader reader = cmd.ExecuteReader();
                SmartDataReader sReader = new SmartDataReader(reader);

                //--- percorre os resultados a devolver
                while (sReader.Read())
                {
                    IModem modem = new Modem();

                    modem.PK_ID = sReader.GetInt32(0);
                    
                    modem.Designacao = sReader.GetString(1);
                    modem.MarcaID = sReader.GetInt32(2);
                    modem.Activo = sReader.GetBoolean(3);
                    modem.PortaCOM = sReader.GetString(4);
                    modem.IMEI = sReader.GetString(5);
                    modem.Baudrate = sReader.GetString(6);
                    modem.Handler = sReader.GetInt32(7);

                    ModemsSemNada.Add(modem);
                }

                log.DebugFormat("Found {0} Modems ", ModemsSemNada.Count);
            }
            catch (SqlException ex)
            {
                //Invocar excepção que regista a mensagem de erro respectiva
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;//Lançar novamente a excepção para ser tratada pelo nivel superior
            }
            finally
            {
                //Fecha a ligação com a DB
                if ((connection != null) && (connection.State == ConnectionState.Open))
                {
                    connection.Close();
                }
            }

            return ModemsSemNada;
        }

        /// <summary>
        /// Método para inserir um novo modem com a sua lista de cartoes associados
        /// </summary>
        /// <param name="cartoes">Lista de cartões selecionados</param>
        public void InsertWithCards(List<ICartaoGrupo> cartoes) {
            // Cartoes must not be null, because Count is read here before any other work; an empty
            // list inserts only the modem, still inside a transaction.
            log.DebugFormat("Initializing Modem insertWithCards method [Count={0}]", cartoes.Count);

            SqlConnection connection = null;
            SqlTransaction transaction = null;
            try {
                try {
                    //Criar e Abrir ligação com a base de dados
                    connection = DALConnectionManager.GetInstance().Connection;   //Nova Libraria
                    if (connection.State != ConnectionState.Open)
                    {
                        connection.Open();
                    }

                    // The transaction is begun inside the connect block, so a failure to begin it
                    // is reported as CannotConnectException and nothing has been written yet.
                    transaction = connection.BeginTransaction();

                } catch (Exception ex){ throw new CannotConnectException(ex); }
                
                //Inserir o modem
                string sql = "[dbo].[InserirModem]";
                
                SqlCommand cmd = new SqlCommand(sql, connection);
                // Every command run on a connection with an open transaction must be given that
                // transaction; without it SqlClient refuses to execute the command.
                cmd.Transaction = transaction;

                // InserirModem is expected to return the new dispositivoID through @ID; Insert
                // does not declare this parameter, so only this method learns the new ID.
                cmd.Parameters.Add("@ID", SqlDbType.Int);
                cmd.Parameters["@ID"].Direction = ParameterDirection.Output;
                
                //Designacao
                cmd.Parameters.Add(new SqlParameter("@designacao", DBNullValidator.DBNull(modem.Designacao)));
                //Marca
                cmd.Parameters.Add(new SqlParameter("@marcaID", DBNullValidator.DBNull(modem.MarcaID)));
                //IMEI
                cmd.Parameters.Add(new SqlParameter("@imei", DBNullValidator.DBNull(modem.IMEI)));
                //Baudrate
                cmd.Parameters.Add(new SqlParameter("@baudrate", DBNullValidator.DBNull(modem.Baudrate)));
                //Handler
                cmd.Parameters.Add(new SqlParameter("@handler", DBNullValidator.DBNull(modem.Handler)));

                //Parametros Output
                cmd.Parameters.Add("@retValue", SqlDbType.Int);
                cmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

                //--- Executa a stored procedure que trata de inserir um Modem ---
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.ExecuteNonQuery();

                //Validar resultado da operação
                int result = (int)cmd.Parameters["@retValue"].Value;
                if (result != 1)
                {
                    throw new NotInsertedException("Modem");
                }

                //Inserir os cartões
                foreach (ICartaoGrupo cartao in cartoes)
                {
                    // The new modem's ID comes from the @ID output parameter of InserirModem,
                    // which is only readable after ExecuteNonQuery has run, so every card is
                    // linked to the modem inserted just above in the same transaction.
                    cartao.DispositivoID = (int)cmd.Parameters["@ID"].Value;
                    string sqlCartao = "[dbo].[InserirCartaoGrupo]";
                    SqlCommand cmdCartao = new SqlCommand(sqlCartao, connection);
                    // The card inserts join the modem insert's transaction, so a failing card
                    // leaves no modem and no cards behind once the rollback runs.
                    cmdCartao.Transaction = transaction;
                    cmdCartao.Parameters.AddWithValue("@dispositivoID", DBNullValidator.DBNull(cartao.DispositivoID));
                    cmdCartao.Parameters.AddWithValue("@grupoID", DBNullValidator.DBNull(cartao.GrupoID));
                    cmdCartao.Parameters.AddWithValue("@cartaoID", DBNullValidator.DBNull(cartao.CartaoID));
                    cmdCartao.Parameters.AddWithValue("@listaID", DBNullValidator.DBNull(cartao.ListaID));
                    cmdCartao.Parameters.AddWithValue("@protocoloID", DBNullValidator.DBNull(cartao.ProtocoloID));

                    cmdCartao.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                    cmdCartao.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
                    cmdCartao.CommandType = System.Data.CommandType.StoredProcedure;
                    cmdCartao.ExecuteNonQuery();
                    result = (int)cmdCartao.Parameters["@retValue"].Value;
                    if (result != 1)
                    {
                        throw new NotInsertedException("CartaoGrupo");
                    }
                }

                // Commit happens only after the modem and every card have been inserted; any
                // exception before this line reaches one of the catch blocks, which roll back.
                transaction.Commit();

                log.DebugFormat("Modem[{0}] InsertWithCards succeded", modem.Designacao);
            } catch (SqlException ex)
            {
                // The transaction is null only when the connect block failed, and then there is
                // nothing to roll back.
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                //Invocar excepção que regista a mensagem de erro respectiva
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                //Lançar novamente a excepção para ser tratada pelo nivel superior
                throw;
            }
            finally
            {
                //Fecha a ligação com a DB
                if ((connection != null) && (connection.State == ConnectionState.Open))
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Método para obter uma lista dos modems de uma determinada prova
        /// </summary>
        /// <param name="provaID">ID da prova</param>
        /// <returns>lista dos modems para a prova em questão</returns>
        public Dictionary<int, IConfigModem> GetProvaModems(int provaID)
        {
            log.DebugFormat("Initializing Modem GetProvaModems method ProvaID {0}", provaID);

            //Variável de conexão à base de dados
            SqlConnection connection = null;
            Dictionary<int, IConfigModem> ProvaModems = new Dictionary<int, IConfigModem>();

            try
            {
                try
                {
                    //Criar e Abrir ligação com a base de dados
                    connection = DALConnectionManager.GetInstance().Connection;
                    if (connection.State != ConnectionState.Open)
                    {
                        connection.Open();
                    }
                }
                catch (Exception ex)
                {
                    //tratamento da excepção ao nivel da DAL
                    throw new CannotConnectException(ex);
                }

                //---Criar um comando para executar a query de seleccao
                SqlCommand cmd = new SqlCommand("select provaid, modoid, dispositivoid from configModem where provaID = @ID", connection);
                cmd.Parameters.AddWithValue("@ID", DBNullValidator.DBNull(provaID));

                //--- Executa a procura ---
                SqlDataReader reader = cmd.ExecuteReader();
                SmartDataReader sReader = new SmartDataReader(reader);

                //--- percorre os resultados a devolver
                while (sReader.Read())
                {
                    IConfigModem modem = new ConfigModem();

                    modem.ProvaID = sReader.GetInt32(0);
                    modem.ModoID = sReader.GetInt32(1);
                    modem.DispositivoID = sReader.GetInt32(2);

                    // The dictionary is keyed by dispositivoID, so a modem listed twice for the
                    // same prova makes Add throw ArgumentException.
                    ProvaModems.Add(modem.DispositivoID, modem);
                }

                log.DebugFormat("Found {0} Modems ", ProvaModems.Count);
            }
            catch (SqlException ex)
            {
                //Invocar excepção que regista a mensagem de erro respectiva
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;//Lançar novamente a excepção para ser tratada pelo nivel superior
            }
            finally
            {
                //Fecha a ligação com a DB
                if ((connection != null) && (connection.State == ConnectionState.Open))
                {
                    connection.Close();
                }
            }

            return ProvaModems;
        }

        /// <summary>
        /// Procura todos os objectos Modem da Base de Dados que não estão na prova indicada
        /// </summary>
        /// <returns>Lista de Objectos Modem existentes</returns>
        public ArrayList GetModemsNotInProva(int provaID)
        {
            // int.MinValue marks "no specific modem", so this overload runs the query without the
            // union.
            return GetModemsNotInProva(provaID, int.MinValue);
        }

        /// <summary>
        /// Procura todos os objectos Modem da Base de Dados que não estão na prova indicada e o Modem especifico
        /// </summary>
        /// <returns>Lista de Objectos Modem existentes</returns>
        public ArrayList GetModemsNotInProva(int provaID, int modemID)
        {
            // The log text names GetFreeModems although this is GetModemsNotInProva.
            log.DebugFormat("Initializing Modem GetFreeModems method ProvaID {0}", provaID);

            //Variável de conexão à base de dados
            SqlConnection connection = null;
            ArrayList ModemsSemNada = new ArrayList();

            try
            {
                try
                {
                    //Criar e Abrir ligação com a base de dados
                    connection = DALConnectionManager.GetInstance().Connection;
                    if (connection.State != ConnectionState.Open)
                    {
                        connection.Open();
                    }
                }
                catch (Exception ex)
                {
                    //tratamento da excepção ao nivel da DAL
                    throw new CannotConnectException(ex);
                }

                //---Criar um comando para executar a query de seleccao
                SqlCommand cmd;

                //Verifica se foi chamado para procurar todos ou naão
                if (modemID == int.MinValue)
                {
                    cmd = new SqlCommand("SELECT D.[dispositivoID], D.[designacao], D.[marcaID], D.[activo], M.[portaCOM], M.[imei], M.[baudrate], M.[handler] " +
                    "FROM [DispositivoComunicacao] D, [Modem] M WHERE D.dispositivoID = M.dispositivoID and M.dispositivoID not in( select dispositivoID from configmodem where provaID = @ID)", connection);
                    cmd.Parameters.AddWithValue("@ID", DBNullValidator.DBNull(provaID));
                } else {
                    // UNION removes duplicate rows, so a modem matched by both halves of the query
                    // appears once.
                    cmd = new SqlCommand("SELECT D.[dispositivoID], D.[designacao], D.[marcaID], D.[activo], M.[portaCOM], M.[imei], M.[baudrate], M.[handler] " +
                    "FROM [DispositivoComunicacao] D, [Modem] M WHERE D.dispositivoID = M.dispositivoID and M.dispositivoID not in( select dispositivoID from configmodem where provaID = @ID) " +
                    "union (SELECT D.[dispositivoID], D.[designacao], D.[marcaID], D.[activo], M.[portaCOM], M.[imei], M.[baudrate], M.[handler] from dispositivocomunicacao D, modem M where D.dispositivoID = M.dispositivoID and M.dispositivoID = @modemID)", connection);
                    cmd.Parameters.AddWithValue("@ID", DBNullValidator.DBNull(provaID));
                    cmd.Parameters.AddWithValue("@modemID", DBNullValidator.DBNull(modemID));
                }

                //--- Executa a procura ---
                SqlDataReader reader = cmd.ExecuteReader();
                SmartDataReader sReader = new SmartDataReader(reader);

                //--- percorre os resultados a devolver
                while (sReader.Read())
                {
                    IModem modem = new Modem();

                    modem.PK_ID = sReader.GetInt32(0);

                    modem.Designacao = sReader.GetString(1);
                    modem.MarcaID = sReader.GetInt32(2);
                    modem.Activo = sReader.GetBoolean(3);
                    modem.PortaCOM = sReader.GetString(4);
                    modem.IMEI = sReader.GetString(5);
                    modem.Baudrate = sReader.GetString(6);
                    modem.Handler = sReader.GetInt32(7);

                    ModemsSemNada.Add(modem);
                }

                log.DebugFormat("Found {0} Modems ", ModemsSemNada.Count);
            }
            catch (SqlException ex)
            {
                //Invocar excepção que regista a mensagem de erro respectiva
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                throw;//Lançar novamente a excepção para ser tratada pelo nivel superior
            }
            finally
            {
                //Fecha a ligação com a DB
                if ((connection != null) && (connection.State == ConnectionState.Open))
                {
                    connection.Close();
                }
            }

            return ModemsSemNada;
        }
    }
}
