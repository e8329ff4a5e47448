using System;
using System.Collections;

namespace SRODL.Interfaces.Rotas
{
    /// <summary>
    /// Data access for raw route points.
    /// </summary>
    public interface IDALRotaRaw
    {
        ArrayList GetRotaRawByProvaID(int ProvaID);
        void BulkInsert(int ProvaID, ArrayList objs);
        void Delete(DateTime dataTrigger);
    }
}
