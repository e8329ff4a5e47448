using SRODL.ClassDefinition.Recibos;

namespace SRODL.Interfaces.Recibos
{
    /// <summary>
    /// Data access for banks.
    /// </summary>
    public interface IDALBanco
    {
        IBanco GetBancoByID(int bancoID);
    }
}
