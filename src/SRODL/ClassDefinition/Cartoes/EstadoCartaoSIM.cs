namespace SRODL.ClassDefinition.Cartoes
{
    /// <summary>
    /// A state a SIM card can be in.
    /// </summary>
    public interface IEstadoCartaoSIM
    {
        string Status { get; set; }
        string Observacoes { get; set; }
        int PK_ID { get; set; }
    }

    /// <summary>
    /// A SIM card state, with its notes.
    /// </summary>
    public class EstadoCartaoSIM : IEstadoCartaoSIM
    {
        public string Status { get; set; }
        public string Observacoes { get; set; }
        public int PK_ID { get; set; }

        public EstadoCartaoSIM(int id, string status, string observacoes)
        {
            PK_ID = id;
            Status = status;
            Observacoes = observacoes;
        }

        public EstadoCartaoSIM()
        {
        }
    }
}
