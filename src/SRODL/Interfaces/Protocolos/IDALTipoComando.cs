/*
 * Declares command-type access: lookups taking either the enum or a plain int, and an ArrayList
 * query by protocol ID.
 */
using System.Collections;

using SRODL.ClassDefinition.Protocolos;
using SRODL.Enums;

namespace SRODL.Interfaces.Protocolos
{
    /// <summary>
    /// Data access for command types.
    /// </summary>
    public interface IDALTipoComando
    {
        ITipoComando GetTipoComandoByID(TipoComandoEnum tipoID);
        ITipoComando GetTipoComandoByID(int tipoID);
        ArrayList GetAvailableComandos(int protocoloID);
    }
}
