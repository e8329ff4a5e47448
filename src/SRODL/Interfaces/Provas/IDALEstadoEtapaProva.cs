using SRODL.ClassDefinition.Provas;
using SRODL.Enums;

namespace SRODL.Interfaces.Provas
{
    /// <summary>
    /// Data access for race stage states.
    /// </summary>
    public interface IDALEstadoEtapaProva
    {
        IEstadoEtapaProva GetEstadoEtapaProvaByID(EstadoEtapaProvaEnum estadoEtapaProvaID);
        IEstadoEtapaProva GetEstadoEtapaProvaByID(int estadoEtapaProvaID);
    }
}
