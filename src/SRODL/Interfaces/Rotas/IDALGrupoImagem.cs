using SRODL.ClassDefinition.Rotas;

namespace SRODL.Interfaces.Rotas
{
    /// <summary>
    /// Data access for image groups.
    /// </summary>
    public interface IDALGrupoImagem
    {
        IGrupoImagem GetGrupoImagemByID(int grupoImagemID);
    }
}
