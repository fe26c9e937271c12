/*
 * Registers JWT bearer authentication from the bound "Authentication" section and provides the
 * matching middleware chain. AddJwtAuthentication runs at service registration and
 * UseJwtAuthentication in the request pipeline. The configuration stored here is the same one that
 * Jwt.CreateToken later reads to sign tokens.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Net.Http.Headers;
using Rapid.ApiExtensions;
using Rapid.ApiExtensions.Jwt;
using System;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;

namespace Microsoft.Extensions.DependencyInjection
{
	/// <summary>
	/// 启用认证和授权
	/// </summary>
	public static class AuthConfiguration
	{
		/// <summary>
		/// 添加 Jwt 认证和授权
		/// </summary>
		/// <param name="services"></param>
		/// <param name="configuration"></param>
		public static void AddJwtAuthentication(this IServiceCollection services, IConfiguration configuration = null, string policyName = null)
		{
			if (configuration == null)
			{
				configuration = ConfigurationManagement.GetConfiguration();
			}

			// Stores the configuration so that Jwt.CreateToken reads it back and signs tokens with
			// the same key, issuer and audience checked below.
			ConfigurationManagement.SetConfiguration(configuration);

			Rapid.ApiExtensions.Jwt.AuthenticationOptions authOptions = new Rapid.ApiExtensions.Jwt.AuthenticationOptions();
			configuration.Bind(Rapid.ApiExtensions.Jwt.AuthenticationOptions.SectionKey, authOptions);

			// A missing JwtBearer section throws at startup, before any validation settings are
			// built.
			if (authOptions.JwtBearer == null)
			{
				throw new Exception("请在 appsettings.json 中配置 JwtBearer 相关参数");
			}

			// UseJwtAuthentication always adds the licence middleware, which needs the memory cache.
			services.AddMemoryCache();

			// When this flag is false, nothing is registered beyond the memory cache.
			if (authOptions.JwtBearer.IsEnabled)
			{
				//配置认证
				services.AddAuthentication(options =>
				{
					options.DefaultAuthenticateScheme = "Bearer";
					options.DefaultChallengeScheme = "Bearer";
				}).AddJwtBearer(options =>
				{
					options.Audience = authOptions.JwtBearer.Audience;
					// Issuer, audience, signature and lifetime are all checked, and with zero
					// clock skew a token is rejected as soon as its expiry passes.
					options.TokenValidationParameters = new TokenValidationParameters
					{
						NameClaimType = "name",
						RoleClaimType = "role",
						ValidateIssuerSigningKey = true,
						IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(authOptions.JwtBearer.SecurityKey)),
						ValidateIssuer = true,
						ValidIssuer = authOptions.JwtBearer.Issuer,
						ValidateAudience = true,
						ValidAudience = authOptions.JwtBearer.Audience,
						ValidateLifetime = true,
						ClockSkew = TimeSpan.Zero,
						RequireExpirationTime = true // token必须包含过期时间
					};

					options.Events = new JwtBearerEvents
					{
						OnMessageReceived = context =>
						{
							// The header takes priority, so when both are present only the
							// Authorization header is used; a request with ?access_token=abc alone
							// gives the token abc.
							var accessTokens = context.Request.Headers[HeaderNames.Authorization];
							var queryTokens = context.Request.Query["access_token"];
							context.Token = accessTokens.Count > 0 ? accessTokens[0] : (queryTokens.Count > 0 ? queryTokens[0] : null);
							// Strips the scheme, so "Bearer abc" becomes "abc"; a value without
							// the prefix is used as is.
							if (context.Token != null && context.Token.StartsWith("Bearer "))
							{
								context.Token = context.Token["Bearer ".Length..].Trim();
							}
							return Task.CompletedTask;
						}
					};
				});

				//添加授权
				if (!policyName.IsNullOrEmpty())
				{
					//创建授权策略
					services.AddAuthorizationBuilder().AddPolicy(policyName, policy =>
					{
						policy.AddRequirements(new PermissionRequirement());
					});
				}
			}
		}

		/// <summary>
		/// 启用授权和许可
		/// </summary>
		/// <param name="app"></param>
		/// <returns></returns>
		public static IApplicationBuilder UseJwtAuthentication(this IApplicationBuilder app)
		{
			// Authentication must come before authorization so the user is set before policies
			// run, and the licence check runs after both.
			app.UseAuthentication();

			app.UseAuthorization();

			app.UseLicense();

			return app;
		}
	}
}
