namespace SRODL.ClassDefinition.Dispositivos
{
    /// <summary>
    /// A safety box, the tracking unit fitted to a vehicle.
    /// </summary>
    public interface ISafetyBox
    {
        int ProtocoloID { get; set; }
        string Designacao { get; set; }
        int MarcaID { get; set; }
        string Password { get; set; }
        bool UnirRota { get; set; }
        string UnitID { get; set; }
        bool ApagarPosicoes { get; set; }
        int Baudrate { get; set; }
        int PK_ID { get; set; }
        bool Activo { get; set; }
    }

    /// <summary>
    /// A safety box, the tracking unit fitted to a vehicle.
    /// </summary>
    public class SafetyBox : ISafetyBox
    {
        public int ProtocoloID { get; set; }
        public string Designacao { get; set; }
        public int MarcaID { get; set; }
        public string Password { get; set; }
        public bool UnirRota { get; set; }
        public string UnitID { get; set; }
        public bool ApagarPosicoes { get; set; }
        public int Baudrate { get; set; }
        public int PK_ID { get; set; }
        public bool Activo { get; set; }
    }
}
