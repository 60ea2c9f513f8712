/*
 * Writes each LogMessage as one JSON object straight onto the shared TCP stream, with snake_case
 * names (UnixTimeStamp becomes unix_time_stamp) and null properties left out.
 */
using System.IO;
using System.Net.Sockets;
using zenraLix.Logging.NLogSetup.Targets.Tcp;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace zenraLix.Logging.NLogSetup.Targets.FluentBit
{
    internal class FluentBitEmitter : TcpEmitter
    {
        private readonly JsonSerializer m_serializer;

        public FluentBitEmitter()
        {
            m_serializer = new JsonSerializer
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new DefaultContractResolver()
                {
                    NamingStrategy = new SnakeCaseNamingStrategy()
                }
            };
        }

        protected override void SerializeMessage(LogMessage message, NetworkStream stream)
        {
            // The writer is flushed but not disposed, because disposing a StreamWriter would also
            // close the network stream that the base class keeps reusing.
            var sw = new StreamWriter(stream);
            m_serializer.Serialize(sw, message);
            sw.Flush();
        }
    }
}
