/*
 * Gives read-only access to the EstadoParticipacao table: GetAllObjects returns every row, and the
 * GetEstadoParticipacaoByID overloads return one row or null. Insert, Delete and Update exist to
 * satisfy IDALStructure and throw InvalidOperationException without touching the database. The
 * read methods handle the connection the same way as DALEstadoEtapaProva: get it from
 * DALConnectionManager, open it when needed, turn a SqlException into DBMessage and close the
 * connection in finally.
 */
namespace TELNELIO.Provas
{
    using System;
    using System.Collections;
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

    public class DALEstadoParticipacao : IDALEstadoParticipacao, IDALStructure
    {
        private IEstadoParticipacao pEstadoParticipacao;
        private ISRLog log;

        public DALEstadoParticipacao(IEstadoParticipacao pEstadoParticipacao)
        {
            this.log = SRLogManager.GetCommonLogger();
            this.log.Debug("creating object DALEstadoParticipacao");

            this.pEstadoParticipacao = pEstadoParticipacao;
        }

        #region IDALStructure Members

        /// <summary>
        /// All three write methods always throw, so code that treats IDALStructure objects alike
        /// must not call them on this class.
        /// </summary>
        public void Insert()
        {
            throw new InvalidOperationException();
        }


        public void Delete()
        {
            throw new InvalidOperationException();
        }

        public void Update()
        {
            throw new InvalidOperationException();
        }


        public ArrayList GetAllObjects()
        {
            SqlConnection myConnection = null;
            ArrayList estadoParticipacoes = new ArrayList();

            try
            {
                // A failure here, including a SqlException from Open, becomes
                // CannotConnectException and passes the outer catch blocks unchanged.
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

                // Read by position: column 0 must be the integer ID and column 1 the state text,
                // and an empty table yields an empty list.
                SqlCommand command = new SqlCommand("SELECT * FROM EstadoParticipacao", myConnection);
                SqlDataReader reader = command.ExecuteReader();
                SmartDataReader sreader = new SmartDataReader(reader);

                while (sreader.Read())
                {
                    IEstadoParticipacao tempEstadoParticipacao = new EstadoParticipacao(sreader.GetInt32(0), sreader.GetString(1));
                    estadoParticipacoes.Add(tempEstadoParticipacao);
                }

                log.Debug(string.Format("Returning {0} EstadoParticipacao", estadoParticipacoes.Count));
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
                // Closes the connection on success and on every exception; the check for null
                // covers a failed DALConnectionManager call.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                }
            }

            return estadoParticipacoes;
        }

        /// <summary>
        /// The enum is cast to its integer value, which must match the EstadoParticipacaoID stored
        /// in the table.
        /// </summary>
        public IEstadoParticipacao GetEstadoParticipacaoByID(EstadoParticipacaoEnum EstadoParticipacaoID)
        {
            return this.GetEstadoParticipacaoByID((int)EstadoParticipacaoID);
        }

        public IEstadoParticipacao GetEstadoParticipacaoByID(int EstadoParticipacaoID)
        {
            SqlConnection myConnection = null;
            EstadoParticipacao tempEstadoParticipacao = null;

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

                SqlCommand command = new SqlCommand("SELECT EstadoParticipacaoID, estado FROM EstadoParticipacao where EstadoParticipacaoID = @ID", myConnection);
                command.Parameters.AddWithValue("@ID", EstadoParticipacaoID);
                SqlDataReader reader = command.ExecuteReader();
                SmartDataReader sreader = new SmartDataReader(reader);

                // Only the first matching row is used; with no match the method returns null.
                if (sreader.Read())
                {
                    tempEstadoParticipacao = new EstadoParticipacao(sreader.GetInt32(0), sreader.GetString(1));
                    log.DebugFormat("Returning EstadoParticipacao {0}", tempEstadoParticipacao.Estado);
                }
                else
                {
                    log.Debug("EstadoParticipacao Not Found");
                }
            }
            catch (SqlException e)
            {
                // Only the SqlException number is passed on in DBMessage.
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

            return tempEstadoParticipacao;
        }

        #endregion
    }
}
