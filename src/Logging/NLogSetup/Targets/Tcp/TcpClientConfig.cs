/*
 * Per-message copy of a target's connection and socket settings for the emitter; timeouts are in
 * milliseconds.
 */
namespace zenraLix.Logging.NLogSetup.Targets
{
    public class TcpClientConfig
    {
        public string Host { get; set; }

        public int Port { get; set; }

        public bool NoDelay { get; set; }

        public int ReceiveBufferSize { get; set; }

        public int SendBufferSize { get; set; }

        public int SendTimeout { get; set; }

        public int ReceiveTimeout { get; set; }
    }
}
