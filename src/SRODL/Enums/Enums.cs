namespace SRODL.Enums
{
    /// <summary>
    /// The states of a race stage.
    /// </summary>
    public enum EstadoEtapaProvaEnum
    {
    }

    /// <summary>
    /// The states of a race participation.
    /// </summary>
    public enum EstadoParticipacaoEnum
    {
    }

    /// <summary>
    /// The operating modes.
    /// </summary>
    public enum ModoFuncionamentoEnum
    {
    }

    /// <summary>
    /// The command types.
    /// </summary>
    public enum TipoComandoEnum
    {
    }

    /// <summary>
    /// The kinds of contact detail.
    /// </summary>
    public enum TipoContactoEnum
    {
    }
}
