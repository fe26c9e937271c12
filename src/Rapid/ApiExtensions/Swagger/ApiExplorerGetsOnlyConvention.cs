/*
 * Hides from API explorer every action that lacks an HttpGet attribute, so only GET endpoints
 * appear in the generated documentation.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;

namespace Rapid.ApiExtensions.Swagger;

/// <summary>
/// HttpGet依赖关系
/// 作用：隐藏接口中除 HttpGet 方式请求外的其他HTTP请求方式接口
/// </summary>
public class ApiExplorerGetsOnlyConvention : IActionModelConvention
{
    /// <param name="action"></param>
    public void Apply(ActionModel action)
    {
        action.ApiExplorer.IsVisible = action.Attributes.OfType<HttpGetAttribute>().Any();
    }
}
