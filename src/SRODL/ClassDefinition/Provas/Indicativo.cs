namespace SRODL.ClassDefinition.Provas
{
    /// <summary>
    /// A country calling code.
    /// </summary>
    public interface IIndicativo
    {
        string Codigo { get; }
        string Pais { get; }
        int PK_ID { get; }
    }

    /// <summary>
    /// A country calling code and its country.
    /// </summary>
    public class Indicativo : IIndicativo
    {
        public string Codigo { get; set; }
        public string Pais { get; set; }
        public int PK_ID { get; set; }

        public Indicativo(int id, string codigo, string pais)
        {
            PK_ID = id;
            Codigo = codigo;
            Pais = pais;
        }
    }
}
