/*
 * Tests the zenraLix.Logging NLog targets against a real loopback socket, and also test the
 * execution-context helpers and the per-environment config loading. In each socket test, Listen
 * opens a free port, and CreateLogger points an NLog XML target of the given type at that port and
 * builds an ILogger through dependency injection. LogTwoEvents then logs and flushes, and Accept
 * picks up the target's connection. The test then decodes the records as msgpack arrays or as
 * back-to-back JSON objects. Every test replaces or reads global NLog and context state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MessagePack;
using Microsoft.AspNetCore.Hosting.Internal;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog.Config;
using NLog.Extensions.Logging;
using NLog.Targets;
using Xunit;
using zenraLix.Logging.Context;
using zenraLix.Logging.Extensions;
using ExecutionContext = zenraLix.Logging.Context.ExecutionContext;
using LogManager = NLog.LogManager;

// NLog's LogManager is global: the tests that set it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace zenraLix.Logging.Tests
{
    public class LoggingTests
    {
        [Fact]
        public async Task FluentdAsync_SendsTagTimeAndRecordAsMsgPack()
        {
            var listener = Listen();
            LogTwoEvents(CreateLogger("FluentdAsync", listener));

            using (var client = Accept(listener))
            {
                var reader = new MessagePackStreamReader(client.GetStream());
                var records = new List<object[]>();
                for (var i = 0; i < 2; i++)
                {
                    // Each read gets its own 10 second token, so a missing record fails the test
                    // instead of hanging it. A stream that ends returns null, and then .Value
                    // throws.
                    var next = await reader.ReadAsync(new CancellationTokenSource(10000).Token);
                    records.Add((object[]) MessagePackSerializer.Deserialize<object>(next.Value));
                }

                // The first event is logged before any Tag is set, so its tag is the logger
                // category "Orders". The second event is logged after Tag is set to "shop".
                Assert.Equal(new[] {"Orders", "shop"}, records.Select(r => (string) r[0]));
                var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                // Time is in whole Unix seconds and is checked inside a 60 second window. For
                // example, now = 1000 accepts 940 through 1000.
                Assert.InRange(Convert.ToInt64(records[0][1]), now - 60, now);
                var first = (IDictionary<object, object>) records[0][2];
                // Exact keys in this order: the first event is expected to carry neither context
                // nor stack_trace.
                Assert.Equal(new[] {"logger_name", "level", "sequence_id", "message"}, first.Keys);
                Assert.Equal("Order 42 placed", first["message"]);
                Assert.Equal("Info", first["level"]);
                var second = (IDictionary<object, object>) records[1][2];
                Assert.Equal("shop", ((IDictionary<object, object>) second["context"])["Tag"]);
                Assert.Contains("boom", (string) second["stack_trace"]);
            }
        }

        [Fact]
        public void FluentBitAsync_SendsSnakeCaseJson()
        {
            var listener = Listen();
            LogTwoEvents(CreateLogger("FluentBitAsync", listener));

            using (var client = Accept(listener))
            {
                var records = ReadJson(client, 2);
                // Unlike the msgpack form, the JSON record carries its own unix_time_stamp and tag
                // fields.
                Assert.Equal(new[] {"logger_name", "level", "sequence_id", "message", "unix_time_stamp", "tag"},
                    records[0].Properties().Select(p => p.Name));
                Assert.Equal("Order 42 placed", (string) records[0]["message"]);
                Assert.Equal("Orders", (string) records[0]["tag"]);
                Assert.Equal("shop", (string) records[1]["tag"]);
                Assert.Equal("shop", (string) records[1]["context"]["Tag"]);
                Assert.Contains("boom", (string) records[1]["stack_trace"]);
            }
        }

        [Fact]
        public void Emitter_RetriesOnNewConnectionAfterServerDropsIt()
        {
            var listener = Listen();
            var logger = CreateLogger("FluentBitAsync", listener);

            logger.LogInformation("before");
            // The flush forces the first send, so a connection exists before Accept waits for it.
            LogManager.Flush(TimeSpan.FromSeconds(10));
            using (var client = Accept(listener))
            {
                Assert.Equal("before", (string) ReadJson(client, 1)[0]["message"]);
                // Linger on with a zero timeout makes Dispose reset the socket instead of closing
                // it gracefully. The test then expects "after" to arrive over a second, newly
                // accepted connection.
                client.LingerState = new LingerOption(true, 0); // drop it with a reset
            }

            logger.LogInformation("after");
            LogManager.Flush(TimeSpan.FromSeconds(10));
            using (var client = Accept(listener))
            {
                Assert.Equal("after", (string) ReadJson(client, 1)[0]["message"]);
            }
        }

        [Fact]
        public void RegisterLogger_PassesExecutionContextToMdlc()
        {
            var memory = new MemoryTarget {Layout = "${mdlc:item=User}|${message}"};
            // This replaces the global configuration with an in-memory target that keeps Debug and
            // higher.
            SimpleConfigurator.ConfigureForTargetLogging(memory, NLog.LogLevel.Debug);
            ExecutionContext.Set("User", "alice");

            CreateServices().GetRequiredService<ILogger<LoggingTests>>().LogInformation("hello");

            // The mdlc item User is filled only if RegisterLogger passes the ExecutionContext
            // values to NLog.
            Assert.Equal(new[] {"alice|hello"}, memory.Logs);
        }

        [Fact]
        public async Task ExecutionContext_SetsValuesThatDoNotFlowBackFromAwaitedTasks()
        {
            ExecutionContext.Set("a", 1);
            // The dictionary overload overwrites "a" from 1 to 2 and adds "b".
            ExecutionContext.Set(new Dictionary<string, object> {{"a", 2}, {"b", "x"}});
            // A value set inside the awaited task is expected not to appear here afterwards.
            await Task.Run(() => ExecutionContext.Set("c", true));

            Assert.Equal(new Dictionary<string, object> {{"a", 2}, {"b", "x"}}, ExecutionContext.Current);
            Assert.Same(ExecutionContext.Current, new ExecutionContextAccessor().CurrentContext);
        }

        [Theory]
        [InlineData("Development", "nlog.config")]
        [InlineData("Local", "nlog.config")]
        [InlineData("Staging", "nlog.Staging.config")]
        public void ConfigureNLog_LoadsConfigOfEnvironment(string environment, string expected)
        {
            // A randomly named temp folder keeps runs from sharing config files.
            var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            foreach (var name in new[] {"nlog.config", "nlog.Staging.config"})
            {
                // Each file stores its own name in the variable "file", so reading that variable
                // shows which file was loaded.
                File.WriteAllText(Path.Combine(root, name),
                    $"<nlog><variable name='file' value='{name}'/></nlog>");
            }

            new HostingEnvironment {EnvironmentName = environment, ContentRootPath = root}.ConfigureNLog();

            Assert.Equal(expected, LogManager.Configuration.Variables["file"].Text);
        }

        private static void LogTwoEvents(ILogger logger)
        {
            logger.LogInformation("Order {OrderId} placed", 42);
            ExecutionContext.Set("Tag", "shop");
            logger.LogError(new InvalidOperationException("boom"), "Failed");
            LogManager.Flush(TimeSpan.FromSeconds(10));
        }

        private static ILogger CreateLogger(string targetType, TcpListener listener)
        {
            // throwConfigExceptions makes a bad target type or attribute fail here instead of
            // being ignored. The extensions entry loads the assembly that provides the targets.
            LogManager.Configuration = XmlLoggingConfiguration.CreateFromXmlString(
                $@"<nlog xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' throwConfigExceptions='true'>
                    <extensions><add assembly='zenraLix.Logging'/></extensions>
                    <targets><target xsi:type='{targetType}' name='fluent' host='127.0.0.1'
                        port='{((IPEndPoint) listener.LocalEndpoint).Port}'/></targets>
                    <rules><logger name='*' minlevel='Info' writeTo='fluent'/></rules>
                </nlog>");
            return CreateServices().GetRequiredService<ILoggerFactory>().CreateLogger("Orders");
        }

        private static ServiceProvider CreateServices()
        {
            var services = new ServiceCollection();
            services.AddLogging(b => b.AddNLog());
            services.RegisterLogger();
            return services.BuildServiceProvider();
        }

        private static TcpListener Listen()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return listener;
        }

        private static TcpClient Accept(TcpListener listener)
        {
            var accept = listener.AcceptTcpClientAsync();
            // The wait is bounded to 10 seconds. ReceiveTimeout then limits each blocking read to
            // 10 seconds as well.
            Assert.True(accept.Wait(10000), "nothing connected");
            accept.Result.ReceiveTimeout = 10000;
            return accept.Result;
        }

        private static List<JObject> ReadJson(TcpClient client, int count)
        {
            var reader = new JsonTextReader(new StreamReader(client.GetStream())) {SupportMultipleContent = true};
            // SupportMultipleContent allows objects that have no separator between them. If the
            // stream ends early, the list gets null entries rather than fewer items.
            return Enumerable.Range(0, count).Select(i => reader.Read() ? JObject.Load(reader) : null).ToList();
        }
    }
}
