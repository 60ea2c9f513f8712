/*
 * Abstraction for reading the ambient logging context as a read-only dictionary.
 */
using System.Collections.Generic;

namespace zenraLix.Logging.Context
{
    public interface IExecutionContextAccessor
    {
        IReadOnlyDictionary<string, object> CurrentContext { get; }
    }
}
