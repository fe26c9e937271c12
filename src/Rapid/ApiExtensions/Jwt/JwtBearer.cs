namespace Rapid.ApiExtensions.Jwt
{
	/// <summary>
	/// Bound from the "Authentication:JwtBearer" configuration section.
	/// </summary>
	public class JwtBearer
	{
		public bool IsEnabled { get; set; }

		public string SecurityKey { get; set; }

		public string Issuer { get; set; }

		public string Audience { get; set; }
	}
}
