namespace SRODL.ClassDefinition.Provas
{
    /// <summary>
    /// A parameter value of a command configured for a safety box.
    /// </summary>
    public interface IConfigSBDetalhe
    {
        int DispositivoID { get; }
        int ComandoID { get; }
        int ProtocoloID { get; }
        int ParametroID { get; }
        string ParamValue { get; }
        string Observacoes { get; }
    }

    /// <summary>
    /// A parameter value of a safety box command configuration.
    /// </summary>
    public class ConfigSBDetalhe : IConfigSBDetalhe
    {
        public int DispositivoID { get; set; }
        public int ComandoID { get; set; }
        public int ProtocoloID { get; set; }
        public int ParametroID { get; set; }
        public string ParamValue { get; set; }
        public string Observacoes { get; set; }

        public ConfigSBDetalhe(int dispositivoID, int comandoID, int protocoloID, int parametroID, string paramValue, string obs)
        {
            DispositivoID = dispositivoID;
            ComandoID = comandoID;
            ProtocoloID = protocoloID;
            ParametroID = parametroID;
            ParamValue = paramValue;
            Observacoes = obs;
        }
    }
}
