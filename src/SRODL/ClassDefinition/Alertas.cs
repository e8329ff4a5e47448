namespace SRODL.ClassDefinition
{
    /// <summary>
    /// An alert type defined for a protocol.
    /// </summary>
    public interface IAlertas
    {
        string Valor { get; set; }
        int ProtocoloID { get; set; }
        string Descricao { get; set; }
        short Prioridade { get; set; }
        string Som { get; set; }
    }

    /// <summary>
    /// An alert type of a protocol, with its value, description, priority and sound.
    /// </summary>
    public class Alertas : IAlertas
    {
        public string Valor { get; set; }
        public int ProtocoloID { get; set; }
        public string Descricao { get; set; }
        public short Prioridade { get; set; }
        public string Som { get; set; }
    }
}
