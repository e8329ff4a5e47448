namespace SafetyRally.Logger
{
    /// <summary>
    /// The logger the DAL classes write to. Each call hands on to log4net.
    /// </summary>
    public interface ISRLog
    {
        void Debug(object message);
        void DebugFormat(string format, params object[] args);
        void Info(object message);
        void InfoFormat(string format, params object[] args);
        void WarnFormat(string format, params object[] args);
        void Error(object message);
        void ErrorFormat(string format, params object[] args);
    }
}
