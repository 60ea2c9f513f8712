/*
 * Keeps one TcpClient per emitter and writes each message through it, creating a client when there
 * is none or it is disconnected. Subclasses only decide how a LogMessage is serialized onto the
 * stream. Each emit runs under a Polly policy that logs every exception and retries once, and
 * after a failure the retry forces a new connection.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using NLog.Common;
using Polly;

namespace zenraLix.Logging.NLogSetup.Targets.Tcp
{
    /// <summary>
    /// Resilient TCP client which is able to reuse TCP sessions.
    /// </summary>
    internal abstract class TcpEmitter : ITcpEmitter, IDisposable
    {
        /// <summary>
        /// Guards creation of the shared client when concurrent emits find it missing or dead.
        /// </summary>
        private readonly object m_lockObj = new object();
        private TcpClient m_tcpClient;

        public void Dispose()
        {
            // Closing also releases the stream that subclasses write to; a later emit would create
            // a new client.
            m_tcpClient?.Close();
            m_tcpClient = null;
        }

        protected abstract void SerializeMessage(LogMessage message, NetworkStream stream);

        public async Task EmitAsync(TcpClientConfig config, LogMessage message)
        {
            InternalLogger.Debug("Start sending message id: " + message.Id);
            // Set by the exception filter before the retry runs, so the second attempt passes true
            // and always opens a fresh connection.
            bool errorOccurred = false;
            // See https://github.com/App-vNext/Polly#policy wiki
            await Policy.Handle<Exception>(ex =>
                {
                    InternalLogger.Error(ex, "Error when writing to fluentd server");
                    errorOccurred = true;
                    // Returning true makes every exception type retryable; with RetryAsync(1)
                    // there is one retry, and a second failure is logged again and then thrown to
                    // the caller.
                    return true; // retry immediately only once
                }).RetryAsync(1, (exception, retryCount, context) =>
                {
                    InternalLogger.Debug(string.Format("Start retry #{0} for message id: {1}", retryCount, message.Id));
                })
                .ExecuteAsync(async () =>
                {
                    EnsureClientIsConnected(config, errorOccurred);

                    var stream = m_tcpClient.GetStream();

                    SerializeMessage(message, stream);

                    await stream.FlushAsync();
                });
        }

        private void EnsureClientIsConnected(TcpClientConfig config, bool forceCreate)
        {
            // Double-checked test: the outer one skips the lock on the common path, the inner one
            // keeps two callers that both saw a dead client from each creating one.
            if (m_tcpClient == null || !m_tcpClient.Connected || forceCreate)
            {
                lock (m_lockObj)
                {
                    if (m_tcpClient == null || !m_tcpClient.Connected || forceCreate)
                    {
                        // The constructor connects synchronously to host and port;
                        // LingerOption(true, 10) lets Close wait up to 10 seconds for unsent data.
                        m_tcpClient =
                            new TcpClient(config.Host, config.Port)
                            {
                                NoDelay = config.NoDelay,
                                ReceiveBufferSize = config.ReceiveBufferSize,
                                ReceiveTimeout = config.ReceiveTimeout,
                                SendBufferSize = config.SendBufferSize,
                                SendTimeout = config.SendTimeout,
                                LingerState = new LingerOption(true, 10)
                            };
                    }
                }
            }
        }
    }
}
