namespace Rapid.Extensions.Swagger
{

    using Microsoft.AspNetCore.Authorization;
    using Microsoft.OpenApi;
    using Swashbuckle.AspNetCore.SwaggerGen;

    /// <summary>
    /// 添加自定义授权请求头
    /// </summary>
    public class SecurityRequirementsOperationFilter : IOperationFilter
    {
        /// <param name="operation"></param>
        /// <param name="context"></param>
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            // Only method-level AuthorizeAttribute instances count here; attributes on the
            // controller class are not read.
            var attributes = context.MethodInfo.GetCustomAttributes(true).OfType<AuthorizeAttribute>();
            // Attributes without a policy still add a null entry, so a bare Authorize is enough to
            // make the list non-empty.
            var policies = attributes.Select(attr => attr.Policy).Distinct();
            if (policies.Any())
            {
                var securityScheme = new OpenApiSecuritySchemeReference("Bearer", context.Document);
                
                // Any authorized action requires the Bearer scheme, replacing whatever was set on the
                // operation before.
                operation.Security = new List<OpenApiSecurityRequirement> { new() { [securityScheme] = [] } };
            }
        }
    }
}
