// Stand-in for the MsgPack.Cli package, which the NuGet registry here does not serve.
// It holds only the members that zenraLix.Logging calls and hands the packing on to the
// MessagePack package, which packs each value by its runtime type.
using System.IO;
using MessagePack.Resolvers;

namespace MsgPack.Serialization
{
    public class SerializationContext
    {
        public static SerializationContext Default { get; } = new SerializationContext();

        public Serializer<T> GetSerializer<T>()
        {
            // New per call; MsgPack.Cli caches serializers per type.
            return new Serializer<T>();
        }
    }

    public class Serializer<T>
    {
        public void Pack(Stream stream, T value)
        {
            global::MessagePack.MessagePackSerializer.Serialize<object>(stream, value,
                ContractlessStandardResolver.Options);
        }
    }
}
