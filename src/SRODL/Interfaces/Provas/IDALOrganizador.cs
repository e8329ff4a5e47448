using SRODL.ClassDefinition.Provas;
using TELNELIO;

namespace SRODL.Interfaces.Provas
{
    /// <summary>
    /// Data access for race organisers.
    /// </summary>
    public interface IDALOrganizador : IDALStructure
    {
        IOrganizador GetOrganizadorByID(int organizadorID);
    }
}
