using System.Collections;

using SRODL.ClassDefinition;

namespace SRODL.Interfaces
{
    /// <summary>
    /// Data access for the alerts enabled per safety box in a race.
    /// </summary>
    public interface IDALAlertasProva
    {
        ArrayList GetAlertasProvaByProvaAndSafetyBox(int ProvaID, int SafetyBoxID);
        IAlertasProva GetAlertasProvaByID(int ProvaID, int SafetyBoxID, string Valor);
    }
}
