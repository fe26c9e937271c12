/*
 * Authorization requirement carrying the permission Ids a caller owns, which the role handler
 * checks.
 */
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;

namespace Rapid.ApiExtensions.Jwt
{
	public class PermissionRequirement : IAuthorizationRequirement
	{
		public TimeSpan ExpireationTime { get; set; }

		public List<int> OwnPermissions { get; set; }
	}
}
