using Microsoft.AspNetCore.Mvc.ApplicationModels;

namespace Rapid.ApiExtensions.Swagger;

/// <summary>
/// 依据 “同一版本 API 归类”规范， 为不同版本 API 在ApiExplorer界面生成不同"Group"的 Swagger 文档
/// </summary>
public class ApiExplorerGroupPerVersionConvention : IControllerModelConvention
{
    public void Apply(ControllerModel controller)
    {
        // 取 Controller 类的命名空间的最后一段
        var lastPart = controller.ControllerType.Namespace.Split('.').Last().ToLower();

        // The group name is the lowercased last namespace segment, so "App.Controllers.V2" goes
        // into group "v2" and must match a Swagger document name.
        controller.ApiExplorer.GroupName = lastPart;
    }
}
