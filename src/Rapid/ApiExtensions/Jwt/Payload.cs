/*
 * Token payload holding only the user id, which Jwt.GetPayload reads back.
 */
namespace Rapid.ApiExtensions.Jwt
{
	public class Payload
	{
		public int Id { get; set; }
	}
}
