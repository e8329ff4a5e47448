/*
 * Declares per-race access to four pending kinds, Voz, Dados, Rotas and GPRS, and extends
 * IDALStructure. Each kind has a Pop returning one IPendente, a Count and a Clear, and ClearAll is
 * added on top.
 */
using SRODL.ClassDefinition.Pendente;
using TELNELIO;

namespace SRODL.Interfaces.Pendente
{
    /// <summary>
    /// Data access for the queue of pending messages.
    /// </summary>
    public interface IDALPendente : IDALStructure
    {
        IPendente PopVoz(int provaID);
        IPendente PopDados(int provaID);
        IPendente PopRotas(int provaID);
        IPendente PopGPRS(int provaID);
        int CountVoz(int provaID);
        int CountDados(int provaID);
        int CountRotas(int provaID);
        int CountGPRS(int provaID);
        void ClearVoz(int provaID);
        void ClearDados(int provaID);
        void ClearRotas(int provaID);
        void ClearAll(int provaID);
        void ClearGPRS(int provaID);
    }
}
