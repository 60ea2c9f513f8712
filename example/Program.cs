using System;
using Microsoft.AspNetCore.Hosting.Internal;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;
using zenraLix.Logging.Context;
using zenraLix.Logging.Extensions;

namespace zenraLix.Logging.Example
{
    /// <summary>
    /// Does the ASP.NET Core 2.1 host's part, then logs each argument as one Information event.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // With ASPNETCORE_ENVIRONMENT unset this is Development, which ConfigureNLog maps to
            // the plain nlog.config under the output folder.
            var env = new HostingEnvironment
            {
                EnvironmentName = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "Development",
                ContentRootPath = AppContext.BaseDirectory
            };
            env.ConfigureNLog();

            var services = new ServiceCollection();
            services.AddLogging(b => b.AddNLog());
            services.RegisterLogger();
            var logger = services.BuildServiceProvider().GetRequiredService<ILogger<Program>>();

            // Set before logging: the Tag entry replaces the logger name as each message's tag.
            ExecutionContext.Set("Tag", "example");
            ExecutionContext.Set("RequestId", Guid.NewGuid().ToString());
            foreach (var argument in args)
            {
                // The argument goes in as a value, so braces in it are never read as template
                // holes.
                logger.LogInformation("{Argument}", argument);
            }

            // Both targets send in the background: flush them before the program ends.
            NLog.LogManager.Shutdown();
        }
    }
}
