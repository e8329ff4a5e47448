/*
 * Gives every caller a single shared logger, built once over a log4net logger. The private wrapper
 * passes each call straight through to log4net.
 */
using log4net;

namespace SafetyRally.Logger
{
    /// <summary>
    /// Hands out the common logger of the application, a thin wrapper over a log4net logger.
    /// </summary>
    public static class SRLogManager
    {
        /// <summary>
        /// Created once, when the class is first used, and named after SRLogManager, so all callers
        /// share one log4net logger and its configuration.
        /// </summary>
        private static readonly ISRLog commonLogger = new SRLog(LogManager.GetLogger(typeof(SRLogManager)));

        /// <summary>
        /// Returns the same instance on every call.
        /// </summary>
        public static ISRLog GetCommonLogger()
        {
            return commonLogger;
        }

        /// <summary>
        /// Each method forwards its arguments unchanged to the matching method of the wrapped ILog.
        /// </summary>
        private sealed class SRLog : ISRLog
        {
            private readonly ILog log;

            public SRLog(ILog log)
            {
                this.log = log;
            }

            public void Debug(object message) { log.Debug(message); }
            public void DebugFormat(string format, params object[] args) { log.DebugFormat(format, args); }
            public void Info(object message) { log.Info(message); }
            public void InfoFormat(string format, params object[] args) { log.InfoFormat(format, args); }
            public void WarnFormat(string format, params object[] args) { log.WarnFormat(format, args); }
            public void Error(object message) { log.Error(message); }
            public void ErrorFormat(string format, params object[] args) { log.ErrorFormat(format, args); }
        }
    }
}
