using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;

namespace zenraLix.Logging.Context
{
    /// <summary>
    /// A simple contextual logging infrastructure.
    ///
    /// Instead of converting properties into brackets on the logging context
    /// use a propery set/get accessor.
    ///
    /// Generic properties can be used from code as follows:
    ///
    /// ExecutionContext.Set("foo", "bar");
    ///
    /// We can set a pile of properties by using a IEnumerable, e.g.:
    ///
    /// ExecutionContext.Set(someDictionary)
    /// </summary>
    public class ExecutionContext
    {
        /// <summary>
        /// AsyncLocal gives each async flow its own dictionary. Child tasks inherit the value
        /// present when they start, and their later changes do not flow back to the caller.
        /// </summary>
        private static readonly AsyncLocal<IImmutableDictionary<string, object>> current =
            new AsyncLocal<IImmutableDictionary<string, object>>();

        private static IImmutableDictionary<string, object> Value
        {
            // The first read in a flow stores an empty dictionary, so Current is never null.
            get => current.Value ?? (Value = ImmutableDictionary<string, object>.Empty);
            set => current.Value = value;
        }

        public static IReadOnlyDictionary<string, object> Current => Value;

        public static void Set(string key, object value)
        {
            // SetItem overwrites an existing key and returns a new dictionary, so snapshots read
            // earlier stay unchanged.
            Value = Value.SetItem(key, value);
        }

        public static void Set(IEnumerable<KeyValuePair<string, object>> items)
        {
            Value = Value.SetItems(items);
        }
    }
}
