/*
 * Declares radar-zone access per race and stage: an ArrayList listing, a bulk insert of an
 * ArrayList, and a lookup by position.
 */
using System.Collections;

using SRODL.ClassDefinition.Rotas;

namespace SRODL.Interfaces.Rotas
{
    /// <summary>
    /// Data access for radar zones.
    /// </summary>
    public interface IDALZonaRadar
    {
        ArrayList GetZonasRadar(int ProvaID, int EtapaID);
        void BulkInsert(int ProvaID, int EtapaID, ArrayList objs);
        IZonaRadar GetZonaRadarByPosicaoID(int ProvaID, int EtapaID, int Posicao);
    }
}
