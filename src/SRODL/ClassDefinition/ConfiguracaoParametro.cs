namespace SRODL.ClassDefinition
{
    /// <summary>
    /// A parameter value of a command in a configuration list.
    /// </summary>
    public interface IConfiguracaoParametro
    {
        int ListaID { get; set; }
        int ComandoID { get; set; }
        int ProtocoloID { get; set; }
        int ParametroID { get; set; }
        string Valor { get; set; }
    }

    /// <summary>
    /// The value of one command parameter in a configuration list.
    /// </summary>
    public class ConfiguracaoParametro : IConfiguracaoParametro
    {
        public int ListaID { get; set; }
        public int ComandoID { get; set; }
        public int ProtocoloID { get; set; }
        public int ParametroID { get; set; }
        public string Valor { get; set; }
    }
}
