namespace SRODL.ClassDefinition.RecursosHumanos
{
    /// <summary>
    /// A job role.
    /// </summary>
    public interface IFuncao
    {
        string FuncaoDescr { get; }
        int NivelAcesso { get; }
        int PK_ID { get; }
    }

    /// <summary>
    /// A job role and its access level.
    /// </summary>
    public class Funcao : IFuncao
    {
        public string FuncaoDescr { get; set; }
        public int NivelAcesso { get; set; }
        public int PK_ID { get; set; }

        public Funcao(int funcaoID, string designacao, int nivelPermissao)
        {
            PK_ID = funcaoID;
            FuncaoDescr = designacao;
            NivelAcesso = nivelPermissao;
        }
    }
}
