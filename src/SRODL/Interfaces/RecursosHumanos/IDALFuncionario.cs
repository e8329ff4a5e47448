using SRODL.ClassDefinition.RecursosHumanos;

namespace SRODL.Interfaces.RecursosHumanos
{
    /// <summary>
    /// Data access for employees.
    /// </summary>
    public interface IDALFuncionario
    {
        IFuncionario GetFuncionarioByID(int FuncionarioID);
    }
}
