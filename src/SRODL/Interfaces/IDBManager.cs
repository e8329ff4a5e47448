using System.Collections.Generic;

using SRODL.ClassDefinition.Rotas;

namespace SRODL.Interfaces
{
    /// <summary>
    /// Maintenance operations on the race database.
    /// </summary>
    public interface IDBManager
    {
        void DeleteExportedRace(int iRaceID);
        void DeleteRotaGPSErrors(int iRaceID, int iStageID, int iPartID, List<IRotaGPS> errors);
        void ImportRace(string filepath);
    }
}
