/*
 * Declares infraction access by race and stage: ArrayList reads, optionally narrowed by infraction
 * kind, zone and vehicle; a bulk insert of an ArrayList for one vehicle and kind; and a delete by
 * those same four keys.
 */
using System.Collections;

namespace SRODL.Interfaces.Rotas
{
    /// <summary>
    /// Data access for infractions.
    /// </summary>
    public interface IDALInfraccao
    {
        ArrayList GetInfraccaoByProvaID(int ProvaID, int EtapaID);
        void BulkInsert(int ProvaID, int EtapaID, int VeiculoID, int TipoInfraccaoID, ArrayList ListaInfraccoes);
        ArrayList GetInfraccoesByZonaParticipante(int ProvaID, int EtapaID, int ZonaID, int VeiculoID, int tipoInfraccao);
        ArrayList GetParticipacaoProvaComInfraccoes(int ProvaID, int EtapaID, int ZonaID);
        ArrayList GetInfraccaoByProvaIDAndTipoInfraccaoID(int ProvaID, int EtapaID, int TipoInfraccaoID);
        void deleteByProvaAndEtapaAndVeiculoAndTipoInfraccao(int ProvaID, int EtapaID, int VeiculoID, int tipoInfraccao);
    }
}
