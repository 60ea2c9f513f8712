/*
 * NLog target registered as FluentdAsync that sends each event over TCP in MessagePack form
 * through a FluentdEmitter.
 */
using NLog.Targets;

namespace zenraLix.Logging.NLogSetup.Targets.Fluentd
{
    [Target("FluentdAsync")]
    public sealed class FluentdAsyncTarget : NLogSetup.Targets.Tcp.TcpAsyncTarget
    {
        public FluentdAsyncTarget() : base(new FluentdEmitter())
        {
        }
    }
}
