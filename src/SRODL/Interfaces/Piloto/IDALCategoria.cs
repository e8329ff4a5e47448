using SRODL.ClassDefinition.Pilotos;

namespace SRODL.Interfaces.Piloto
{
    /// <summary>
    /// Data access for vehicle categories.
    /// </summary>
    public interface IDALCategoria
    {
        ICategoria GetCategoriaByID(int categoriaID);
    }
}
