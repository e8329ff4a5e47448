using SRODL.ClassDefinition.RecursosHumanos;
using TELNELIO;

namespace SRODL.Interfaces.RecursosHumanos
{
    /// <summary>
    /// Data access for job roles.
    /// </summary>
    public interface IDALFuncao : IDALStructure
    {
        IFuncao GetFuncaoByID(int FuncaoID);
    }
}
