using SRODL.ClassDefinition.Dispositivos;

namespace SRODL.Interfaces.Dispositivos
{
    /// <summary>
    /// Data access for device makes.
    /// </summary>
    public interface IDALMarca
    {
        IMarca GetMarcaByID(int ID);
    }
}
