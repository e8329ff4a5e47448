namespace SRODL.ClassDefinition.Cartoes
{
    /// <summary>
    /// A SIM card.
    /// </summary>
    public interface ICartaoSIM
    {
        string Numero { get; set; }
        string Nome { get; set; }
        bool HasPin { get; set; }
        string Pin { get; set; }
        int StatusID { get; set; }
        int PK_ID { get; set; }
    }

    /// <summary>
    /// A SIM card, with its number, name, PIN and status.
    /// </summary>
    public class CartaoSIM : ICartaoSIM
    {
        public string Numero { get; set; }
        public string Nome { get; set; }
        public bool HasPin { get; set; }
        public string Pin { get; set; }
        public int StatusID { get; set; }
        public int PK_ID { get; set; }
    }
}
