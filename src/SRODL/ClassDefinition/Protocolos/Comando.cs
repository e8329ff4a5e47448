namespace SRODL.ClassDefinition.Protocolos
{
    /// <summary>
    /// A command of a communication protocol.
    /// </summary>
    public interface IComando
    {
        string Designacao { get; set; }
        int CommandoID { get; set; }
        int ProtocoloID { get; set; }
        int TipoComando { get; set; }
        string FriendlyName { get; set; }
        string CommandSTR { get; set; }
        string Example { get; set; }
    }

    /// <summary>
    /// A protocol command, with its text and example.
    /// </summary>
    public class Comando : IComando
    {
        public string Designacao { get; set; }
        public int CommandoID { get; set; }
        public int ProtocoloID { get; set; }
        public int TipoComando { get; set; }
        public string FriendlyName { get; set; }
        public string CommandSTR { get; set; }
        public string Example { get; set; }
    }
}
