namespace SRODL.ClassDefinition
{
    /// <summary>
    /// A named configuration list for a protocol and operator group.
    /// </summary>
    public interface IListaConfiguracoes
    {
        int ProtocoloID { get; set; }
        int GrupoOperadorID { get; set; }
        string Nome { get; set; }
        int ListaID { get; set; }
    }

    /// <summary>
    /// A named configuration list for a protocol and operator group.
    /// </summary>
    public class ListaConfiguracoes : IListaConfiguracoes
    {
        public int ProtocoloID { get; set; }
        public int GrupoOperadorID { get; set; }
        public string Nome { get; set; }
        public int ListaID { get; set; }
    }
}
