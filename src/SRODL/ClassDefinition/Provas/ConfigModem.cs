namespace SRODL.ClassDefinition.Provas
{
    /// <summary>
    /// The operating mode of a modem in a race.
    /// </summary>
    public interface IConfigModem
    {
        int ProvaID { get; set; }
        int ModoID { get; set; }
        int DispositivoID { get; set; }
    }

    /// <summary>
    /// The operating mode assigned to a modem in a race.
    /// </summary>
    public class ConfigModem : IConfigModem
    {
        public int ProvaID { get; set; }
        public int ModoID { get; set; }
        public int DispositivoID { get; set; }

        public ConfigModem()
        {
        }

        public ConfigModem(int dispositivoID, int provaID, int modoID)
        {
            DispositivoID = dispositivoID;
            ProvaID = provaID;
            ModoID = modoID;
        }
    }
}
