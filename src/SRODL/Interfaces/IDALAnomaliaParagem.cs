using System.Collections;

namespace SRODL.Interfaces
{
    /// <summary>
    /// Data access for stop anomalies.
    /// </summary>
    public interface IDALAnomaliaParagem
    {
        ArrayList GetAnomaliaParagemByProvaID(int provaID, int etapaID);
    }
}
