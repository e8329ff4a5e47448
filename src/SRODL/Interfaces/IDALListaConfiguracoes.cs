/*
 * Declares configuration-list access: one list by list and protocol IDs, or an untyped ArrayList
 * by protocol and operator group.
 */
using System.Collections;

using SRODL.ClassDefinition;

namespace SRODL.Interfaces
{
    /// <summary>
    /// Data access for configuration lists.
    /// </summary>
    public interface IDALListaConfiguracoes
    {
        IListaConfiguracoes GetListaConfiguracoesByID(int ListaID, int ProtocoloID);
        ArrayList GetListaConfiguracoesByOperadorID(int ProtocoloID, int GrupoOperadorID);
    }
}
