/*
 * Exposes the static ambient execution context through an injectable interface.
 */
using System.Collections.Generic;

namespace zenraLix.Logging.Context
{
    public class ExecutionContextAccessor : IExecutionContextAccessor
    {
        public IReadOnlyDictionary<string, object> CurrentContext => ExecutionContext.Current;
    }
}
