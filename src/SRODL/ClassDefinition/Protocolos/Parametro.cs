namespace SRODL.ClassDefinition.Protocolos
{
    /// <summary>
    /// A parameter of a protocol command.
    /// </summary>
    public interface IParametro
    {
        int CommandoID { get; set; }
        int ProtocoloID { get; set; }
        string Nome { get; set; }
        string DefaultValue { get; set; }
        int TipoDados { get; set; }
        string Description { get; set; }
        int ParameterID { get; set; }
    }

    /// <summary>
    /// A parameter of a protocol command, with its data type and default value.
    /// </summary>
    public class Parametro : IParametro
    {
        public int CommandoID { get; set; }
        public int ProtocoloID { get; set; }
        public string Nome { get; set; }
        public string DefaultValue { get; set; }
        public int TipoDados { get; set; }
        public string Description { get; set; }
        public int ParameterID { get; set; }
    }
}
