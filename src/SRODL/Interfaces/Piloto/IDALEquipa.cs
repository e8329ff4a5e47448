using SRODL.ClassDefinition.Pilotos;
using TELNELIO;

namespace SRODL.Interfaces.Piloto
{
    /// <summary>
    /// Data access for teams.
    /// </summary>
    public interface IDALEquipa : IDALStructure
    {
        IEquipa GetEquipaByID(int EquipaID);
    }
}
