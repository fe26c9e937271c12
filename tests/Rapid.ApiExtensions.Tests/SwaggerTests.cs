/*
 * Unit tests of the Swagger helpers, run directly on ASP.NET Core model objects with no host. They
 * cover the two ApiExplorer conventions, the two operation filters, SwaggerOptions.AddSwaggerDocs
 * and AddSecurity, and AutoConfig.Init editing the project file and writing wwwroot. Two private
 * controller types give the filters one class-level and one action-level Authorize to inspect.
 * Parallel runs are turned off for every test class in the assembly, so tests that write files or
 * start hosts never overlap.
 */
using System.Reflection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.OpenApi;
using Rapid.ApiExtensions.Swagger;
using Rapid.Extensions.Swagger;
using Swashbuckle.AspNetCore.SwaggerGen;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Rapid.ApiExtensions.Tests;

public class SwaggerTests
{
    /// <summary>
    /// Authorize appears only on the class. AuthResponsesOperationFilter counts it, but
    /// SecurityRequirementsOperationFilter does not.
    /// </summary>
    [Authorize]
    private class SecuredController
    {
        /// <summary>
        /// Carries no HTTP attribute, so the GetsOnly convention hides it.
        /// </summary>
        public void Open() { }
    }

    private class PlainController
    {
        /// <summary>
        /// Authorize sits on the action itself; only this form makes the security-requirement
        /// filter act.
        /// </summary>
        [HttpGet, Authorize(Policy = "Permission")]
        public void Get() { }

        [HttpPost]
        public void Post() { }
    }

    private static MethodInfo Method(Type type, string name) => type.GetMethod(name);

    /// <summary>
    /// The ApiDescription is empty and the schema generator null, so the MethodInfo is the only
    /// real input the filters get.
    /// </summary>
    private static OperationFilterContext Context(MethodInfo method) =>
        new(new ApiDescription(), null, new SchemaRepository(), new OpenApiDocument(), method);

    [Fact]
    public void GetsOnly_convention_hides_every_action_but_HttpGet()
    {
        var get = new ActionModel(Method(typeof(PlainController), "Get"), [new HttpGetAttribute()]);
        var post = new ActionModel(Method(typeof(PlainController), "Post"), [new HttpPostAttribute()]);
        var none = new ActionModel(Method(typeof(SecuredController), "Open"), []);

        foreach (var action in new[] { get, post, none }) new ApiExplorerGetsOnlyConvention().Apply(action);

        Assert.True(get.ApiExplorer.IsVisible);
        // Both the HttpPost action and the action with no attributes are hidden; only HttpGet
        // stays visible.
        Assert.False(post.ApiExplorer.IsVisible);
        Assert.False(none.ApiExplorer.IsVisible);
    }

    [Fact]
    public void GroupPerVersion_convention_groups_by_the_lowercased_last_namespace_segment()
    {
        // This class's namespace is Rapid.ApiExtensions.Tests, so the last segment "Tests"
        // lowercases to "tests".
        var controller = new ControllerModel(typeof(SwaggerTests).GetTypeInfo(), []);

        new ApiExplorerGroupPerVersionConvention().Apply(controller);

        Assert.Equal("tests", controller.ApiExplorer.GroupName);
    }

    [Fact]
    public void AuthResponses_adds_401_and_403_only_under_Authorize_and_keeps_declared_responses()
    {
        // The secured operation already declares a 400, which must survive next to the added 401
        // and 403.
        var secured = new OpenApiOperation { Responses = new OpenApiResponses { ["400"] = new OpenApiResponse { Description = "declared" } } };
        var plain = new OpenApiOperation();

        new AuthResponsesOperationFilter().Apply(secured, Context(Method(typeof(SecuredController), "Open")));
        new AuthResponsesOperationFilter().Apply(plain, Context(Method(typeof(PlainController), "Post")));

        Assert.Contains("401", secured.Responses.Keys);
        Assert.Contains("403", secured.Responses.Keys);
        Assert.Equal("declared", secured.Responses["400"].Description);
        Assert.DoesNotContain("401", plain.Responses.Keys);
        // Even without Authorize, the filter adds a 500 response.
        Assert.Contains("500", plain.Responses.Keys);
    }

