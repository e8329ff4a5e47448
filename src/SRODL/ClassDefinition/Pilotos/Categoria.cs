/*
 * A vehicle category, an id and a description. Both are read-only through ICategoria but settable
 * on the class.
 */
namespace SRODL.ClassDefinition.Pilotos
{
    /// <summary>
    /// A vehicle category.
    /// </summary>
    public interface ICategoria
    {
        string Descricao { get; }
        int PK_ID { get; }
    }

    /// <summary>
    /// A vehicle category.
    /// </summary>
    public class Categoria : ICategoria
    {
        public string Descricao { get; set; }
        public int PK_ID { get; set; }

        /// <summary>
        /// This is the only constructor, so every Categoria needs an id and a description.
        /// </summary>
        public Categoria(int categoriaVeiculoID, string categoria)
        {
            PK_ID = categoriaVeiculoID;
            Descricao = categoria;
        }
    }
}
