/*
 * Registers a default CORS policy whose origins come from the comma-separated CorsOrigins setting,
 * falling back to AllowedHosts (default "*") when that setting yields no entries.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using System;

namespace Microsoft.Extensions.DependencyInjection
{
	/// <summary>
	/// 跨域设置
	/// </summary>
	public static class CorsConfiguration
	{
		/// <summary>
		/// 添加默认跨域访问配置
		/// </summary>
		/// <param name="services"></param>
		/// <returns></returns>
		public static IServiceCollection AddDefaultCors(this IServiceCollection services, IConfiguration configuration = null)
		{
			if (configuration == null)
			{
				configuration = ConfigurationManagement.GetConfiguration();
			}

			string corsOrigins = configuration.GetValue("CorsOrigins", "");
			string[] origins = corsOrigins.Split(',', StringSplitOptions.RemoveEmptyEntries);

			if (origins.Length == 0)
			{
				string allowHosts = configuration.GetValue("AllowedHosts", "*");

				origins = allowHosts.Split(',', StringSplitOptions.RemoveEmptyEntries);
			}

			return services.AddCors(options =>
			{
				options.AddDefaultPolicy(builder =>
				{
					builder = builder.WithOrigins(origins)
							.AllowAnyHeader()
							.AllowAnyMethod();

					builder = (origins.Length == 1 && origins[0] == "*") ? builder.AllowAnyOrigin() : builder.AllowCredentials();
				});
			});
		}
	}
}
