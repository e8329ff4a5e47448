namespace SRODL.Interfaces.Provas
{
    /// <summary>
    /// Data access for safety box command configurations.
    /// </summary>
    public interface IDALConfigSB
    {
    }
}
