using SRODL.ClassDefinition.Provas;
using SRODL.Enums;

namespace SRODL.Interfaces.Provas
{
    /// <summary>
    /// Data access for operating modes.
    /// </summary>
    public interface IDALModoFuncionamento
    {
        IModoFuncionamento GetModoFuncionamentoByID(ModoFuncionamentoEnum modoID);
        IModoFuncionamento GetModoFuncionamentoByID(int modoID);
    }
}
