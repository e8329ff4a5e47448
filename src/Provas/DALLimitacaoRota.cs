/*
 * Reads and replaces rows of the LimitacaoHorasRota table, each tying a prova, etapa, vehicle and
 * pilot to a start and end time. GetLimitacaoRotaByVeiculoID returns every row for one prova and
 * vehicle across all etapas. Update replaces the row set for one prova and etapa in a single
 * transaction, first deleting and then inserting one row per item. The four IDALStructure members
 * throw NotSupportedException. Connection handling works the same way as in the other data classes
 * here.
 */
namespace TELNELIO.Provas
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using log4net;
    using SafetyRally.Logger;
    using TELNELIO.ConnectionHelper;
    using TELNELIO.Utils;
    using SRODL.ClassDefinition.Provas;
    using SRODL.Enums;
    using SRODL.Exceptions.DAL;
    using SRODL.Interfaces.Provas;

    /// <summary>
    /// Has no fields, so one instance can serve any prova and vehicle; each method gets its keys as
    /// arguments.
    /// </summary>
    public class DALLimitacaoRota : IDALLimitacaoRota, IDALStructure
    {
        #region IDALLimitacaoRota Members

        public ArrayList GetLimitacaoRotaByVeiculoID(int provaID, int veiculoID)
        {
            SqlConnection myConnection = null;
            ArrayList difinicoes = new ArrayList();

            try
            {
                try
                {
                    myConnection = DALConnectionManager.GetInstance().Connection;

                    if (myConnection.State != ConnectionState.Open)
                    {
                        myConnection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                // Filters on prova and vehicle only, so rows for every etapa and pilot of that
                // vehicle come back, with no ORDER BY.
                SqlCommand command = new SqlCommand("SELECT provaid, etapaid, veiculoid, pilotoid, Seq, hini, hfim FROM LimitacaoHorasRota where provaid = @ID and veiculoid = @vID ", myConnection);
                command.Parameters.AddWithValue("@ID", provaID);
                command.Parameters.AddWithValue("@vID", veiculoID);
                SqlDataReader reader = command.ExecuteReader();
                SmartDataReader sreader = new SmartDataReader(reader);
                while (sreader.Read())
                {
                    ILimitacaoRota def = new LimitacaoRota();

                    // Columns are read by their position in the SELECT list: Seq at index 4 fills
                    // Sequencia, and hini and hfim at 5 and 6 fill the two times.
                    def.ProvaID = sreader.GetInt32(0);
                    def.EtapaID = sreader.GetInt32(1);
                    def.VeiculoID = sreader.GetInt32(2);
                    def.PilotoID = sreader.GetInt32(3);
                    def.Sequencia = sreader.GetInt32(4);
                    def.HoraInicio = sreader.GetDateTime(5);
                    def.HoraFIm = sreader.GetDateTime(6);

                    difinicoes.Add(def);
                }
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
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                }
            }

            return difinicoes;
        }

        /// <summary>
        /// An empty nova just deletes every row for provaID and etapaID and then commits. A null
        /// nova throws at the foreach, which rolls back the delete.
        /// </summary>
        public void Update(List<ILimitacaoRota> nova, int provaID, int etapaID)
        {
            SqlConnection myConnection = null;
            SqlTransaction transaction = null;

            try
            {
                try
                {
                    myConnection = DALConnectionManager.GetInstance().Connection;

                    if (myConnection.State != ConnectionState.Open)
                    {
                        myConnection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new CannotConnectException(e);
                }

                // The delete and every insert share this transaction, so a failed insert also
                // undoes the delete.
                transaction = myConnection.BeginTransaction();

                SqlCommand command = new SqlCommand("DELETE from dbo.LimitacaoHorasRota where provaid = @provaID and  etapaid = @etapaID", myConnection);
                // While a local transaction is pending, ADO.NET requires each command on the
                // connection to have it assigned, or execution throws InvalidOperationException.
                command.Transaction = transaction;
                command.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(provaID));
                command.Parameters.AddWithValue("@etapaID", DBNullValidator.DBNull(etapaID));
                command.ExecuteNonQuery();

                foreach (ILimitacaoRota p in nova)
                {
                    command = new SqlCommand("insert into dbo.LimitacaoHorasRota (provaid, etapaid, veiculoid, pilotoid, hini, hfim) values(@provaID, @etapaID, @veiculoID, @pilotoID, @hini, @hfim)", myConnection);
                    command.Transaction = transaction;

                    // Int32.MinValue is stored as -1. The change is written into the caller's item
                    // and stays there even if the transaction is later rolled back.
                    if (p.PilotoID == Int32.MinValue)
                        p.PilotoID = -1;

                    // Each row is written with the item's own ProvaID and EtapaID, not the method
                    // arguments, so items for another prova or etapa land outside the set just
                    // deleted.
                    command.Parameters.AddWithValue("@provaID", DBNullValidator.DBNull(p.ProvaID));
                    command.Parameters.AddWithValue("@etapaID", DBNullValidator.DBNull(p.EtapaID));
                    command.Parameters.AddWithValue("@veiculoID", DBNullValidator.DBNull(p.VeiculoID));
                    command.Parameters.AddWithValue("@pilotoID", DBNullValidator.DBNull(p.PilotoID));
                    command.Parameters.AddWithValue("@hini", DBNullValidator.DBNull(p.HoraInicio));
                    command.Parameters.AddWithValue("@hfim", DBNullValidator.DBNull(p.HoraFIm));


                    int retVal = -1;

                    // ExecuteNonQuery returns the number of affected rows here, so each insert
                    // must affect exactly 1 row. Otherwise NotInsertedException is thrown and the
                    // delete and any earlier inserts are rolled back.
                    retVal = command.ExecuteNonQuery();

                    if (retVal != 1)
                    {
                        throw new NotInsertedException("Participacao Prova");
                    }
                }

                // Reached only after the delete and every insert have succeeded.
                transaction.Commit();
            }
            catch (SqlException e)
            {
                // transaction is still null if BeginTransaction itself failed, and then there is
                // nothing to roll back.
                if (transaction != null)
                    transaction.Rollback();

                throw new DBMessage(e.Number);
            }
            catch (Exception)
            {
                // Catches NotInsertedException and the NullReferenceException from a null list;
                // CannotConnectException arrives before any transaction exists and skips the
                // rollback.
                if (transaction != null)
                    transaction.Rollback();

                throw;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                }
            }
        }

        #endregion

        #region IDALStructure Members

        /// <summary>
        /// All four members throw NotSupportedException, so this class's data is reached only
        /// through GetLimitacaoRotaByVeiculoID and Update(List, int, int).
        /// </summary>
        public void Insert()
        {
            throw new NotSupportedException();
        }

        public void Delete()
        {
            throw new NotSupportedException();
        }

        public void Update()
        {
            throw new NotSupportedException();
        }

        public ArrayList GetAllObjects()
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
