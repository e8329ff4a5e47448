namespace SRODL.ClassDefinition.Pilotos
{
    /// <summary>
    /// A team.
    /// </summary>
    public interface IEquipa
    {
        string Nome { get; }
        string Empresa { get; }
        int PK_ID { get; }
    }

    /// <summary>
    /// A team, with its name and company.
    /// </summary>
    public class Equipa : IEquipa
    {
        public string Nome { get; set; }
        public string Empresa { get; set; }
        public int PK_ID { get; set; }

        public Equipa(int equipaID, string nome, string empresa)
        {
            PK_ID = equipaID;
            Nome = nome;
            Empresa = empresa;
        }
    }
}
