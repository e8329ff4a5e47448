namespace SRODL.ClassDefinition.Provas
{
    /// <summary>
    /// A race organiser.
    /// </summary>
    public interface IOrganizador
    {
        string Nome { get; }
        int PK_ID { get; }
    }

    /// <summary>
    /// A race organiser.
    /// </summary>
    public class Organizador : IOrganizador
    {
        public string Nome { get; set; }
        public int PK_ID { get; set; }

        public Organizador(int organizadorID, string nome)
        {
            PK_ID = organizadorID;
            Nome = nome;
        }
    }
}
