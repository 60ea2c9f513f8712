/*
 * Defaults for TCP targets: 8192-byte buffers (1024 * 8) and 2000 ms send and receive timeouts.
 */
namespace zenraLix.Logging.NLogSetup.Targets.Tcp
{
    public class TcpConfigDefaults
    {
        public const int ReceiveBufferSize = 1024 * 8;
        public const int ReceiveTimeout = 2000;
        public const int SendBufferSize = 1024 * 8;
        public const int SendTimeout = 2000;
    }
}
