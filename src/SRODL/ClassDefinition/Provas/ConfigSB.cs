using System;

namespace SRODL.ClassDefinition.Provas
{
    /// <summary>
    /// A command configured for a safety box.
    /// </summary>
    public interface IConfigSB
    {
        int DispositivoID { get; }
        int ComandoID { get; }
        int ProtocoloID { get; }
        string Descricao { get; }
        DateTime Data { get; }
    }

    /// <summary>
    /// A command configured for a safety box, with its description and date.
    /// </summary>
    public class ConfigSB : IConfigSB
    {
        public int DispositivoID { get; set; }
        public int ComandoID { get; set; }
        public int ProtocoloID { get; set; }
        public string Descricao { get; set; }
        public DateTime Data { get; set; }

        public ConfigSB(int dispositivoID, int comandoID, int protocoloID, string descricao, DateTime data)
        {
            DispositivoID = dispositivoID;
            ComandoID = comandoID;
            ProtocoloID = protocoloID;
            Descricao = descricao;
            Data = data;
        }
    }
}
