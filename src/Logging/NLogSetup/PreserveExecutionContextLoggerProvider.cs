using Microsoft.Extensions.Logging;

namespace zenraLix.Logging.NLogSetup
{
    /// <summary>
    /// Enriches the ILogger created by NLog to store the asynclocal execution context
    /// into the NLOG MDLC (mapped diagnostic context) that can be used by the
    /// NLOG Layout renders such as ${mdlc}
    /// </summary>
    public sealed class PreserveExecutionContextLoggerProvider : ILoggerProvider
    {
        private readonly ILoggerProvider m_loggerProvider;

        public PreserveExecutionContextLoggerProvider(ILoggerProvider loggerProvider)
        {
            m_loggerProvider = loggerProvider;
        }

        public ILogger CreateLogger(string categoryName)
        {
            // Every logger from the inner provider is wrapped, so every category carries the
            // context.
            var realLogger = m_loggerProvider.CreateLogger(categoryName);
            return new PreserveExecutionContextLogger(realLogger);
        }

        public void Dispose()
        {
            // The decorator owns the inner provider, and disposing it disposes NLog's provider.
            m_loggerProvider.Dispose();
        }
    }
}
