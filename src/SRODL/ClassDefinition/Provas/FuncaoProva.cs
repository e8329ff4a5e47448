namespace SRODL.ClassDefinition.Provas
{
    /// <summary>
    /// The role a person has in a race.
    /// </summary>
    public interface IFuncaoProva
    {
        int FuncaoID { get; }
        int PessoaID { get; }
        int ProvaID { get; }
    }

    /// <summary>
    /// The role a person has in a race.
    /// </summary>
    public class FuncaoProva : IFuncaoProva
    {
        public int FuncaoID { get; set; }
        public int PessoaID { get; set; }
        public int ProvaID { get; set; }

        public FuncaoProva(int pessoaID, int funcaoID, int provaID)
        {
            PessoaID = pessoaID;
            FuncaoID = funcaoID;
            ProvaID = provaID;
        }
    }
}
