/*
 * Wraps another ILogger so that each Log call first copies every entry of the ambient
 * ExecutionContext into NLog's mapped diagnostics logical context, where targets can read it;
 * scopes and level checks go straight to the wrapped logger.
 */
using System;
using zenraLix.Logging.Context;
using Microsoft.Extensions.Logging;

namespace zenraLix.Logging.NLogSetup
{
    public class PreserveExecutionContextLogger : ILogger
    {
        private readonly ILogger m_realLogger;

        public PreserveExecutionContextLogger(ILogger realLogger)
        {
            m_realLogger = realLogger;
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return m_realLogger.BeginScope(state);
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return m_realLogger.IsEnabled(logLevel);
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception,
            Func<TState, Exception, string> formatter)
        {
            // The copy runs on every call, so the MDLC holds the context as it is at the moment of
            // logging; entries are set or overwritten here but never removed.
            var currentContext = ExecutionContext.Current;
            foreach (var item in currentContext)
            {
                NLog.MappedDiagnosticsLogicalContext.Set(item.Key, item.Value);
            }
            m_realLogger.Log(logLevel, eventId, state, exception, formatter);
        }
    }
}
