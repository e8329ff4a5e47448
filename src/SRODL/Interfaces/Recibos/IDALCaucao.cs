using System.Collections;

namespace SRODL.Interfaces.Recibos
{
    /// <summary>
    /// Data access for race deposits.
    /// </summary>
    public interface IDALCaucao
    {
        ArrayList GetCaucaoByProvaID(int provaID);
        int GetParticipacaoProvaCountWithCheque(int ProvaID, int ChequeID);
    }
}
