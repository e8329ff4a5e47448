namespace SRODL.ClassDefinition.Pilotos
{
    /// <summary>
    /// A vehicle.
    /// </summary>
    public interface IVeiculo
    {
        int Marca { get; }
        int PK_ID { get; }
        int Categoria { get; }
    }

    /// <summary>
    /// A vehicle, with its make and category ids.
    /// </summary>
    public class Veiculo : IVeiculo
    {
        public int Marca { get; set; }
        public int PK_ID { get; set; }
        public int Categoria { get; set; }

        public Veiculo(int veiculoID, int marcaID, int categoriaVeiculoID)
        {
            PK_ID = veiculoID;
            Marca = marcaID;
            Categoria = categoriaVeiculoID;
        }
    }
}
