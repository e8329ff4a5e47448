/*
 * Declares driver access and extends IDALStructure: a lookup by ID, plus two race-scoped ArrayList
 * queries, one of which also takes a driver ID.
 */
using System.Collections;

using SRODL.ClassDefinition.Pilotos;
using TELNELIO;

namespace SRODL.Interfaces.Piloto
{
    /// <summary>
    /// Data access for drivers.
    /// </summary>
    public interface IDALPiloto : IDALStructure
    {
        IPiloto GetPilotoByID(int PilotoID);
        ArrayList GetPilotosNotInProva(int provaID);
        ArrayList GetPilotosNotInProva(int provaID, int pilotoID);
    }
}
