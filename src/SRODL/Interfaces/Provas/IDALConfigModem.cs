using System.Collections;

using SRODL.ClassDefinition.Provas;

namespace SRODL.Interfaces.Provas
{
    /// <summary>
    /// Data access for the modem modes of a race.
    /// </summary>
    public interface IDALConfigModem
    {
        ArrayList GetConfigModemByProvaID(int provaID);
        void Update(IConfigModem novo);
        IConfigModem GetConfigModemByModemID(int provaID, int modemID);
    }
}
