using SRODL.ClassDefinition.Cartoes;
using TELNELIO;

namespace SRODL.Interfaces.Cartoes
{
    /// <summary>
    /// Data access for SIM card states.
    /// </summary>
    public interface IDALEstadoCartao : IDALStructure
    {
        IEstadoCartaoSIM GetEstadoCartaoByID(int ID);
    }
}
