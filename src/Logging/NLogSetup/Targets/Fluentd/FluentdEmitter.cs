/*
 * Packs each LogMessage with MessagePack into a three-element array of tag, Unix time in seconds
 * and a record map, and writes it straight onto the shared TCP stream.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using zenraLix.Logging.NLogSetup.Targets.Tcp;
using MsgPack.Serialization;

namespace zenraLix.Logging.NLogSetup.Targets.Fluentd
{
    /// <summary>
    /// Emit messages using fluentd unified logging format
    /// See https://github.com/fluent/fluentd/blob/master/lib/fluent/event.rb
    /// </summary>
    internal class FluentdEmitter : TcpEmitter
    {
        protected override void SerializeMessage(LogMessage message, NetworkStream stream)
        {
            var serializer = SerializationContext.Default.GetSerializer<List<object>>();
            serializer.Pack(stream, ConvertToFluentdArray(message));
        }

        /// <summary>
        /// The record always carries logger_name, level, sequence_id and message; context and
        /// stack_trace are added only when they are not null, so no null entries are packed.
        /// </summary>
        private List<object> ConvertToFluentdArray(LogMessage message)
        {
            var payload = new Dictionary<string, object>
            {
                {"logger_name", message.LoggerName},
                {"level", message.Level},
                {"sequence_id", message.SequenceId},
                {"message", message.Message}
            };
            if (message.Context != null)
            {
                payload.Add("context", message.Context);
            }

            if (message.StackTrace != null)
            {
                payload.Add("stack_trace", message.StackTrace);
            }

            // Order matters for the receiver: tag first, then the timestamp, then the record.
            return new List<object>
            {
                message.Tag,
                message.UnixTimeStamp,
                payload
            };
        }
    }
}
