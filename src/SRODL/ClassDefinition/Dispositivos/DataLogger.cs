namespace SRODL.ClassDefinition.Dispositivos
{
    /// <summary>
    /// A data logger device.
    /// </summary>
    public interface IDataLogger
    {
        int ProtocoloID { get; set; }
        string Designacao { get; set; }
        int MarcaID { get; set; }
        int PK_ID { get; set; }
        bool Activo { get; set; }
    }

    /// <summary>
    /// A data logger device, with its protocol and make.
    /// </summary>
    public class DataLogger : IDataLogger
    {
        public int ProtocoloID { get; set; }
        public string Designacao { get; set; }
        public int MarcaID { get; set; }
        public int PK_ID { get; set; }
        public bool Activo { get; set; }
    }
}
