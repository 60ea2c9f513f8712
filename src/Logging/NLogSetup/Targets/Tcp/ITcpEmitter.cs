using System.Threading.Tasks;

namespace zenraLix.Logging.NLogSetup.Targets.Tcp
{
    /// <summary>
    /// Interface to encapsulate the domain of emitting messages into TCP stream
    /// </summary>
    public interface ITcpEmitter
    {
        /// <summary>
        /// Emits a log message (fluent-bit fluentd) asynchronously. E.g. this is a fire forgot.
        /// </summary>
        /// <param name="config">TCP client configuration which is determine by the target configuration</param>
        /// <param name="message">Log message to be emitted via TCP</param>
        /// <returns>Task (promise)</returns>
        Task EmitAsync(TcpClientConfig config, LogMessage message);
    }
}
