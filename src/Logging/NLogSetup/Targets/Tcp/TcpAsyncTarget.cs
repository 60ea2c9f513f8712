/*
 * Base NLog async target for TCP sinks: for each event it copies its socket settings into a
 * TcpClientConfig, takes the MDLC values captured with the event, builds a LogMessage and hands
 * both to the emitter the subclass supplies.
 */
using System.Threading;
using System.Threading.Tasks;
using NLog;
using NLog.Targets;

namespace zenraLix.Logging.NLogSetup.Targets.Tcp
{
    /// <summary>
    /// A fast asynchronous wrapper for all TCP based target implementations.
    /// </summary>
    public abstract class TcpAsyncTarget : AsyncTaskTarget, ITcpTarget
    {
        private readonly ITcpEmitter m_emitter;

        /// <summary>
        /// Nagle's algorithm is off by default so small log writes are sent at once.
        /// </summary>
        public bool NoDelay { get; set; } = true;

        public int ReceiveBufferSize { get; set; } = TcpConfigDefaults.ReceiveBufferSize;

        public int ReceiveTimeout { get; set; } = TcpConfigDefaults.ReceiveTimeout;

        public int SendBufferSize { get; set; } = TcpConfigDefaults.SendBufferSize;

        public int SendTimeout  { get; set; } = TcpConfigDefaults.SendTimeout;


        protected TcpAsyncTarget(ITcpEmitter emitter)
        {
            m_emitter = emitter;
            // Make sure the MDLC is always included
            IncludeEventProperties = true;
            IncludeMdlc = true;
        }

        public string Host { get; set; }

        public int Port { get; set; }

        protected override Task WriteAsyncTask(LogEventInfo logEvent, CancellationToken cancellationToken)
        {
            // The config is rebuilt on every write, but the emitter only reads it when it opens a
            // new connection, so changed settings apply from the next reconnect.
            var tcpClientConfig = new TcpClientConfigFactory().Create(this);
            // These are the values PreserveExecutionContextLogger copied into the MDLC, captured
            // because IncludeMdlc is set.
            var mdlc = GetContextMdlc(logEvent);
            var rawLogMessage = new LogMessage(logEvent, mdlc);
            return m_emitter.EmitAsync(tcpClientConfig, rawLogMessage);
        }
    }
}
