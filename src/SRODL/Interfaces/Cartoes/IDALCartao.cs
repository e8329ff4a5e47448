using SRODL.ClassDefinition.Cartoes;

namespace SRODL.Interfaces.Cartoes
{
    /// <summary>
    /// Data access for SIM cards.
    /// </summary>
    public interface IDALCartao
    {
        void InserirGama(string numeroInicial, int numTotal, string nome, int nomeCounter, bool hasPin, string pin, int estado);
        ICartaoSIM GetCartaoByID(int ID);
    }
}
