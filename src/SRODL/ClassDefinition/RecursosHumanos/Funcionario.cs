/*
 * Describes an employee record; interface and class expose every member with a setter and no
 * constructor is declared, so an instance starts with null strings, a zero PK_ID and
 * DateTime.MinValue until assigned.
 */
using System;

namespace SRODL.ClassDefinition.RecursosHumanos
{
    /// <summary>
    /// An employee.
    /// </summary>
    public interface IFuncionario
    {
        string Nome { get; set; }
        string BI { get; set; }
        string Contribuinte { get; set; }
        string Morada { get; set; }
        string Telefone { get; set; }
        string NumeroFuncionario { get; set; }
        DateTime DataContratacao { get; set; }
        int PK_ID { get; set; }
    }

    /// <summary>
    /// An employee, with personal details and hiring date.
    /// </summary>
    public class Funcionario : IFuncionario
    {
        public string Nome { get; set; }
        public string BI { get; set; }
        public string Contribuinte { get; set; }
        public string Morada { get; set; }
        /// <summary>
        /// Telefone is a plain string, so no format is enforced here.
        /// </summary>
        public string Telefone { get; set; }
        public string NumeroFuncionario { get; set; }
        public DateTime DataContratacao { get; set; }
        public int PK_ID { get; set; }
    }
}
