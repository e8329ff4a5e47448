namespace SRODL.Interfaces
{
    /// <summary>
    /// Looks up error message texts.
    /// </summary>
    public interface IDALMensagemErro
    {
        string ObterDescricaoErro(int errorCode, int nacionalityID);
    }
}
