using System;

namespace SRODL.ClassDefinition.Recibos
{
    /// <summary>
    /// A deposit paid for a race participation.
    /// </summary>
    public interface ICaucao
    {
        int ProvaID { get; set; }
        int VeiculoID { get; set; }
        int SafetyBoxID { get; set; }
        bool Original { get; set; }
        DateTime Data { get; set; }
        double Valor { get; set; }
        bool Numerario { get; set; }
        int ChequeID { get; set; }
        string Contacto { get; set; }
        int CaucaoID { get; set; }
    }

    /// <summary>
    /// A deposit for a vehicle in a race, paid in cash or by cheque.
    /// </summary>
    public class Caucao : ICaucao
    {
        public int ProvaID { get; set; }
        public int VeiculoID { get; set; }
        public int SafetyBoxID { get; set; }
        public bool Original { get; set; }
        public DateTime Data { get; set; }
        public double Valor { get; set; }
        public bool Numerario { get; set; }
        public int ChequeID { get; set; }
        public string Contacto { get; set; }
        public int CaucaoID { get; set; }
    }
}
