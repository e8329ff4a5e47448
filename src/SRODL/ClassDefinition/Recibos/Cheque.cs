/*
 * Describes a cheque record whose members have setters on both interface and class, so it is
 * filled by object initialisers or property assignment; no constructor is declared, so only the
 * default one exists.
 */
using System;

namespace SRODL.ClassDefinition.Recibos
{
    /// <summary>
    /// A cheque.
    /// </summary>
    public interface ICheque
    {
        string Numero { get; set; }
        int BancoID { get; set; }
        double Valor { get; set; }
        string Titular { get; set; }
        DateTime Data { get; set; }
        DateTime DataEntrega { get; set; }
        DateTime DataRecepcao { get; set; }
        string Obs { get; set; }
        int ChequeID { get; set; }
    }

    /// <summary>
    /// A cheque, with its bank, amount, holder and dates.
    /// </summary>
    public class Cheque : ICheque
    {
        public string Numero { get; set; }
        public int BancoID { get; set; }
        public double Valor { get; set; }
        public string Titular { get; set; }
        public DateTime Data { get; set; }
        /// <summary>
        /// DateTime is a value type, so a date never assigned reads as DateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime DataEntrega { get; set; }
        public DateTime DataRecepcao { get; set; }
        public string Obs { get; set; }
        public int ChequeID { get; set; }
    }
}
