namespace SRODL.ClassDefinition
{
    /// <summary>
    /// A command that belongs to a configuration list.
    /// </summary>
    public interface IConfiguracaoComando
    {
        int ListaID { get; set; }
        int ComandoID { get; set; }
        int ProtocoloID { get; set; }
    }

    /// <summary>
    /// A command of a configuration list for a protocol.
    /// </summary>
    public class ConfiguracaoComando : IConfiguracaoComando
    {
        public int ListaID { get; set; }
        public int ComandoID { get; set; }
        public int ProtocoloID { get; set; }
    }
}
