using JWT;
using JWT.Algorithms;
using JWT.Builder;
using JWT.Serializers;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Text;

namespace Rapid.ApiExtensions.Jwt
{
	/// <summary>
	/// Json Web Token（JWT）基本操作类
	/// </summary>
	public class Jwt
	{
		/// <summary>
		/// 创建一个 Token。
		/// </summary>
		/// <param name="payLoad">JWT 所要存储的有效载荷</param>
		/// <param name="expireSeconds">过期时长（单位：秒）</param>
		/// <param name="refreshToken">用于刷新 accessToken 的 refreshToken</param>
		/// <returns></returns>
		public static Token CreateToken(Dictionary<string, string> payLoad, int expireSeconds = 120, string refreshToken = null)
		{
			// Reads configuration on every call, so settings are fetched per token issued.
			IConfiguration configuration = ConfigurationManagement.GetConfiguration();
			AuthenticationOptions options = new AuthenticationOptions();
			configuration.Bind(AuthenticationOptions.SectionKey, options);

			//将 payLoad 中的键值对转化为一组 Claims
			Claim[] claims = payLoad.Select(m => new Claim(m.Key, m.Value)).ToArray();

			// Must use the same SecurityKey, Issuer and Audience as the bearer validation setup,
			// or issued tokens fail validation.
			SigningCredentials signingCredentials = new SigningCredentials(
					new SymmetricSecurityKey(Encoding.UTF8.GetBytes(options.JwtBearer.SecurityKey)),
					SecurityAlgorithms.HmacSha256);

			// Local time is passed; the token handler converts it to UTC epoch seconds, so
			// notBefore is the issue instant and expiry is now plus expireSeconds, e.g. 120 gives
			// a two-minute token.
			DateTime now = DateTime.Now;
			JwtSecurityToken jwtSecurityToken = new JwtSecurityToken(
					issuer: options.JwtBearer.Issuer,
					audience: options.JwtBearer.Audience,
					claims: claims,
					notBefore: now,
					expires: now.AddSeconds(expireSeconds),
					signingCredentials: signingCredentials
			);

			string accessToken = new JwtSecurityTokenHandler().WriteToken(jwtSecurityToken);
			return new Token
			{
				AccessToken = accessToken,
				ExpiresIn = expireSeconds,
				RefreshToken = refreshToken ?? Guid.NewGuid().ToString("N")
			};
		}

		/// <summary>
		/// 根据 Identity Claim 中的声明获取有效荷载（Payload）。
		/// </summary>
		/// <param name="claims"></param>
		/// <returns></returns>
		public static Payload GetPayload(IEnumerable<Claim> claims)
		{
			return Get<Payload>(claims);
		}

		/// <summary>
		/// 根据 JwtToken 中的声明获取有效荷载（Payload）。
		/// </summary>
		/// <param name="accessToken"></param>
		/// <returns></returns>
		public static Payload GetPayload(string accessToken)
		{
			// ReadJwtToken only parses; the signature and lifetime are not checked here.
			return Get<Payload>(new JwtSecurityTokenHandler().ReadJwtToken(accessToken).Claims);
		}

		/// <summary>
		/// 根据 Identity Claim 中的声明获取泛型 T 的实例对象。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="claims"></param>
		/// <returns></returns>
		public static T Get<T>(IEnumerable<Claim> claims) where T : new()
		{
			T result = new T();
			//获取泛型的所有属性名称。
			List<string> propertyNames = typeof(T).GetProperties().Select(m => m.Name).ToList();
			//循环可用的 Claim，获取其中声明与泛型属性名称一致的值，为 T 实例赋值。
			foreach (Claim claim in claims)
			{
				if (propertyNames.Contains(claim.Type))
				{
					PropertyInfo info = typeof(T).GetProperty(claim.Type);

					Type type = info.PropertyType;
					// Unwraps Nullable<T> so int? properties are parsed the same as int.
					if (info.PropertyType.IsGenericType && info.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
					{
						type = info.PropertyType.GetGenericArguments()[0];
					}

					if (info.PropertyType.Name.Equals("Int32") || type.Name.Equals("Int32"))
					{
						// int.Parse throws on a non-numeric claim value; any property type other
						// than int receives the raw string, so such a property must be string.
						info.SetValue(result, int.Parse(claim.Value));
					}
					else
					{
						info.SetValue(result, claim.Value);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// 根据所提供的秘钥，对 token 进行签名 Json 序列化。
		/// </summary>
		/// <param name="payload"></param>
		/// <param name="secret"></param>
		/// <returns></returns>
		public static string Encode(IDictionary<string, object> payload, string secret)
		{
			// Signs with HMAC-SHA256 using the given secret.
			return new JwtEncoder(new HMACSHA256Algorithm(), new JsonNetSerializer(), new JwtBase64UrlEncoder()).Encode(payload, secret);
		}

		/// <summary>
		/// 根据所提供的秘钥，对 token 进行反序列化。
		/// </summary>
		/// <param name="token"></param>
		/// <param name="secret"></param>
		/// <returns></returns>
		public static string Decode(string token, string secret)
		{
			// Signature verification is enforced; a mismatch makes Decode throw.
			return JwtBuilder.Create().WithAlgorithm(new HMACSHA256Algorithm()).WithSecret(secret).MustVerifySignature().Decode(token);
		}
	}
}
