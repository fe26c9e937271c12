/*
 * Integration tests that run the example app in memory. They cover login and token reading, tokens
 * sent in the header or the query, the Permission policy, licence refusals, request logging, CORS
 * preflight and the Swagger document. Two further tests build bare hosts. One checks that
 * AddOpenApiDoc applies the caller's document transformer and serves the document under /api. The
 * other forces two requests to overlap inside one log filter, showing that each request keeps its
 * own log entry.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Rapid.ApiExtensions.Jwt;

namespace Rapid.ApiExtensions.Tests;

using Jwt = Rapid.ApiExtensions.Jwt.Jwt;

/// <summary>Runs the example in Production, where it reads appsettings.json, and keeps what it logs.</summary>
public class ExampleFactory : WebApplicationFactory<Program>, ILoggerProvider, ILogger
{
    /// <summary>
    /// Every formatted message from every category lands here. A concurrent queue is used because
    /// server-side logging can run on several threads at once.
    /// </summary>
    public ConcurrentQueue<string> Logs { get; } = new();

    /// <summary>
    /// Forcing Production fixes which settings files the app loads, whatever the runner's
    /// environment. Adding the factory as a provider routes every logger to Log below.
    /// </summary>
    protected override void ConfigureWebHost(IWebHostBuilder builder) =>
        builder.UseEnvironment("Production").ConfigureLogging(logging => logging.AddProvider(this));

    /// <summary>
    /// The factory is its own logger for every category and enables every level. It keeps only the
    /// formatted text, so the tests match on how a message ends.
    /// </summary>
    public ILogger CreateLogger(string categoryName) => this;
    public IDisposable BeginScope<TState>(TState state) => null;
    public bool IsEnabled(LogLevel logLevel) => true;
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) => Logs.Enqueue(formatter(state, exception));
}

/// <summary>
/// One ExampleFactory is shared by all tests in this class, so they share one running app and one
/// log queue. Tokens and log entries from earlier tests stay visible.
/// </summary>
public class ExampleTests(ExampleFactory factory) : IClassFixture<ExampleFactory>
{
    /// <summary>
    /// xUnit builds a test class instance per test, so each test gets a fresh client, but all
    /// clients talk to the same in-memory server.
    /// </summary>
    private readonly HttpClient client = factory.CreateClient();

    private async Task<Token> Login(int userId, int role)
    {
        var response = await client.PostAsJsonAsync("/api/authorization/login", new { userId, role });
        // The token sits under the ApiResult's data property. JsonSerializerOptions.Web matches
        // camelCase names such as accessToken and expiresIn.
        return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("data").Deserialize<Token>(JsonSerializerOptions.Web);
    }

    /// <summary>
    /// The bearer header is added only when a token is given, so tests can also send anonymous
    /// requests or put the token in the query string.
    /// </summary>
    private Task<HttpResponseMessage> Get(string url, string token = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, url);
        if (token != null) request.Headers.Add("Authorization", "Bearer " + token);
        return client.SendAsync(request);
    }

    /// <summary>
    /// The body is parsed whatever the status code, so refusal bodies such as the licence ones can
    /// be read too.
    /// </summary>
    private static async Task<JsonElement> Json(Task<HttpResponseMessage> response) => await (await response).Content.ReadFromJsonAsync<JsonElement>();

    [Fact]
    public async Task Login_issues_a_token_whose_payload_reads_back_the_user_id()
    {
        var token = await Login(7, 2);

        // The lifetime is set by Jwt.CreateToken, not by anything in the login request; this test
        // pins it at 120 seconds.
        Assert.Equal(120, token.ExpiresIn);
        // Decodes the token on the client, with no server involved: the claim string "7" parses
        // back to the int 7.
        Assert.Equal(7, Jwt.GetPayload(token.AccessToken).Id);
        // The same id also comes back through the server, where UserController returns the payload
        // under data.id.
        Assert.Equal(7, (await Json(Get("/api/user", token.AccessToken))).GetProperty("data").GetProperty("id").GetInt32());
    }

    [Fact]
    public async Task Token_is_taken_from_the_header_or_the_query_and_a_missing_or_bad_one_gives_401()
    {
        var token = await Login(7, 2);

        Assert.Equal(HttpStatusCode.OK, (await Get("/api/user?access_token=" + token.AccessToken)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Get("/api/user", token.AccessToken)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Get("/api/user")).StatusCode);
        // Replacing the last two characters alters the signature segment, so the token is refused
        // with 401 instead of being read.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Get("/api/user", token.AccessToken[..^2] + "xx")).StatusCode);
    }

    [Fact]
    public async Task Permission_policy_passes_the_super_admin_and_a_granted_role_and_refuses_others()
    {
        // Role 1 has no key in PermissionHandler's table, so its own permission list is empty. Its
        // pass is therefore decided inside RoleAuthorizationHandler.
        Assert.Equal(HttpStatusCode.OK, (await Get("/api/role/list", (await Login(1, 1)).AccessToken)).StatusCode);
        // Role 2 owns permission 1, whose Url role/list matches this route.
        Assert.Equal(HttpStatusCode.OK, (await Get("/api/role/list", (await Login(2, 2)).AccessToken)).StatusCode);
        // Role 3 maps to an empty list, so the caller is signed in but refused: 403 rather than
        // 401.
        Assert.Equal(HttpStatusCode.Forbidden, (await Get("/api/role/list", (await Login(3, 3)).AccessToken)).StatusCode);
        // With no token the request is challenged as unauthenticated, so the answer is 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Get("/api/role/list")).StatusCode);
    }

    [Fact]
    public async Task Licence_gate_passes_listed_and_login_paths_and_refuses_others_with_the_stand_in()
    {
        // Neither request carries a token. Both are expected to answer code -3, the code
        // License.CheckBinAsync gives when license.bin is absent from the base directory.
        var license = await Json(Get("/api/dashboard/license"));
        var orders = await Json(Get("/api/orders"));

        Assert.Equal(-3, license.GetProperty("code").GetInt32());
        Assert.Equal(-3, orders.GetProperty("code").GetInt32());
        Assert.Contains("许可文件不存在", orders.GetProperty("message").GetString());
        // The OpenAPI document path gets the same refusal.
        Assert.Equal(-3, (await Json(Get("/api/v1.json"))).GetProperty("code").GetInt32());
        // A signed-in call, including the login it depends on, still gets the normal ApiResult
        // with code "200".
        Assert.Equal("200", (await Json(Get("/api/user", (await Login(4, 2)).AccessToken))).GetProperty("code").GetString());
    }

    [Fact]
    public async Task Log_filter_writes_the_entry_with_the_signed_in_account_and_the_result_code()
    {
        // User id 42 is put in the token, and the filter should record it as the account.
        await Get("/api/user", (await Login(42, 2)).AccessToken);

        // Entries are matched on their ending because each message begins with the client IP
        // address.
        Assert.Contains(factory.Logs, entry => entry.EndsWith("GET /api/user account 42 code 200"));
        // The login request carries no token, yet its entry is also expected to show account 42.
        Assert.Contains(factory.Logs, entry => entry.EndsWith("POST /api/authorization/login account 42 code 200"));
    }

    [Fact]
    public async Task Cors_allows_a_listed_origin_with_credentials_and_not_an_unlisted_one()
    {
        // Sends a CORS preflight: OPTIONS with an Origin and the method the real request would
        // use.
        async Task<HttpResponseMessage> Preflight(string origin)
        {
            var request = new HttpRequestMessage(HttpMethod.Options, "/api/orders");
            request.Headers.Add("Origin", origin);
            request.Headers.Add("Access-Control-Request-Method", "GET");
            return await client.SendAsync(request);
        }

        var listed = await Preflight("http://localhost:3000");
        // The listed origin is echoed back instead of *, as CORS requires when credentials are
        // allowed.
        Assert.Equal("http://localhost:3000", listed.Headers.GetValues("Access-Control-Allow-Origin").Single());
        Assert.Equal("true", listed.Headers.GetValues("Access-Control-Allow-Credentials").Single());
        // Only the absence of the Allow-Origin header is checked, not the status code.
        Assert.False((await Preflight("http://other.example")).Headers.Contains("Access-Control-Allow-Origin"));
    }

    [Fact]
    public async Task Swagger_document_has_the_bearer_scheme_and_401_403_only_on_authorized_actions()
    {
        // Fetched anonymously. Unlike /api/v1.json in the licence test, this path must return the
        // document itself.
        var document = await Json(Get("/swagger/v1/swagger.json"));
        var paths = document.GetProperty("paths");

        // /api/user is under a class-level Authorize, so it must list 403; /api/orders has none
        // and must lack 401.
        Assert.True(paths.GetProperty("/api/user").GetProperty("get").GetProperty("responses").TryGetProperty("403", out _));
        Assert.False(paths.GetProperty("/api/orders").GetProperty("get").GetProperty("responses").TryGetProperty("401", out _));
        // The Bearer scheme here comes from the o.AddSecurity() call in Program.
        Assert.Equal("bearer", document.GetProperty("components").GetProperty("securitySchemes").GetProperty("Bearer").GetProperty("scheme").GetString());
        // The UI page at /api/index.html must link the custom stylesheet that AutoConfig.Init
        // writes into wwwroot.
        Assert.Contains("/swagger-ui/custom.css", await (await Get("/api/index.html")).Content.ReadAsStringAsync());
    }
}

public class OpenApiDocTests
{
    [Fact]
    public async Task OpenApiDoc_hands_the_callers_options_on_and_serves_the_document_under_api()
    {
        // A bare host on TestServer with only the OpenAPI services, so no setup from the example
        // app takes part.
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        // The transformer overwrites the title. Seeing that title in the served document shows the
        // caller's callback reached the document pipeline.
        builder.Services.AddOpenApiDoc(options => options.AddDocumentTransformer((document, _, _) =>
        {
            document.Info.Title = "Caller's title";
            return Task.CompletedTask;
        }));
        await using var app = builder.Build();
        app.UseOpenApiDoc();
        // The app must be started before GetTestClient can serve requests.
        await app.StartAsync();

        // Served at /api/v1.json instead of the framework's default /openapi/v1.json.
        var document = await app.GetTestClient().GetFromJsonAsync<JsonElement>("/api/v1.json");

        Assert.Equal("Caller's title", document.GetProperty("info").GetProperty("title").GetString());
    }
}

/// <summary>Holds the first request after the base filter has run until a second request through the same attribute is done.</summary>
internal class HoldingLogFilterAttribute : LogFilterAttribute
{
    /// <summary>
    /// Static gates shared by both requests. FirstHeld opens once /first has passed the base
    /// filter, and SecondDone once /second is finished. RunContinuationsAsynchronously stops
    /// SetResult from running the waiting request inline on the signalling thread.
    /// </summary>
    public static readonly TaskCompletionSource FirstHeld = new(TaskCreationOptions.RunContinuationsAsynchronously), SecondDone = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Each request stores the LogInfo.Path it sees at its very end, keyed by its real path.
    /// </summary>
    public static readonly ConcurrentDictionary<string, string> Logged = new();

    public override async Task OnResultExecutionAsync(ResultExecutingContext context, ResultExecutionDelegate next)
    {
        string path = context.HttpContext.Request.Path;
        // Enforced order: /first runs the base filter, then /second runs its own base filter and
        // finishes, and only then does /first read LogInfo. If the two requests shared one
        // LogInfo, /first would read "/second".
        if (path == "/second") await FirstHeld.Task;
        await base.OnResultExecutionAsync(context, next);
        if (path == "/first") { FirstHeld.SetResult(); await SecondDone.Task; }
        else SecondDone.SetResult();
        Logged[path] = LogInfo.Path;
    }
}

/// <summary>
/// Placed on the class, so both routes of Get pass through HoldingLogFilterAttribute.
/// </summary>
[HoldingLogFilter]
public class HoldingController : ControllerBase
{
    /// <summary>
    /// Two routes on one action, so both requests reach the same action and the same filter
    /// attribute.
    /// </summary>
    [HttpGet("first"), HttpGet("second")]
    public IActionResult Get() => Ok(null);
}

public class LogFilterTests
{
    [Fact]
    public async Task Log_filter_attribute_keeps_each_concurrent_requests_own_entry()
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        // AddApplicationPart makes MVC discover HoldingController in this test assembly.
        builder.Services.AddControllers().AddApplicationPart(typeof(HoldingController).Assembly);
        await using var app = builder.Build();
        app.MapControllers();
        await app.StartAsync();
        var client = app.GetTestClient();

        // Both requests start together. The gates fix the order in which they overlap, whichever
        // one the server picks up first.
        await Task.WhenAll(client.GetAsync("/first"), client.GetAsync("/second"));

        Assert.Equal("/first", HoldingLogFilterAttribute.Logged["/first"]);
        Assert.Equal("/second", HoldingLogFilterAttribute.Logged["/second"]);
    }
}
