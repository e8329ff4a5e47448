namespace SRODL.Enumerations
{
    /// <summary>
    /// The output modes through which a pending message is sent.
    /// </summary>
    public enum OutputMode
    {
        Voz,
        BI,
        Base,
        Router,
        GPRS
    }
}
