/*
 * Fills the document map and the security settings on SwaggerOptions. AddSwaggerDoc calls the
 * parameterless document overload after the user callback, so any documents set in that callback
 * are kept.
 */
using Microsoft.OpenApi;
using System.Collections.Generic;

namespace Rapid.ApiExtensions.Swagger
{
	public static class SwaggerOptionsExtensions
	{
		public static void AddSwaggerDocs(this SwaggerOptions options, string name = "v1", OpenApiInfo openApiInfo = null)
		{
			if (openApiInfo == null)
			{
				openApiInfo = options.OpenApiInfo;
			}
			if (options.SwaggerDocs == null)
			{
				options.SwaggerDocs = new Dictionary<string, OpenApiInfo>
				{
					{ name, openApiInfo }
				};

				return;
			}

			// A map that already has entries is left unchanged, so the default "v1" entry is added
			// only when no document was supplied.
			if (options.SwaggerDocs.Count == 0)
			{
				options.SwaggerDocs.Add(name, openApiInfo);
			}
		}

		public static void AddSwaggerDocs(this SwaggerOptions options, Dictionary<string, OpenApiInfo> swaggerDocs)
		{
			options.SwaggerDocs = swaggerDocs;
		}

		public static void AddSecurity(this SwaggerOptions options, OpenApiSecurityScheme scheme = null, OpenApiSecurityRequirement requirement = null)
		{
			options.Security = true;

			options.SecurityScheme = scheme ?? new OpenApiSecurityScheme
			{
				Name = "Authorization",
				In = ParameterLocation.Header,
				Type = SecuritySchemeType.Http,
				Scheme = "bearer",
				BearerFormat = "JWT",
				Description = "JWT 认证头部使用 Bearer 方式. 例如: \"Authorization: Bearer {token}\""
			};

			// An empty requirement is used when none is given, and AddSwaggerDoc registers it
			// together with the "Bearer" definition.
			options.SecurityRequirement = requirement ?? new OpenApiSecurityRequirement();
		}
	}
}
