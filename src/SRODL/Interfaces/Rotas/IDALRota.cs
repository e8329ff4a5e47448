using System.Collections;

namespace SRODL.Interfaces.Rotas
{
    /// <summary>
    /// Data access for the main route of race stages.
    /// </summary>
    public interface IDALRota
    {
        ArrayList GetRotaMainByProvaID(int ProvaID, int EtapaID);
        ArrayList GetRotaMainByPosicoesZona(int ProvaID, int EtapaID, int posIni, int posFim);
        void BulkInsert(int ProvaID, int EtapaID, ArrayList objs);
    }
}
