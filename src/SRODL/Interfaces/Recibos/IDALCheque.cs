using System.Collections;

using SRODL.ClassDefinition.Recibos;

namespace SRODL.Interfaces.Recibos
{
    /// <summary>
    /// Data access for cheques.
    /// </summary>
    public interface IDALCheque
    {
        ICheque GetChequeByID(int chequeID);
        ArrayList GetChequesValidos(int ProvaID, int DiasValidade);
    }
}
