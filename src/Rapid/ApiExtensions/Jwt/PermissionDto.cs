/*
 * Pairs a permission Id with the Url that the role handler matches against.
 */
namespace Rapid.ApiExtensions.Jwt
{
	public class PermissionDto
	{
		public int Id { get; set; }

		public string Url { get; set; }
	}
}
