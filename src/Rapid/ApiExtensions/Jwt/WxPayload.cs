/*
 * Property bag that Jwt.Get<T> can fill from claims whose types match its property names.
 */
namespace Rapid.ApiExtensions.Jwt
{
	public class WxPayload
	{
		public int Id { get; set; }

		public string OpenID { get; set; }

		public string SessionKey { get; set; }

		public int ClientType { get; set; }
	}
}
