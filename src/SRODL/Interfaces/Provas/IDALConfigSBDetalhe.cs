namespace SRODL.Interfaces.Provas
{
    /// <summary>
    /// Data access for safety box command parameter values.
    /// </summary>
    public interface IDALConfigSBDetalhe
    {
    }
}
