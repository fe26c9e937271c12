/*
 * Adds standard HTTP response descriptions to each Swagger operation, including 401 and 403 only
 * for actions whose class or method carries an Authorize attribute.
 */
using Microsoft.AspNetCore.Authorization;

namespace Rapid.ApiExtensions.Swagger;
/// <summary>
/// 添加swagger扩展
/// </summary>
public class AuthResponsesOperationFilter : IOperationFilter
{
    /// <param name="operation"></param>
    /// <param name="context"></param>
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        // Attributes of the declaring class, including inherited ones, are merged with those of
        // the method, so an Authorize on either one counts.
        var authAttributes = context.MethodInfo.DeclaringType.GetCustomAttributes(true)
            .Union(context.MethodInfo.GetCustomAttributes(true))
            .OfType<AuthorizeAttribute>();

        // TryAdd keeps any response an action already declares for that status code, and the
        // description here is used only when none exists.
        operation.Responses.TryAdd("201", new OpenApiResponse { Description = "Created：已成功创建" });
        operation.Responses.TryAdd("202", new OpenApiResponse { Description = "Accepted：已经接受请求" });
        operation.Responses.TryAdd("204", new OpenApiResponse { Description = "No Content：未返回内容" });
        operation.Responses.TryAdd("400", new OpenApiResponse { Description = "Bad Request：请求参数错误，请检查是否按照文档要求发送参数" });
        if (authAttributes.Any())
        {
            operation.Responses.TryAdd("401", new OpenApiResponse { Description = "Unauthorized：未认证，需要用户身份认证，请先登录获取 AccessToken" });
            operation.Responses.TryAdd("403", new OpenApiResponse { Description = "Forbidden：禁止访问，请联系系统管理员获取访问权限" });
        }

        operation.Responses.TryAdd("404", new OpenApiResponse { Description = "Not Found：没有找到资源，检查请求的 API 是否正确" });
        operation.Responses.TryAdd("405", new OpenApiResponse { Description = "Method Not Allowed：不允许的请求方式，注意是否实用合适的请求方式(GET POST PUT DELETE)" });
        operation.Responses.TryAdd("500", new OpenApiResponse { Description = "Internal Server Error：内部服务器错误，请联系服务端开发人员" });
    }
}
