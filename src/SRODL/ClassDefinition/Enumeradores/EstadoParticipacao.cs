namespace SRODL.ClassDefinition.Enumeradores
{
    /// <summary>
    /// The states of a race participation.
    /// </summary>
    public enum EstadoParticipacao
    {
        NaProva
    }
}
