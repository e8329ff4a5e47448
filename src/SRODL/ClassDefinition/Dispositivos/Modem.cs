namespace SRODL.ClassDefinition.Dispositivos
{
    /// <summary>
    /// A modem device.
    /// </summary>
    public interface IModem
    {
        string Designacao { get; set; }
        int MarcaID { get; set; }
        string IMEI { get; set; }
        string Baudrate { get; set; }
        int Handler { get; set; }
        int PK_ID { get; set; }
        bool Activo { get; set; }
        string PortaCOM { get; set; }
    }

    /// <summary>
    /// A modem device, with its IMEI, serial port and baud rate.
    /// </summary>
    public class Modem : IModem
    {
        public string Designacao { get; set; }
        public int MarcaID { get; set; }
        public string IMEI { get; set; }
        public string Baudrate { get; set; }
        public int Handler { get; set; }
        public int PK_ID { get; set; }
        public bool Activo { get; set; }
        public string PortaCOM { get; set; }
    }
}
