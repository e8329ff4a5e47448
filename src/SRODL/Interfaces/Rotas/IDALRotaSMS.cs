/*
 * Declares per-race reads of SMS positions: the latest positions by stage and participation state,
 * int lookups from sender or unit to safety box and from safety box to vehicle, and an ArrayList
 * by stage.
 */
using System.Collections;
using System.Collections.Generic;

using SRODL.ClassDefinition.Rotas;
using SRODL.Enums;

namespace SRODL.Interfaces.Rotas
{
    /// <summary>
    /// Data access for positions received by SMS.
    /// </summary>
    public interface IDALRotaSMS
    {
        Dictionary<int, IRotaSMS> ObterUltimasPosicoes(int provaID, int etapaID, EstadoParticipacaoEnum estado);
        int GetSafetyBoxIDFromSender(int provaID, string sender);
        int GetVeiculoIDFromSafetyBox(int provaID, int safetyBox);
        int GetSafetyBoxIDFromUnit(int provaID, string unit);
        ArrayList GetByProvaEtapaID(int provaID, int etapaID);
    }
}
