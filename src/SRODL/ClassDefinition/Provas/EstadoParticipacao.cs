namespace SRODL.ClassDefinition.Provas
{
    /// <summary>
    /// A state a race participation can be in.
    /// </summary>
    public interface IEstadoParticipacao
    {
    }

    /// <summary>
    /// A race participation state.
    /// </summary>
    public class EstadoParticipacao : IEstadoParticipacao
    {
        public int EstadoParticipacaoID { get; set; }
        public string Estado { get; set; }

        public EstadoParticipacao(int estadoParticipacaoID, string estado)
        {
            EstadoParticipacaoID = estadoParticipacaoID;
            Estado = estado;
        }
    }
}
