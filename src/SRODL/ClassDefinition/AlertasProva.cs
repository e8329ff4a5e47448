namespace SRODL.ClassDefinition
{
    /// <summary>
    /// An alert enabled for a safety box in a race.
    /// </summary>
    public interface IAlertasProva
    {
        int ProvaID { get; set; }
        int SafetyBoxID { get; set; }
        string Valor { get; set; }
        int ProtocoloID { get; set; }
        bool Activo { get; set; }
    }

    /// <summary>
    /// An alert setting for a safety box in a race.
    /// </summary>
    public class AlertasProva : IAlertasProva
    {
        public int ProvaID { get; set; }
        public int SafetyBoxID { get; set; }
        public string Valor { get; set; }
        public int ProtocoloID { get; set; }
        public bool Activo { get; set; }
    }
}
