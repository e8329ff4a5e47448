/*
 * A device make: an id and a name, with one constructor that sets both and one that sets neither.
 */
namespace SRODL.ClassDefinition.Dispositivos
{
    /// <summary>
    /// A device make.
    /// </summary>
    public interface IMarca
    {
        string MarcaValue { get; set; }
        int PK_ID { get; set; }
    }

    /// <summary>
    /// A device make.
    /// </summary>
    public class Marca : IMarca
    {
        public string MarcaValue { get; set; }
        public int PK_ID { get; set; }

        /// <summary>
        /// The designacao argument is stored in MarcaValue.
        /// </summary>
        public Marca(int id, string designacao)
        {
            PK_ID = id;
            MarcaValue = designacao;
        }

        /// <summary>
        /// Leaves PK_ID at 0 and MarcaValue null until they are set.
        /// </summary>
        public Marca()
        {
        }
    }
}
