using SRODL.ClassDefinition.Provas;

namespace SRODL.Interfaces.Provas
{
    /// <summary>
    /// Data access for country calling codes.
    /// </summary>
    public interface IDALIndicativo
    {
        IIndicativo GetIndicativoByID(int indicativoID);
    }
}
