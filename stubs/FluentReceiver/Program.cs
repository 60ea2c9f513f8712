// Stand-in for Fluentd's forward input and Fluent Bit's tcp input (format json), which the
// package registries here do not serve. It listens on 127.0.0.1, by default on 24224 and 5170
// (the arguments set them), and prints each record it decodes as one line until it is stopped.
using System.Net;
using System.Net.Sockets;
using MessagePack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

var forwardPort = args.Length > 0 ? int.Parse(args[0]) : 24224;
var tcpPort = args.Length > 1 ? int.Parse(args[1]) : 5170;
await Task.WhenAll(Serve("forward", forwardPort, ReadForward), Serve("tcp", tcpPort, ReadJson));

static async Task Serve(string input, int port, Func<Stream, Task> read)
{
    // Binds only loopback, unlike Fluentd and Fluent Bit, whose inputs listen on all interfaces by
    // default.
    var listener = new TcpListener(IPAddress.Loopback, port);
    listener.Start();
    Console.WriteLine($"{input} input listening on 127.0.0.1:{port}");
    while (true)
    {
        var client = await listener.AcceptTcpClientAsync();
        _ = Task.Run(async () =>
        {
            using (client)
            {
                try
                {
                    await read(client.GetStream());
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"{input}: {ex.Message}");
                }
            }
        });
    }
}

// Forward input, message mode: each message a msgpack array [tag, time, record].
static async Task ReadForward(Stream stream)
{
    using var reader = new MessagePackStreamReader(stream);
    while (await reader.ReadAsync(CancellationToken.None) is { } message)
    {
        var entry = (object[]) MessagePackSerializer.Deserialize<object>(message);
        Console.WriteLine($"forward tag={entry[0]} time={entry[1]} {JsonConvert.SerializeObject(entry[2])}");
    }
}

// Tcp input, format json: JSON objects one after another, with no separator.
static Task ReadJson(Stream stream)
{
    var reader = new JsonTextReader(new StreamReader(stream)) { SupportMultipleContent = true };
    while (reader.Read())
    {
        Console.WriteLine($"tcp {JObject.Load(reader).ToString(Formatting.None)}");
    }
    return Task.CompletedTask;
}
