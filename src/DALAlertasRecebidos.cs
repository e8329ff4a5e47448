/*
 * Loads, for one ProvaID, EtapaID and participation state, the latest alert rows from
 * [UltimosAlertas] and returns them keyed by the VeiculoID in column 1, one AlertaRecebido per
 * key. The class holds no record of its own; its only state is the logger, so one instance can
 * serve any number of queries. The query reads at READ UNCOMMITTED. The connection is opened only
 * when closed and closed in finally, and SQL errors are mapped to DBMessage, as in the other DAL
 * classes.
 */
namespace TELNELIO
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Collections;
    using System.Collections.Generic;
    using TELNELIO.Utils;
    using TELNELIO.ConnectionHelper;
    using SRODL.Interfaces;
    using SRODL.ClassDefinition;
    using SRODL.Exceptions.DAL;
    using SRODL.Enums;
    using SafetyRally.Logger;

    public class DALAlertasRecebidos : IDALAlertasRecebidos, IDALStructure {
        private ISRLog log;
        public DALAlertasRecebidos() {
            this.log = SRLogManager.GetCommonLogger();
            log.Debug("Creating object DALAlertasRecebidos");
        }

        #region IDALAlertasRecebidos Members

        /// <summary>
        /// The result is never null; with no matching rows it is an empty dictionary.
        /// </summary>
        public Dictionary<int, IAlertaRecebido> GetUltimosAlertas(int ProvaID, int EtapaID, EstadoParticipacaoEnum estado) {
            SqlConnection connection = null;
            Dictionary<int, IAlertaRecebido> dic = new Dictionary<int, IAlertaRecebido>();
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
                    // READ UNCOMMITTED lets the query read rows that other transactions have not
                    // committed and avoids waiting on their locks, so the result may contain data
                    // that is later rolled back.
                    SqlCommand com = new SqlCommand(
                        "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED; SELECT [ID]," +
                    "[VeiculoID],[ProvaID],[EtapaID],[data],[latitude],[longitude],[velocidade]," +
                    "[rumo],[altitude],[satelites],[Descricao],[Prioridade],[Som]" +
                    " FROM [UltimosAlertas] WHERE [ProvaID] = @provaID and [EtapaID] = @etapaID and [estadoparticipacaoID] = @estado",
                    connection);
                    com.Parameters.AddWithValue("@provaID", ProvaID);
                    com.Parameters.AddWithValue("@etapaID", EtapaID);
                    // The enum is bound as its underlying integer value and compared with
                    // estadoparticipacaoID.
                    com.Parameters.AddWithValue("@estado", estado);

                    //Execute the query
                    SqlDataReader reader = com.ExecuteReader();
                    SmartDataReader dataReader = new SmartDataReader(reader);
                    while (dataReader.Read()) {
                        // The dictionary key is column 1, VeiculoID.
                        int ParticipanteID = dataReader.GetInt32(1);
                        // Only the first row per key is kept. If two rows carry VeiculoID 7, the
                        // first becomes the entry and the second is skipped with an error log,
                        // leaving one entry for 7.
                        if (!dic.ContainsKey(ParticipanteID)) {
                        // Constructor arguments follow the SELECT order, ordinals 0 to 13, with
                        // Prioridade at 12 read as a 16-bit integer.
                        IAlertaRecebido ua = new AlertaRecebido(
                            dataReader.GetInt32(0),
                            dataReader.GetInt32(1),
                            dataReader.GetInt32(2),
                            dataReader.GetInt32(3),
                            dataReader.GetDateTime(4),
                            dataReader.GetDouble(5),
                            dataReader.GetDouble(6),
                            dataReader.GetInt32(7),
                            dataReader.GetInt32(8),
                            dataReader.GetDouble(9),
                            dataReader.GetInt32(10),
                            dataReader.GetString(11),
                            dataReader.GetInt16(12),
                            dataReader.GetString(13));
                            dic.Add(dataReader.GetInt32(1), ua);
                        } else {
                            log.ErrorFormat("View UltimosAlertas has returned two or more positions to the same participant");
                        }
                    }
                    // The count is the number of distinct keys, not rows read, since duplicates
                    // were dropped.
                    log.Debug(String.Format("Returning {0} AlertaRecebido", dic.Count));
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
            return dic;

        }

        #endregion

        #region IDALStructure Members

        void IDALStructure.Insert() {
            throw new Exception("The method or operation is not implemented.");
        }

        void IDALStructure.Delete() {
            throw new Exception("The method or operation is not implemented.");
        }

        void IDALStructure.Update() {
            throw new Exception("The method or operation is not implemented.");
        }

        ArrayList IDALStructure.GetAllObjects() {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
