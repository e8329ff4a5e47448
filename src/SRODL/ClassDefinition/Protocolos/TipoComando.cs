/*
 * A command type, an id and a name. Both are read-only through ITipoComando.
 */
namespace SRODL.ClassDefinition.Protocolos
{
    /// <summary>
    /// A command type.
    /// </summary>
    public interface ITipoComando
    {
        string Designacao { get; }
        int PK_ID { get; }
    }

    /// <summary>
    /// A command type.
    /// </summary>
    public class TipoComando : ITipoComando
    {
        public string Designacao { get; set; }
        public int PK_ID { get; set; }

        /// <summary>
        /// The descricao argument is stored in Designacao.
        /// </summary>
        public TipoComando(int tipoComandoID, string descricao)
        {
            PK_ID = tipoComandoID;
            Designacao = descricao;
        }
    }
}
