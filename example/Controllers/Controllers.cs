/*
 * Defines the example's HTTP endpoints. Login turns the posted user id and role into string claims
 * through Jwt.CreateToken and returns the token. The user endpoint needs a signed-in caller and
 * returns the payload rebuilt from that caller's claims. The role list is guarded by the
 * "Permission" policy, which PermissionHandler decides. The orders and dashboard endpoints carry
 * no Authorize. Every body except the licence one is an ApiResult with code "200".
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Rapid.ApiExtensions.Jwt;

namespace Example.Controllers;

/// <summary>A response body; public, since LogFilterAttribute reads it through dynamic.</summary>
public record ApiResult(string Code, object Data);

public record LoginRequest(int UserId, int Role);

[ApiController]
[Route("api/authorization")]
public class AuthorizationController : ControllerBase
{
    [HttpPost("login")]
    public IActionResult Login(LoginRequest request) =>
        Ok(new ApiResult("200", Jwt.CreateToken(new() { ["Id"] = $"{request.UserId}", ["role"] = $"{request.Role}" })));
}

[ApiController]
[Authorize]
[Route("api/user")]
public class UserController : ControllerBase
{
    [HttpGet]
    [LogInfo(Description = "Read the signed-in user")]
    public IActionResult Get() => Ok(new ApiResult("200", Jwt.GetPayload(User.Claims)));
}

[ApiController]
[Authorize(Policy = "Permission")]
[Route("api/role/[action]")]
public class RoleController : ControllerBase
{
    [HttpGet]
    public IActionResult List() => Ok(new ApiResult("200", new[] { "admin", "editor" }));
}

[ApiController]
[Route("api/dashboard")]
public class DashboardController : ControllerBase
{
    /// <summary>Answers the LicenseInfo item that LicenseMiddleware leaves.</summary>
    [HttpGet("license")]
    public IActionResult License() => Ok(HttpContext.Items["LicenseInfo"]);
}

[ApiController]
[Route("api/orders")]
public class OrdersController : ControllerBase
{
    [HttpGet]
    public IActionResult List() => Ok(new ApiResult("200", Array.Empty<string>()));
}
