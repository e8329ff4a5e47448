/*
 * A driver's identity and contact details, with an id and driver number. The last team is
 * write-only through IPiloto.
 */
namespace SRODL.ClassDefinition.Pilotos
{
    /// <summary>
    /// A driver.
    /// </summary>
    public interface IPiloto
    {
        string Nome { get; set; }
        string BI { get; set; }
        string Contribuinte { get; set; }
        string Morada { get; set; }
        string Telefone { get; set; }
        string NumeroPiloto { get; set; }
        int PK_ID { get; set; }
        /// <summary>
        /// The interface gives no getter, so reading the last team needs a Piloto reference.
        /// </summary>
        string UltimaEquipa { set; }
    }

    /// <summary>
    /// A driver, with personal details and driver number.
    /// </summary>
    public class Piloto : IPiloto
    {
        /// <summary>
        /// There is no constructor, so every string starts null and PK_ID starts at 0.
        /// </summary>
        public string Nome { get; set; }
        public string BI { get; set; }
        public string Contribuinte { get; set; }
        public string Morada { get; set; }
        public string Telefone { get; set; }
        public string NumeroPiloto { get; set; }
        public int PK_ID { get; set; }
        public string UltimaEquipa { get; set; }
    }
}
