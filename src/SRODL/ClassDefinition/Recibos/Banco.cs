namespace SRODL.ClassDefinition.Recibos
{
    /// <summary>
    /// A bank.
    /// </summary>
    public interface IBanco
    {
        string Nome { get; set; }
        int BancoID { get; set; }
    }

    /// <summary>
    /// A bank, with its name and identifier.
    /// </summary>
    public class Banco : IBanco
    {
        public string Nome { get; set; }
        public int BancoID { get; set; }
    }
}
