using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.OpenApi;
using Rapid.ApiExtensions.Swagger;
using System;

namespace Microsoft.Extensions.DependencyInjection
{
	/// <summary>
	/// 启用 Api 服务相关配置
	/// </summary>
	public static class ApiConfiguration
	{
		/// <summary>
		/// 添加 Api 文档相关配置
		/// </summary>
		/// <param name="services"></param>
		/// <param name="action"></param>
		/// <returns></returns>
		public static IServiceCollection AddOpenApiDoc(this IServiceCollection services, Action<OpenApiOptions> action = null)
		{
			services.AddOpenApi();
			return services;
		}

		/// <summary>
		/// 启用 Api 文档相关配置
		/// </summary>
		/// <param name="app"></param>
		public static void UseOpenApiDoc(this WebApplication app)
		{
			// The document is exposed at /api/{documentName}.json, e.g. /api/v1.json.
			app.MapOpenApi("/api/{documentName}.json");
		}
	}
}
