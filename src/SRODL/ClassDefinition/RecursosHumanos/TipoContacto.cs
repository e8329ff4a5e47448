namespace SRODL.ClassDefinition.RecursosHumanos
{
    /// <summary>
    /// A kind of contact detail.
    /// </summary>
    public interface ITipoContacto
    {
        string Designacao { get; }
        int PK_ID { get; }
    }

    /// <summary>
    /// A kind of contact detail.
    /// </summary>
    public class TipoContacto : ITipoContacto
    {
        public string Designacao { get; set; }
        public int PK_ID { get; set; }

        public TipoContacto(int tipoContactoID, string designacao)
        {
            PK_ID = tipoContactoID;
            Designacao = designacao;
        }
    }
}
