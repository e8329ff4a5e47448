using SRODL.ClassDefinition.RecursosHumanos;
using SRODL.Enums;
using TELNELIO;

namespace SRODL.Interfaces.RecursosHumanos
{
    /// <summary>
    /// Data access for contact detail kinds.
    /// </summary>
    public interface IDALTipoContacto : IDALStructure
    {
        ITipoContacto GetTipoContactoByID(TipoContactoEnum tipoID);
        ITipoContacto GetTipoContactoByID(int tipoID);
    }
}
