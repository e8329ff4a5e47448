namespace SRODL.ClassDefinition.Protocolos
{
    /// <summary>
    /// A communication protocol.
    /// </summary>
    public interface IProtocolo
    {
        string Designacao { get; set; }
        int Handler { get; set; }
        int PK_ID { get; set; }
    }

    /// <summary>
    /// A communication protocol and its handler.
    /// </summary>
    public class Protocolo : IProtocolo
    {
        public string Designacao { get; set; }
        public int Handler { get; set; }
        public int PK_ID { get; set; }
    }
}
