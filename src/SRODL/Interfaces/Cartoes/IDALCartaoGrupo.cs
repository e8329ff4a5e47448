using System.Collections;

using SRODL.ClassDefinition.Cartoes;

namespace SRODL.Interfaces.Cartoes
{
    /// <summary>
    /// Data access for the SIM cards assigned to devices per operator group.
    /// </summary>
    public interface IDALCartaoGrupo
    {
        ICartaoGrupo GetCartaoGrupoByIDAndGrupo(int dispositivoID, int grupoID);
        ArrayList GetCartaoGrupoByID(int dispositivoID);
    }
}
