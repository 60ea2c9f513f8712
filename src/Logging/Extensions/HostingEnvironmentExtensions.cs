/*
 * Picks the NLog config file from the hosting environment: Development and the environment named
 * Local use nlog.config, any other uses nlog.<EnvironmentName>.config, e.g. Staging loads
 * nlog.Staging.config.
 */
using Microsoft.AspNetCore.Hosting;
using NLog.Web;

namespace zenraLix.Logging.Extensions
{
    public static class HostingEnvironmentExtensions
    {
        public static void ConfigureNLog(this IHostingEnvironment env)
        {
            if (env.IsDevelopment() || env.IsEnvironment("Local"))
            {
                env.ConfigureNLog("nlog.config");
            }
            else
            {
                env.ConfigureNLog($"nlog.{env.EnvironmentName}.config");
            }
        }
    }
}
