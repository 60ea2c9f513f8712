/*
 * Copies every connection and socket setting from an ITcpTarget into a new TcpClientConfig, one to
 * one, with no validation or defaults; a setting added to both types must also be copied here.
 */
namespace zenraLix.Logging.NLogSetup.Targets.Tcp
{
    public class TcpClientConfigFactory
    {
        public TcpClientConfig Create(ITcpTarget tcpTarget)
        {
            return new TcpClientConfig
            {
                Host = tcpTarget.Host,
                Port = tcpTarget.Port,
                NoDelay = tcpTarget.NoDelay,
                ReceiveBufferSize = tcpTarget.ReceiveBufferSize,
                SendBufferSize = tcpTarget.SendBufferSize,
                SendTimeout = tcpTarget.SendTimeout,
                ReceiveTimeout = tcpTarget.ReceiveTimeout
            };
        }
    }
}
