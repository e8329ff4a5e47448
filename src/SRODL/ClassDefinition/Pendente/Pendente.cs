using System;

namespace SRODL.ClassDefinition.Pendente
{
    /// <summary>
    /// A message waiting to be sent.
    /// </summary>
    public interface IPendente
    {
        int ProvaID { get; set; }
        int ModoSaida { get; set; }
        int Protocolo { get; set; }
        string Destino { get; set; }
        string Comando { get; set; }
        DateTime Data { get; set; }
        int TipoComando { get; set; }
        int PendenteID { get; set; }
    }

    /// <summary>
    /// A pending outgoing message, with its output mode, destination and command.
    /// </summary>
    public class Pendente : IPendente
    {
        public int ProvaID { get; set; }
        public int ModoSaida { get; set; }
        public int Protocolo { get; set; }
        public string Destino { get; set; }
        public string Comando { get; set; }
        public DateTime Data { get; set; }
        public int TipoComando { get; set; }
        public int PendenteID { get; set; }
    }
}
