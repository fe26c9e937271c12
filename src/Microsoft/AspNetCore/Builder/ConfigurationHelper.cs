using Microsoft.Extensions.Configuration;

namespace Microsoft.AspNetCore.Builder
{
    public static class ConfigurationHelper
    {
        /// <summary>
        /// Builds the configuration without a WebApplicationBuilder, from appsettings.json in the
        /// application's base directory and from appsettings.{environment}.json where
        /// ASPNETCORE_ENVIRONMENT names one.
        /// </summary>
        public static IConfiguration BuildConfiguration()
        {
            string environment = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT");
            IConfigurationBuilder builder = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: true);
            if (!environment.IsNullOrEmpty())
            {
                builder.AddJsonFile($"appsettings.{environment}.json", optional: true);
            }
            return builder.Build();
        }
    }
}