    [Fact]
    public void SecurityRequirements_sets_the_bearer_requirement_only_for_an_action_level_Authorize()
    {
        // Both operations start from the same list object, so Assert.Same can show which one the
        // filter left alone.
        var existing = new List<OpenApiSecurityRequirement> { new() };
        var onAction = new OpenApiOperation { Security = existing };
        var onClass = new OpenApiOperation { Security = existing };

        new SecurityRequirementsOperationFilter().Apply(onAction, Context(Method(typeof(PlainController), "Get")));
        new SecurityRequirementsOperationFilter().Apply(onClass, Context(Method(typeof(SecuredController), "Open")));

        // The action-level Authorize replaces the list with one requirement whose single key
        // refers to the Bearer scheme.
        Assert.Equal("Bearer", onAction.Security.Single().Single().Key.Reference.Id);
        // A class-level Authorize alone leaves Security as the very same list.
        Assert.Same(existing, onClass.Security);
    }

    [Fact]
    public void SwaggerDocs_adds_the_default_document_once_and_the_dictionary_form_replaces_it()
    {
        var options = new SwaggerOptions();

        options.AddSwaggerDocs();
        // A second call with another name adds nothing once a document exists.
        options.AddSwaggerDocs("v2");

        Assert.Equal(["v1"], options.SwaggerDocs.Keys);
        // The default document uses the options' own OpenApiInfo object, not a copy.
        Assert.Same(options.OpenApiInfo, options.SwaggerDocs["v1"]);

        // The dictionary overload replaces every document, so v1 is dropped.
        options.AddSwaggerDocs(new Dictionary<string, OpenApiInfo> { ["v3"] = new() });
        Assert.Equal(["v3"], options.SwaggerDocs.Keys);
    }

    [Fact]
    public void AddSecurity_turns_security_on_with_a_bearer_scheme_unless_one_is_given()
    {
        var options = new SwaggerOptions();
        // A scheme of another type is supplied after the default to show that it is taken exactly
        // as given.
        var scheme = new OpenApiSecurityScheme { Type = SecuritySchemeType.ApiKey };

        options.AddSecurity();
        Assert.True(options.Security);
        Assert.Equal("bearer", options.SecurityScheme.Scheme);
        // The default call leaves the requirement list empty.
        Assert.Empty(options.SecurityRequirement);

        // Passing a scheme replaces the default one by reference.
        options.AddSecurity(scheme);
        Assert.Same(scheme, options.SecurityScheme);
    }

    [Fact]
    public void AutoConfig_Init_adds_documentation_settings_to_the_host_project_and_writes_wwwroot()
    {
        // The project directory is the output path cut before its last "\bin" or "/bin". For
        // example, /src/Tests/bin/Debug/net10.0/ gives /src/Tests.
        string host = AppContext.BaseDirectory[..AppContext.BaseDirectory.LastIndexOf(Path.DirectorySeparatorChar + "bin")];
        string project = Path.Combine(host, Assembly.GetEntryAssembly().GetName().Name + ".csproj");
        string wwwroot = Path.Combine(host, "wwwroot");
        // A minimal SDK project with no documentation settings, written over any file at that
        // path.
        File.WriteAllText(project, "<Project Sdk=\"Microsoft.NET.Sdk\"><PropertyGroup><TargetFrameworks>net10.0</TargetFrameworks></PropertyGroup></Project>");
        try
        {
            // Init runs against this project file and the wwwroot folder beside it.
            AutoConfig.Init();

            string saved = File.ReadAllText(project);
            // The saved project must turn on the XML documentation file, carry the warning list
            // and include wwwroot with a trailing backslash.
            Assert.Contains("<GenerateDocumentationFile>True</GenerateDocumentationFile>", saved);
            Assert.Contains("1701;1702;1591", saved);
            Assert.Contains("Include=\"wwwroot\\\"", saved);
            foreach (var file in new[] { "swagger-ui/custom.css", "swagger-ui/custom.css.map", "swagger-ui/redoc.css", "index.html" })
            {
                // Passing file as the message names which file was missing.
                Assert.True(File.Exists(Path.Combine(wwwroot, file)), file);
            }
        }
        finally
        {
            // Runs even when an assertion fails, removing the project file and the whole wwwroot
            // so the next run starts from scratch.
            File.Delete(project);
            if (Directory.Exists(wwwroot)) Directory.Delete(wwwroot, true);
        }
    }
}
