/*
 * A vehicle make, an id and a name. It has the same shape as the device make but is a separate
 * type.
 */
namespace SRODL.ClassDefinition.Pilotos
{
    /// <summary>
    /// A vehicle make.
    /// </summary>
    public interface IMarcaVeiculo
    {
        string MarcaValue { get; set; }
        int PK_ID { get; set; }
    }

    /// <summary>
    /// A vehicle make.
    /// </summary>
    public class MarcaVeiculo : IMarcaVeiculo
    {
        public string MarcaValue { get; set; }
        public int PK_ID { get; set; }

        /// <summary>
        /// The designacao argument is stored in MarcaValue.
        /// </summary>
        public MarcaVeiculo(int id, string designacao)
        {
            PK_ID = id;
            MarcaValue = designacao;
        }

        /// <summary>
        /// Leaves PK_ID at 0 and MarcaValue null.
        /// </summary>
        public MarcaVeiculo()
        {
        }
    }
}
