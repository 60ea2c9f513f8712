/*
 * Snapshot of one NLog event plus its context dictionary, built once per write and handed to a TCP
 * emitter, which serializes its public properties.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using NLog;

namespace zenraLix.Logging.NLogSetup.Targets
{
    public class LogMessage
    {
        private readonly DateTime m_unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        [JsonIgnore]
        public string Id { get; }

        public string LoggerName { get; }

        public string Level { get; }

        public int SequenceId { get; }

        public string Message { get; }

        public ulong UnixTimeStamp { get; }

        public string Tag { get; }

        public IDictionary<string, object> Context { get; }

        public string StackTrace { get; }

        public LogMessage(LogEventInfo logEvent, IDictionary<string, object> executionContext)
        {
            // Local time to the millisecond; it is only used in internal log lines, is excluded
            // from JSON, and two events in the same millisecond get the same value.
            Id = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            LoggerName = logEvent.LoggerName;
            Level = logEvent.Level.Name;
            SequenceId = logEvent.SequenceID;
            Message = logEvent.FormattedMessage;
            // Whole seconds since the Unix epoch, truncated by the cast, so 1.9 s after the epoch
            // gives 1; it uses the time of building, not the event's timestamp.
            UnixTimeStamp = (ulong) (DateTime.UtcNow.Subtract(m_unixEpoch)).TotalSeconds;
            StackTrace = logEvent.Exception?.ToString();
            Context = executionContext;

            object tag;
            // A Tag entry in the context overrides the tag; otherwise the logger name is used, so
            // logger Orders.Api gives tag Orders.Api.
            if (executionContext != null && executionContext.TryGetValue("Tag", out tag))
            {
                Tag = tag.ToString();
            }
            else
            {
                Tag = logEvent.LoggerName;
            }
        }
    }
}
