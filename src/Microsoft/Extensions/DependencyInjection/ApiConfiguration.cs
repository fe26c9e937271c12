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
			services.AddOpenApi(action ?? (_ => { }));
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

		/// <summary>
		/// 添加 Swagger 文档相关配置
		/// </summary>
		/// <param name="services"></param>
		/// <param name="action"></param>
		/// <returns></returns>
		public static IServiceCollection AddSwaggerDoc(this IServiceCollection services, Action<SwaggerOptions> action = null)
		{
			SwaggerOptions options = new SwaggerOptions();
			action?.Invoke(options);
			options.AddSwaggerDocs();
			AutoConfig.Init();
			services.AddSingleton(options);
			services.AddSwaggerGen(c =>
			{
				foreach (var doc in options.SwaggerDocs)
				{
					c.SwaggerDoc(doc.Key, doc.Value);
				}
				if (options.IgnoreObsolete)
				{
					c.IgnoreObsoleteActions();
				}
				if (options.Security)
				{
					c.AddSecurityDefinition("Bearer", options.SecurityScheme);
					c.AddSecurityRequirement(_ => options.SecurityRequirement);
				}
				c.OperationFilter<AuthResponsesOperationFilter>();
			});
			return services;
		}

		/// <summary>
		/// 启用 Swagger 文档相关配置
		/// </summary>
		/// <param name="app"></param>
		public static void UseSwaggerDoc(this WebApplication app)
		{
			SwaggerOptions options = app.Services.GetRequiredService<SwaggerOptions>();
			app.UseSwagger();
			// Serves wwwroot/swagger-ui/custom.css, written by AutoConfig.
			app.UseStaticFiles();
			app.UseSwaggerUI(c =>
			{
				c.RoutePrefix = options.RoutePrefix;
				foreach (var doc in options.SwaggerDocs)
				{
					c.SwaggerEndpoint($"/swagger/{doc.Key}/swagger.json", doc.Key);
				}
				c.DocExpansion(options.Expansion);
				c.MaxDisplayedTags(options.MaxTags);
				c.InjectStylesheet("/swagger-ui/custom.css");
			});
		}
	}
}
