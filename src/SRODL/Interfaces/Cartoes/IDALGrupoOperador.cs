using SRODL.ClassDefinition.Cartoes;
using TELNELIO;

namespace SRODL.Interfaces.Cartoes
{
    /// <summary>
    /// Data access for operator groups.
    /// </summary>
    public interface IDALGrupoOperador : IDALStructure
    {
        IGrupoOperador GetGrupoOperadorByID(int ID);
    }
}
