using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace Microsoft.AspNetCore.Builder
{
    public static class ConfigurationManagement
    {
        /// <summary>
        /// Shared across all overloads and builders for the process lifetime.
        /// </summary>
        private static IConfiguration Configuration;
        /// <summary>
        /// Gets the application configuration.
        /// 
        /// This method is idempotent and will return the same instance of the configuration (singleton pattern).
        /// 
        /// </summary>
        public static IConfiguration GetConfiguration(this WebApplicationBuilder builder, string fileName = "appsettings", bool optional = false, bool reloadOnChange = false)
        {
            // The null check is not locked, so concurrent first calls may each build, and the last
            // assignment wins.
            if (Configuration == null)
            {
                // In development the file name gets ".Development.json" and is always required,
                // ignoring the optional argument. Build() snapshots every source added to the
                // builder so far, so sources added later are not seen.
                Configuration = (builder.Environment.IsDevelopment()
                                            ? builder.Configuration.AddJsonFile($"{fileName}.Development.json", optional: false, reloadOnChange: reloadOnChange)
                                            : builder.Configuration.AddJsonFile($"{fileName}.json", optional: optional, reloadOnChange: reloadOnChange))
                                .Build();
            }
            return Configuration;
        }
        /// <summary>
        /// Gets the application configuration without requiring the application builder.
        /// 
        /// This method is idempotent and will return the same instance of the configuration (singleton pattern).
        /// 
        /// </summary>
        public static IConfiguration GetConfiguration()
        {
            if (Configuration == null)
            {
                Configuration = ConfigurationHelper.BuildConfiguration();
            }
            return Configuration;
        }
        /// <summary>
        /// Sets the application configuration directly, bypassing the file-based approach.
        /// This method should be called before any application components that rely on configuration are initialized.
        /// </summary>
        public static void SetConfiguration(IConfiguration configuration)
        {
            // First writer wins: once any overload has filled the field, later values are silently
            // ignored, so this must run before either GetConfiguration call.
            if (Configuration == null)
            {
                Configuration = configuration;
            }
        }
    }
}
