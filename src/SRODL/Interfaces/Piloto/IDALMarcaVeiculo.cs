using SRODL.ClassDefinition.Pilotos;

namespace SRODL.Interfaces.Piloto
{
    /// <summary>
    /// Data access for vehicle makes.
    /// </summary>
    public interface IDALMarcaVeiculo
    {
        IMarcaVeiculo GetMarcaVeiculoByID(int ID);
    }
}
