/*
 * Declares race-participation access on top of IDALStructure. ArrayList reads are scoped by race,
 * and some are filtered by state, by Caucao, or by stage and radar zone. A single lookup works by
 * race and vehicle, and an Update takes one participation.
 */
using System.Collections;

using SRODL.ClassDefinition.Provas;
using SRODL.Enums;
using TELNELIO;

namespace SRODL.Interfaces.Provas
{
    /// <summary>
    /// Data access for race participations.
    /// </summary>
    public interface IDALParticipacaoProva : IDALStructure
    {
        ArrayList GetParticipacaoProvaByProvaID(int provaID);
        ArrayList GetParticipacaoProvaByEstadoParticipacao(int provaID, EstadoParticipacaoEnum estadoID);
        IParticipacaoProva GetParticipacaoProvaByVeiculoID(int provaID, int veiculoID);
        void Update(IParticipacaoProva nova);
        ArrayList GetParticipacaoProvaWithoutCaucao(int ProvaID);
        ArrayList GetParticipacaoProvaWithoutCaucao(int ProvaID, int veiculoID);
        ArrayList GetParticipacaoProvaWithInfraccoes(int ProvaID, int EtapaID, int ZonaRadarID);
    }
}
