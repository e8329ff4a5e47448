/*
 * Records one communication with a vehicle in a race stage. It keeps the start and end times, the
 * phone number, the command sent and the answer received, their type ids, and whether the exchange
 * succeeded.
 */
using System;

namespace SRODL.ClassDefinition.Logs
{
    /// <summary>
    /// A logged communication with a vehicle.
    /// </summary>
    public interface ILogComunicacao
    {
        int ProvaID { get; set; }
        int EtapaID { get; set; }
        /// <summary>
        /// Nothing here requires DataFim to fall after DataInicio.
        /// </summary>
        DateTime DataInicio { get; set; }
        DateTime DataFim { get; set; }
        string NumTelefone { get; set; }
        int VeiculoID { get; set; }
        int TipoComandoID { get; set; }
        string ComandoEnviado { get; set; }
        int TipoComunicacaoID { get; set; }
        string ComandoRecebido { get; set; }
        bool Sucesso { get; set; }
        int PK_ID { get; set; }
    }

    /// <summary>
    /// A communication log entry: the command sent, the answer received and whether it succeeded.
    /// </summary>
    public class LogComunicacao : ILogComunicacao
    {
        /// <summary>
        /// There is no constructor, so a new entry starts with zero ids, null strings,
        /// DateTime.MinValue for both dates and Sucesso false.
        /// </summary>
        public int ProvaID { get; set; }
        public int EtapaID { get; set; }
        public DateTime DataInicio { get; set; }
        public DateTime DataFim { get; set; }
        public string NumTelefone { get; set; }
        public int VeiculoID { get; set; }
        public int TipoComandoID { get; set; }
        public string ComandoEnviado { get; set; }
        public int TipoComunicacaoID { get; set; }
        public string ComandoRecebido { get; set; }
        public bool Sucesso { get; set; }
        public int PK_ID { get; set; }
    }
}
