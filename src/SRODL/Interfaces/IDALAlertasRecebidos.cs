using System.Collections.Generic;

using SRODL.ClassDefinition;
using SRODL.Enums;

namespace SRODL.Interfaces
{
    /// <summary>
    /// Reads the latest alerts received from vehicles.
    /// </summary>
    public interface IDALAlertasRecebidos
    {
        Dictionary<int, IAlertaRecebido> GetUltimosAlertas(int ProvaID, int EtapaID, EstadoParticipacaoEnum estado);
    }
}
