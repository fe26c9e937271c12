/*
 * Holds the settings that AddSwaggerDoc and UseSwaggerDoc read to build the Swagger documents,
 * security and UI. The constructor fills a default document description from the entry assembly's
 * version and the current time, and sets the UI route prefix.
 */
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerUI;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Rapid.ApiExtensions.Swagger
{
	public class SwaggerOptions
	{
		public OpenApiInfo OpenApiInfo { get; set; } = new OpenApiInfo();

		public bool Security { get; set; }

		public bool IgnoreObsolete { get; set; }

		/// <summary>
		/// Starts empty, but the constructor sets it to "api", so the UI is served under /api
		/// unless a caller changes it.
		/// </summary>
		public string RoutePrefix = string.Empty;

		public Dictionary<string, OpenApiInfo> SwaggerDocs { get; set; }

		public SecuritySchemeType Type = SecuritySchemeType.Http;

		public OpenApiSecurityScheme SecurityScheme { get; set; }

		public OpenApiSecurityRequirement SecurityRequirement { get; set; }

		public int MaxTags { get; set; } = 50;

		public DocExpansion Expansion { get; set; } = DocExpansion.None;

		public SwaggerOptions()
		{
			Version version = Assembly.GetEntryAssembly().GetName().Version;
			OpenApiInfo = new OpenApiInfo
			{
				Title = "Web API 文档",
				Version = $"v{version.Major}.{version.Minor}.{version.Build}",
				Description = "更新时间：" + $"{DateTime.Now.ToShortDateString()} {DateTime.Now.ToShortTimeString()}",
				TermsOfService = new Uri("https://www.welvinix.example/service"),
				Contact = new OpenApiContact
				{
					Name = "Albezo Soft",
					Email = "service@welvinix.example",
					Url = new Uri("https://www.welvinix.example"),
				},
				License = new OpenApiLicense
				{
					Name = "MIT",
					Url = new Uri("https://www.welvinix.example/license"),
				}
			};
			RoutePrefix = "api";
		}
	}
}
