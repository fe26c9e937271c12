/*
 * Meets the permission requirement when the roles include Id 1, or when the permission Id found
 * for the current controller/action is among the requirement's owned Ids. Any exception fails
 * authorization instead of propagating.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Rapid.ApiExtensions.Jwt
{
	public class RoleAuthorizationHandler : AuthorizationHandler<PermissionRequirement>
	{
		protected List<int> Roles { get; set; }

		protected List<PermissionDto> AllPermissions { get; set; }

		protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, PermissionRequirement requirement)
		{
			try
			{
				// 判断角色是否超级管理员。
				if (Roles.Contains(1)) // Id = 1 : 角色默认为超级管理员，拥有全部权限。
				{
					context.Succeed(requirement);
					return Task.CompletedTask;
				}

				HttpContext httpContext = (context.Resource as DefaultHttpContext).HttpContext;
				string controllerName = httpContext.Request.RouteValues["controller"].ToString();
				string actionName = httpContext.Request.RouteValues["action"].ToString();
				// Route values are joined and lower-cased, so controller Users with action GetList
				// gives "users/getlist", which must equal a permission Url exactly; an unmatched
				// Url yields Id 0.
				string url = $"{controllerName}/{actionName}".ToLower();

				//获取当前访问地址的权限。
				var id = AllPermissions.Where(m => m.Url == url).Select(m => m.Id).FirstOrDefault();

				//判断角色是否拥有当前访问地址的权限。
				if (requirement.OwnPermissions.Contains(id))
				{
					context.Succeed(requirement);
				}
				else
				{
					context.Fail();
				}
			}
			catch (System.Exception)//异常告诉授权失败 防止出错后不跳转出错提示页面
			{
				context.Fail(); //授权失败
			}

			return Task.CompletedTask;
		}
	}
}
