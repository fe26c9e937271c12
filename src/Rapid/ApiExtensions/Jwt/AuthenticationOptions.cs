/*
 * Binding target for the "Authentication" configuration section that holds the JWT bearer
 * settings.
 */
namespace Rapid.ApiExtensions.Jwt
{
	internal class AuthenticationOptions
	{
		public const string SectionKey = "Authentication";

		public JwtBearer JwtBearer { get; set; }
	}
}
