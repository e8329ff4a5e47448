using SRODL.ClassDefinition.Provas;
using SRODL.Enums;

namespace SRODL.Interfaces.Provas
{
    /// <summary>
    /// Data access for race participation states.
    /// </summary>
    public interface IDALEstadoParticipacao
    {
        IEstadoParticipacao GetEstadoParticipacaoByID(EstadoParticipacaoEnum EstadoParticipacaoID);
        IEstadoParticipacao GetEstadoParticipacaoByID(int EstadoParticipacaoID);
    }
}
