namespace SRODL.ClassDefinition.Provas
{
    /// <summary>
    /// A state a race stage can be in.
    /// </summary>
    public interface IEstadoEtapaProva
    {
        string Estado { get; }
        int PK_ID { get; }
    }

    /// <summary>
    /// A race stage state.
    /// </summary>
    public class EstadoEtapaProva : IEstadoEtapaProva
    {
        public string Estado { get; set; }
        public int PK_ID { get; set; }

        public EstadoEtapaProva(int id, string estado)
        {
            PK_ID = id;
            Estado = estado;
        }
    }
}
