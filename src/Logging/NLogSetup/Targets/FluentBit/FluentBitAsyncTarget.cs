/*
 * NLog target registered as FluentBitAsync that sends each event over TCP as JSON through a
 * FluentBitEmitter.
 */
using zenraLix.Logging.NLogSetup.Targets.Tcp;
using NLog.Targets;

namespace zenraLix.Logging.NLogSetup.Targets.FluentBit
{
    [Target("FluentBitAsync")]
    public sealed class FluentBitAsyncTarget : TcpAsyncTarget
    {
        public FluentBitAsyncTarget() :base(new FluentBitEmitter())
        {
        }
    }
}
