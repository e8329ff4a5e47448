using SRODL.ClassDefinition.Rotas;

namespace SRODL.Interfaces.Rotas
{
    /// <summary>
    /// Data access for infraction kinds.
    /// </summary>
    public interface IDALTipoInfraccao
    {
        ITipoInfraccao GetTipoInfraccaoByID(int TipoInfraccaoID);
    }
}
