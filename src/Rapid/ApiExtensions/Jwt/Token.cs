namespace Rapid.ApiExtensions.Jwt
{
	/// <summary>
	/// An issued access token, its lifetime in seconds and its refresh token.
	/// </summary>
	public class Token
	{
		public string AccessToken { get; set; }

		public int ExpiresIn { get; set; }

		public string RefreshToken { get; set; }
	}
}
