using Microsoft.AspNetCore.Authorization;
using System.Security.Claims;
using Rapid.ApiExtensions.Jwt;

namespace Example;

/// <summary>
/// Fills the signed-in user's roles and permissions from a fixed table, then lets the base class decide.
/// </summary>
public class PermissionHandler : RoleAuthorizationHandler
{
    private static readonly Dictionary<int, List<int>> RolePermissions = new() { [2] = [1], [3] = [] };

    protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, PermissionRequirement requirement)
    {
        Roles = context.User.FindAll(ClaimTypes.Role).Select(c => int.Parse(c.Value)).ToList();
        AllPermissions = [new PermissionDto { Id = 1, Url = "role/list" }];
        requirement.OwnPermissions = Roles.SelectMany(r => RolePermissions.GetValueOrDefault(r, [])).ToList();
        return base.HandleRequirementAsync(context, requirement);
    }
}
