/*
 * Copies race data from an XML export file into SQL Server tables and deletes it again. Each
 * public method gets a new connection from the DALConnectionManager singleton, opens it, runs all
 * of its statements inside one SqlTransaction, commits at the end, and closes the connection in
 * finally. Failures while connecting become CannotConnectException. A SqlException becomes
 * DBMessage carrying the server error number. Any other exception is rethrown unchanged after
 * rollback. ImportRace writes rows into RotaRaw, Marco, ZonaRadar, RotaMain, RotaSMS and RotaGPS,
 * all tagged with the race ID, and DeleteExportedRace clears those same six tables by ProvaID.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Diagnostics;

using SRODL.Interfaces;
using SRODL.Exceptions;
using SRODL.Exceptions.DAL;
using SRODL.ClassDefinition.Report;
using SRODL.ClassDefinition.Rotas;

using TELNELIO.ConnectionHelper;
using TELNELIO.Utils;

using SafetyRally.Logger;


namespace TELNELIO
{
    //<summary>
    /// Class that manage all data and communications needed by the DB Manager
    /// </summary>
    public class DALDBManager : IDBManager
    {
        /// <summary>
        /// Shared logger from SRLogManager; in this class it only receives Debug and DebugFormat
        /// calls that trace method entry and success.
        /// </summary>
        private ISRLog log;

        /// <summary>
        /// DALDBManager constructor
        /// </summary>
        public DALDBManager()
        {
            log = SRLogManager.GetCommonLogger();
            log.Debug("Creating object DALDBManager");
        }

        /// <summary>
        /// Deletes an exported race from the DB
        /// </summary>
        /// <param name="iRaceID">Race id to eliminate</param>
        /// <exception cref="DBMessage">
        /// There was an error executing the command
        /// </exception>
        /// <exception cref="Exception">
        /// There was an uknown error
        /// </exception>
        public void DeleteExportedRace(int iRaceID)
        {
            log.DebugFormat("Initializing DeleteExportedRace method [{0}]",iRaceID);
            // con and trans start as null so the catch and finally blocks can tell how far setup
            // got. A failure before BeginTransaction leaves trans null, so Rollback is skipped.
            SqlConnection con = null;
            SqlTransaction trans = null;
            try
            {
                // Getting, opening and starting the transaction are wrapped so that any failure
                // there becomes CannotConnectException. That exception then reaches the outer
                // catch (Exception), finds trans still null, and is rethrown as is.
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;

                    if (con.State != System.Data.ConnectionState.Open)
                    {
                        con.Open();
                    }

                    trans = con.BeginTransaction();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                // The six deletes run in this order inside one transaction, each filtered by the
                // race ID. Either every table loses the race's rows, or on any error none does. A
                // table with no rows for the race simply deletes nothing and does not count as an
                // error.
                String[] commands = new String[] { 
                        "DELETE FROM RotaGPS WHERE ProvaID = @ProvaID",
                        "DELETE FROM RotaSMS WHERE ProvaID = @ProvaID",
                         "DELETE FROM RotaRaw WHERE ProvaID = @ProvaID",
                        "DELETE FROM Marco WHERE ProvaID = @ProvaID",
                        "DELETE FROM ZonaRadar WHERE ProvaID = @ProvaID",
                        "DELETE FROM RotaMain WHERE ProvaID = @ProvaID"};

                foreach (String command in commands)
                {
                    SqlCommand myCommand = new SqlCommand(command, con);
                    // 190 seconds instead of SqlCommand's default of 30, so a large delete has
                    // more time before the client stops waiting.
                    myCommand.CommandTimeout = 190;

                    // SqlClient refuses to execute a command on a connection that has a pending
                    // local transaction unless the command is enlisted in it, so every command
                    // built in this class gets this assignment.
                    myCommand.Transaction = trans;

                    myCommand.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(iRaceID));

                    myCommand.ExecuteNonQuery();
                }

                // Reached only after all six statements have run without throwing.
                trans.Commit();
                log.DebugFormat("DeleteExportedRace succeded [{0}]", iRaceID);
            }
            catch (SqlException ex)
            {
                if (trans != null)
                {
                    trans.Rollback();
                }

                // The transaction is rolled back first. Only the server error number ex.Number
                // reaches the caller, inside DBMessage, so callers tell SQL errors apart by that
                // number.
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                if (trans != null)
                {
                    trans.Rollback();
                }
                // Non-SQL failures, including the CannotConnectException from setup, keep their
                // original type and stack trace through the bare throw.
                throw;
            }
            finally
            {
                // Runs on success and on every failure path alike, so the connection taken above
                // does not stay open after the method returns.
                if (con != null && con.State == System.Data.ConnectionState.Open)
                {
                    con.Close();
                }
            }
        }

        /// <summary>
        /// Deletes a RotaGPS
        /// </summary>
        /// <param name="errors">List of RotaGPS error to delete</param>
        /// <exception cref="DBMessage">
        /// There was an error executing the command
        /// </exception>
        /// <exception cref="Exception">
        /// There was an uknown error
        /// </exception>
        public void DeleteRotaGPSErrors(int iRaceID, int iStageID, int iPartID, List<IRotaGPS> errors)
        {
            log.DebugFormat("Initializing DeleteRotaGPSErrors method [{0},{1},{2}]", iRaceID, iStageID, iPartID);
            SqlConnection con = null;
            SqlTransaction trans = null;

            try
            {
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;

                    if (con.State != System.Data.ConnectionState.Open)
                    {
                        con.Open();
                    }
                    trans = con.BeginTransaction();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                // Each entry in errors is removed by one call to the ApagarRotaGPS stored
                // procedure, matched by the entry's PK_ID together with iPartID as the vehicle and
                // iRaceID as the race. An empty list commits an empty transaction. A null list
                // throws at the foreach, which is rolled back and rethrown.
                String command = "[dbo].[ApagarRotaGPS]";

                foreach (IRotaGPS error in errors)
                {
                    SqlCommand myCommand = new SqlCommand(command, con);
                    myCommand.Transaction = trans;

                    myCommand.Parameters.AddWithValue("@id", DBNullValidator.DBNull(error.PK_ID));
                    myCommand.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(iPartID));
                    myCommand.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(iRaceID));

                    // The procedure's RETURN value comes back through a ReturnValue parameter. Its
                    // Value is only filled in once ExecuteNonQuery has completed, so it is read
                    // after the call.
                    myCommand.Parameters.Add("@retValue", System.Data.SqlDbType.Int);
                    myCommand.Parameters["@retValue"].Direction = System.Data.ParameterDirection.ReturnValue;
                    // Makes SqlClient treat the command text as a procedure name and bind the
                    // parameters above to it by name.
                    myCommand.CommandType = System.Data.CommandType.StoredProcedure;

                    //Executar stored procedure
                    myCommand.ExecuteNonQuery();

                    int retValue = -1;
                    // SQL Server RETURN always yields an int, so the cast matches the parameter's
                    // declared SqlDbType.Int.
                    retValue = (int)myCommand.Parameters["@retValue"].Value;

                    // se o retorno for diferente de 1, quer dizer que ocorreu um erro na procedure
                    if (retValue != 1)
                    {
                        // Any result other than 1 throws here. The outer catch (Exception) then
                        // rolls back, so rows already deleted for earlier entries in the list are
                        // restored too, and the call removes nothing at all.
                        throw new NotDeletedException("RotaGPS");

                    }
                }
                // Reached only when every procedure call in the list returned 1.
                trans.Commit();
                log.DebugFormat("DeleteRotaGPSErrors succeded [{0},{1},{2}]", iRaceID, iStageID, iPartID);
            }
            catch (SqlException ex)
            {
                if (trans != null)
                {
                    trans.Rollback();
                }

                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                if (trans != null)
                {
                    trans.Rollback();
                }
                throw;
            }
            finally
            {
                if (con != null && con.State == System.Data.ConnectionState.Open)
                {
                    con.Close();
                }
            }
        }

        /// <summary>
        /// Passes an XML export file to the DB
        /// </summary>
        /// <param name="filepath">XML file absolute path</param>
        /// <exception cref="ArgumentException">
        /// filepath is null or empty
        /// </exception>
        /// <exception cref="DBMessage">
        /// There was an error while executing a command, or a description of a message
        /// if a custom error is found
        /// </exception>
        /// <exception cref="Exception">
        /// There was an uknown error
        /// </exception>
        public void ImportRace(String filepath)
        {
            // Only a null or empty path is rejected up front. A path to a missing or unreadable
            // file fails later, after the transaction has begun, and is rethrown after rollback.
            if (string.IsNullOrEmpty(filepath))
            {
                throw new ArgumentException("filepath");
            }
            log.DebugFormat("Initializing ImportRace method [{0}]", filepath);
            SqlConnection con = null;
            SqlTransaction trans = null;

            try
            {
                try
                {
                    con = DALConnectionManager.GetInstance().Connection;

                    if (con.State != System.Data.ConnectionState.Open)
                    {
                        con.Open();
                    }

                    trans = con.BeginTransaction();
                }
                catch (Exception ex)
                {
                    throw new CannotConnectException(ex);
                }

                // read with xpathnavigator
                System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                // Together with the null resolver, DTDs are skipped and nothing referenced from
                // the file, such as external entities or schemas, is fetched while reading.
                settings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
                settings.XmlResolver = null;
                System.Xml.XPath.XPathDocument document;
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(filepath, settings))
                {
                    // The whole file is loaded into memory before any row is written, so malformed
                    // XML fails before the first INSERT.
                    document = new System.Xml.XPath.XPathDocument(reader);
                }
                System.Xml.XPath.XPathNavigator nav = document.CreateNavigator();

                System.Xml.XPath.XPathNodeIterator iterator = nav.Select("/ExportacaoProva");
                iterator.MoveNext();

                // GetAttribute returns an empty string when Versao is missing, and Double.Parse
                // rejects it. The catch then leaves version at 0. So a file with no or unparseable
                // Versao is accepted, as are values such as 1 or 0.5, while 1.1 or 2 are refused
                // by the check below.
                double version = 0;
                try
                {
                    version = Double.Parse(iterator.Current.GetAttribute("Versao", ""));
                }
                catch (Exception)
                {
                    // ignored
                }

                if (version > 1)
                {
                    // A plain Exception, so it reaches the caller through the generic catch after
                    // rollback rather than as DBMessage.
                    throw new Exception("Invalid version");
                }

                // Race is mandatory to import a race
                iterator = nav.Select("/ExportacaoProva/Prova");
                iterator.MoveNext();
                // The ID of the first Prova element is the race ID for every row inserted below.
                // If the ID is absent, GetAttribute gives an empty string and Int32.Parse throws,
                // which stops the whole import.
                int raceID = Int32.Parse(iterator.Current.GetAttribute("ID", ""));

                // start inserting the raw positions
                iterator = nav.Select("/ExportacaoProva/RotaRaw/RotaRawPosition");

                // Raw positions belong to the race as a whole rather than to a stage, so they
                // carry no EtapaID. The same text is reused for each row with new parameters.
                // UnidadeID from the file goes into safetyid, and Velocidade goes into
                // velocidadeLevantamento.
                String command = "INSERT INTO RotaRaw (ProvaID,PosicaoID,data,longitude,latitude,velocidadeLevantamento,sensores,rumo,cobertura,safetyid) VALUES(@provaID, @posID, @data, @longitude, @latitude, @velocidadeLevantamento, @sensores, @rumo, @cobertura, @safetyid)";

                while (iterator.MoveNext())
                {
                    SqlCommand myCommand = new SqlCommand(command, con);

                    myCommand.Transaction = trans;

                    myCommand.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(raceID));
                    // Each attribute parsed here must be present and valid. A missing one comes
                    // back as an empty string and makes Int32.Parse, Double.Parse, DateTime.Parse
                    // or Boolean.Parse throw, which aborts and rolls back the whole import.
                    // Numbers and dates are read with the current culture's formats. Cobertura
                    // must read true or false, in any letter case.
                    myCommand.Parameters.AddWithValue("@posID", DBNullValidator.DBNull(Int32.Parse(iterator.Current.GetAttribute("ID", ""))));
                    myCommand.Parameters.AddWithValue("@data", DBNullValidator.DBNull(DateTime.Parse(iterator.Current.GetAttribute("Data", ""))));
                    myCommand.Parameters.AddWithValue("@longitude", DBNullValidator.DBNull(Double.Parse(iterator.Current.GetAttribute("Longitude", ""))));
                    myCommand.Parameters.AddWithValue("@latitude", DBNullValidator.DBNull(Double.Parse(iterator.Current.GetAttribute("Latitude", ""))));
                    myCommand.Parameters.AddWithValue("@velocidadeLevantamento", DBNullValidator.DBNull(Int32.Parse(iterator.Current.GetAttribute("Velocidade", ""))));
                    myCommand.Parameters.AddWithValue("@sensores", DBNullValidator.DBNull(Int32.Parse(iterator.Current.GetAttribute("Sensores", ""))));
                    myCommand.Parameters.AddWithValue("@rumo", DBNullValidator.DBNull(Int32.Parse(iterator.Current.GetAttribute("Rumo", ""))));
                    myCommand.Parameters.AddWithValue("@cobertura", DBNullValidator.DBNull(Boolean.Parse(iterator.Current.GetAttribute("Cobertura", ""))));
                    myCommand.Parameters.AddWithValue("@safetyid", DBNullValidator.DBNull(Int32.Parse(iterator.Current.GetAttribute("UnidadeID", ""))));

                    myCommand.ExecuteNonQuery();
                }

                // Each Etapa element supplies stageID. That value is written, together with
                // raceID, on every Marco, ZonaRadar, RotaMain, RotaSMS and RotaGPS row taken from
                // inside it.
                iterator = nav.Select("/ExportacaoProva/Etapas/Etapa");
                while (iterator.MoveNext())
                {
                    System.Xml.XPath.XPathNodeIterator iterator2, iterator3;

                    int stageID = Int32.Parse(iterator.Current.GetAttribute("ID", ""));

                    // Only the first Rota child is read. Marcos, ZonasRadar and RotaPositions are
                    // looked up under it, while RotaSMS and RotaGPS below are looked up directly
                    // under the Etapa.
                    iterator2 = iterator.Current.SelectChildren("Rota", "");
                    iterator2.MoveNext();

                    // Marcos
                    iterator3 = iterator2.Current.SelectChildren("Marcos", "");
                    iterator3.MoveNext();

                    // Moves from the first Marcos container to its Marco children; each child
                    // becomes one Marco row.
                    iterator3 = iterator3.Current.SelectChildren("Marco", "");

                    // command is reassigned for each table, while the same connection and
                    // transaction carry through every section and stage.
                    command = "INSERT INTO Marco (ProvaID, EtapaID, MarcoID, longitude, latitude, label, grupoImagemID) VALUES(@ProvaID, @EtapaID, @MarcoID, @longitude, @latitude, @label, @grupoImagemID)";

                    while (iterator3.MoveNext())
                    {
                        SqlCommand myCommand = new SqlCommand(command, con);

                        myCommand.Transaction = trans;

                        myCommand.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(raceID));
                        myCommand.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(stageID));
                        myCommand.Parameters.AddWithValue("@MarcoID", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("ID", ""))));
                        myCommand.Parameters.AddWithValue("@longitude", DBNullValidator.DBNull(Double.Parse(iterator3.Current.GetAttribute("Longitude", ""))));
                        myCommand.Parameters.AddWithValue("@latitude", DBNullValidator.DBNull(Double.Parse(iterator3.Current.GetAttribute("Latitude", ""))));
                        // Label is passed without parsing, so a missing Label does not stop the
                        // import; its empty string goes to DBNullValidator.DBNull like any other
                        // value.
                        myCommand.Parameters.AddWithValue("@label", DBNullValidator.DBNull(iterator3.Current.GetAttribute("Label", "")));
                        myCommand.Parameters.AddWithValue("@grupoImagemID", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("GrupoImagemID", ""))));

                        myCommand.ExecuteNonQuery();
                    }

                    // ZonaRadars
                    iterator3 = iterator2.Current.SelectChildren("ZonasRadar", "");
                    iterator3.MoveNext();

                    // Moves from the first ZonasRadar container to its ZonaRadar children; each
                    // child becomes one ZonaRadar row.
                    iterator3 = iterator3.Current.SelectChildren("ZonaRadar", "");

                    command = "INSERT INTO ZonaRadar (ZonaID, ProvaID, EtapaID, zonaNome, posicaoInicio, posicaoFim, velocidadeZona) VALUES(@ZonaID, @ProvaID, @EtapaID, @zonaNome, @posicaoInicio, @posicaoFim, @velocidadeZona)";

                     while (iterator3.MoveNext())
                     {
                         SqlCommand myCommand = new SqlCommand(command, con);

                        myCommand.Transaction = trans;

                         myCommand.Parameters.AddWithValue("@ZonaID", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("ID", ""))));
                         myCommand.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(raceID));
                         myCommand.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(stageID));
                         // Nome is also passed unparsed, so only the numeric zone attributes can
                         // abort the import here.
                         myCommand.Parameters.AddWithValue("@zonaNome", DBNullValidator.DBNull(iterator3.Current.GetAttribute("Nome", "")));
                         // The file's IDInicio and IDFim attributes are stored as posicaoInicio
                         // and posicaoFim.
                         myCommand.Parameters.AddWithValue("@posicaoInicio", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("IDInicio", ""))));
                         myCommand.Parameters.AddWithValue("@posicaoFim", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("IDFim", ""))));
                         myCommand.Parameters.AddWithValue("@velocidadeZona", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("Velocidade", ""))));

                         myCommand.ExecuteNonQuery();
                     }

                    // RotaMain
                    iterator3 = iterator2.Current.SelectChildren("RotaPositions", "");
                    iterator3.MoveNext();

                    iterator3 = iterator3.Current.SelectChildren("RotaPosition", "");
                    
                    // RotaMain rows carry the same position fields as RotaRaw plus EtapaID, but no
                    // safetyid.
                    command = "INSERT INTO RotaMain (ProvaID, EtapaID, PosicaoID, data, longitude, latitude, velocidadeLevantamento, sensores, rumo, cobertura) VALUES(@ProvaID, @EtapaID, @PosicaoID, @data, @longitude, @latitude, @velocidadeLevantamento, @sensores, @rumo, @cobertura)";

                    while (iterator3.MoveNext())
                    {
                        SqlCommand myCommand = new SqlCommand(command, con);

                        myCommand.Transaction = trans;

                        myCommand.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(raceID));
                        myCommand.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(stageID));
                        myCommand.Parameters.AddWithValue("@PosicaoID", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("ID", ""))));
                        myCommand.Parameters.AddWithValue("@data", DBNullValidator.DBNull(DateTime.Parse(iterator3.Current.GetAttribute("Data", ""))));
                        myCommand.Parameters.AddWithValue("@longitude", DBNullValidator.DBNull(Double.Parse(iterator3.Current.GetAttribute("Longitude", ""))));
                        myCommand.Parameters.AddWithValue("@latitude", DBNullValidator.DBNull(Double.Parse(iterator3.Current.GetAttribute("Latitude", ""))));
                        myCommand.Parameters.AddWithValue("@velocidadeLevantamento", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("Velocidade", ""))));
                        myCommand.Parameters.AddWithValue("@sensores", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("Sensores", ""))));
                        myCommand.Parameters.AddWithValue("@rumo", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("Rumo", ""))));
                        myCommand.Parameters.AddWithValue("@cobertura", DBNullValidator.DBNull(Boolean.Parse(iterator3.Current.GetAttribute("Cobertura", ""))));

                        myCommand.ExecuteNonQuery();
                    }

                    // RotaSMS
                    iterator2 = iterator.Current.SelectChildren("RotaSMS", "");
                    iterator2.MoveNext();

                    // Unlike the sections above, RotaSMSPosition elements sit directly under the
                    // first RotaSMS element, with no extra container level.
                    iterator3 = iterator2.Current.SelectChildren("RotaSMSPosition", "");

                    // IDENTITY_INSERT is switched on in the same batch so the exported ID keeps
                    // its value, which later deletion by PK_ID relies on, and off again after
                    // it, since a session may have it on for one table only.
                    command = "SET IDENTITY_INSERT RotaSMS ON; INSERT INTO RotaSMS (ID, VeiculoID, ProvaID, SafetyBoxID, EtapaID, data, latitude, longitude, velocidade, rumo, altitude, satelites, inputs, outputs, customInput_1, customInput_2, razaoSMSID) VALUES(@ID, @VeiculoID, @ProvaID, @SafetyBoxID, @EtapaID, @data, @latitude, @longitude, @velocidade, @rumo, @altitude, @satelites, @inputs, @outputs, @customInput_1, @customInput_2, @razaoSMSID); SET IDENTITY_INSERT RotaSMS OFF";
                    
                    while (iterator3.MoveNext())
                    {
                        SqlCommand myCommand = new SqlCommand(command, con);

                        myCommand.Transaction = trans;

                        // The ID from the file is bound to @ID here, and the IDENTITY_INSERT
                        // switch in the command text lets that value be written.
                        myCommand.Parameters.AddWithValue("@ID", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("ID", ""))));
                        myCommand.Parameters.AddWithValue("@VeiculoID", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("VeiculoID", ""))));
                        myCommand.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(raceID));
                        myCommand.Parameters.AddWithValue("@SafetyBoxID", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("SafetyBoxID", ""))));
                        myCommand.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(stageID));
                        myCommand.Parameters.AddWithValue("@data", DBNullValidator.DBNull(DateTime.Parse(iterator3.Current.GetAttribute("Data", ""))));
                        myCommand.Parameters.AddWithValue("@latitude", DBNullValidator.DBNull(Double.Parse(iterator3.Current.GetAttribute("Latitude", ""))));
                        myCommand.Parameters.AddWithValue("@longitude", DBNullValidator.DBNull(Double.Parse(iterator3.Current.GetAttribute("Longitude", ""))));
                        myCommand.Parameters.AddWithValue("@velocidade", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("Velocidade", ""))));
                        myCommand.Parameters.AddWithValue("@rumo", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("Rumo", ""))));
                        // Altitude is parsed as a double, while the other device counters in this
                        // row are parsed as integers.
                        myCommand.Parameters.AddWithValue("@altitude", DBNullValidator.DBNull(Double.Parse(iterator3.Current.GetAttribute("Altitude", ""))));
                        myCommand.Parameters.AddWithValue("@satelites", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("Satelites", ""))));
                        myCommand.Parameters.AddWithValue("@inputs", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("Inputs", ""))));
                        myCommand.Parameters.AddWithValue("@outputs", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("Outputs", ""))));
                        myCommand.Parameters.AddWithValue("@customInput_1", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("CustomInput1", ""))));
                        myCommand.Parameters.AddWithValue("@customInput_2", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("CustomInput2", ""))));
                        myCommand.Parameters.AddWithValue("@razaoSMSID", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("RazaoSMSID", ""))));
                        
                        myCommand.ExecuteNonQuery();
                    }

                    // RotaGPS
                    iterator2 = iterator.Current.SelectChildren("RotaGPS", "");
                    iterator2.MoveNext();

                    iterator3 = iterator2.Current.SelectChildren("RotaGPSPosition", "");

                    // Same identity-insert pattern as RotaSMS. In place of razaoSMSID, these rows
                    // add logComunicacaoID, sensores and cobertura.
                    command = "SET IDENTITY_INSERT RotaGPS ON; INSERT INTO RotaGPS (ID, VeiculoID, ProvaID, SafetyBoxID, EtapaID, data, latitude, longitude, velocidade, rumo, altitude, satelites, inputs, outputs, customInput_1, customInput_2, logComunicacaoID, sensores, cobertura) VALUES(@ID, @VeiculoID, @ProvaID, @SafetyBoxID, @EtapaID, @data, @latitude, @longitude, @velocidade, @rumo, @altitude, @satelites, @inputs, @outputs, @customInput_1, @customInput_2, @logComunicacaoID, @sensores, @cobertura); SET IDENTITY_INSERT RotaGPS OFF";

                    while (iterator3.MoveNext())
                    {
                        SqlCommand myCommand = new SqlCommand(command, con);

                        myCommand.Transaction = trans;

                        myCommand.Parameters.AddWithValue("@ID", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("ID", ""))));
                        myCommand.Parameters.AddWithValue("@VeiculoID", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("VeiculoID", ""))));
                        myCommand.Parameters.AddWithValue("@ProvaID", DBNullValidator.DBNull(raceID));
                        myCommand.Parameters.AddWithValue("@SafetyBoxID", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("SafetyBoxID", ""))));
                        myCommand.Parameters.AddWithValue("@EtapaID", DBNullValidator.DBNull(stageID));
                        myCommand.Parameters.AddWithValue("@data", DBNullValidator.DBNull(DateTime.Parse(iterator3.Current.GetAttribute("Data", ""))));
                        myCommand.Parameters.AddWithValue("@latitude", DBNullValidator.DBNull(Double.Parse(iterator3.Current.GetAttribute("Latitude", ""))));
                        myCommand.Parameters.AddWithValue("@longitude", DBNullValidator.DBNull(Double.Parse(iterator3.Current.GetAttribute("Longitude", ""))));
                        myCommand.Parameters.AddWithValue("@velocidade", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("Velocidade", ""))));
                        myCommand.Parameters.AddWithValue("@rumo", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("Rumo", ""))));
                        myCommand.Parameters.AddWithValue("@altitude", DBNullValidator.DBNull(Double.Parse(iterator3.Current.GetAttribute("Altitude", ""))));
                        myCommand.Parameters.AddWithValue("@satelites", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("Satelites", ""))));
                        myCommand.Parameters.AddWithValue("@inputs", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("Inputs", ""))));
                        myCommand.Parameters.AddWithValue("@outputs", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("Outputs", ""))));
                        myCommand.Parameters.AddWithValue("@customInput_1", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("CustomInput1", ""))));
                        myCommand.Parameters.AddWithValue("@customInput_2", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("CustomInput2", ""))));
                        myCommand.Parameters.AddWithValue("@logComunicacaoID", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("LogComunicacaoID", ""))));
                        myCommand.Parameters.AddWithValue("@sensores", DBNullValidator.DBNull(Int32.Parse(iterator3.Current.GetAttribute("Sensores", ""))));
                        myCommand.Parameters.AddWithValue("@cobertura", DBNullValidator.DBNull(Boolean.Parse(iterator3.Current.GetAttribute("Cobertura", ""))));

                        myCommand.ExecuteNonQuery();
                    }
                }

                // Committed once, after every section of every stage has been inserted. An error
                // anywhere before this point leaves no row from this file in the database.
                trans.Commit();
                log.DebugFormat("ImportRace succeded [{0}]", filepath);
            }
            catch (SqlException ex)
            {
                if (trans != null)
                {
                    trans.Rollback();
                }

                // As in the delete methods, only the SQL Server error number is passed on, inside
                // DBMessage.
                throw new DBMessage(ex.Number);
            }
            catch (Exception)
            {
                if (trans != null)
                {
                    trans.Rollback();
                }
                throw;
            }
            finally
            {
                // Closes the connection whether the import committed or rolled back.
                if (con != null && con.State == System.Data.ConnectionState.Open)
                {
                    con.Close();
                }
            }
        }
    }
}
