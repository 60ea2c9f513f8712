using Microsoft.Extensions.DependencyInjection;
using zenraLix.Logging.NLogSetup;
using Microsoft.Extensions.Logging;

namespace zenraLix.Logging.Extensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Decorates the registered ILoggerProvider in DI so that the ambient
        /// execution context is passed on to the NLog mapped diagnostic context.
        /// </summary>
        /// <param name="services"></param>
        public static void RegisterLogger(this IServiceCollection services)
        {
            // This only wraps an ILoggerProvider already registered, so it must be called after
            // NLog's provider is registered.
            services.Decorate<ILoggerProvider, PreserveExecutionContextLoggerProvider>();
        }
    }
}
