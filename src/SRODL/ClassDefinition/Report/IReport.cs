namespace SRODL.ClassDefinition.Report
{
    /// <summary>
    /// A report.
    /// </summary>
    public interface IReport
    {
    }
}
