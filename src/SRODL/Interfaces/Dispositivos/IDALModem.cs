/*
 * Declares modem data access: lookups of one modem by IMEI or ID, race-scoped queries taking a
 * race ID, and an insert driven by a list of card groups.
 */
using System.Collections;
using System.Collections.Generic;

using SRODL.ClassDefinition.Cartoes;
using SRODL.ClassDefinition.Dispositivos;
using SRODL.ClassDefinition.Provas;

namespace SRODL.Interfaces.Dispositivos
{
    /// <summary>
    /// Data access for modems.
    /// </summary>
    public interface IDALModem
    {
        IModem GetModemByIMEI(string imei);
        Dictionary<int, int> GetArrayDistinctBaudrates();
        Dictionary<string, IModem> GetActiveModems();
        IModem GetModemByID(int ModemID);
        /// <summary>
        /// Elements come back as object, so each caller must cast them.
        /// </summary>
        ArrayList GetFreeModems(int ProvaID);
        void InsertWithCards(List<ICartaoGrupo> cartoes);
        Dictionary<int, IConfigModem> GetProvaModems(int provaID);
        ArrayList GetModemsNotInProva(int provaID);
        ArrayList GetModemsNotInProva(int provaID, int modemID);
    }
}
