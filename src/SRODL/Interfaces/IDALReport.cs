namespace SRODL.Interfaces
{
    /// <summary>
    /// Data access for reports.
    /// </summary>
    public interface IDALReport
    {
    }
}
