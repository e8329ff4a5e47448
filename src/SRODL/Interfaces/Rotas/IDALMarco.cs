/*
 * Declares route-marker access per race and stage and extends IDALStructure. It has three
 * ArrayList listings, a lookup by marker ID and a bulk insert. GetApproxRotaID takes latitude and
 * longitude and returns an IRotaGPS, not a marker.
 */
using System.Collections;

using SRODL.ClassDefinition.Rotas;
using TELNELIO;

namespace SRODL.Interfaces.Rotas
{
    /// <summary>
    /// Data access for route markers.
    /// </summary>
    public interface IDALMarco : IDALStructure
    {
        ArrayList GetMarcosByProvaID(int ProvaID, int EtapaID);
        ArrayList GetExcludeMarcosByProvaID(int ProvaID, int EtapaID);
        ArrayList GetCheckpointMarcosByProvaID(int ProvaID, int EtapaID);
        IMarco GetMarcosByProvaIDAndMarcoID(int ProvaID, int EtapaID, int marcoID);
        void BulkInsert(int ProvaID, int EtapaID, ArrayList objs);
        IRotaGPS GetApproxRotaID(int ProvaID, int EtapaID, double latitude, double longitude);
    }
}
