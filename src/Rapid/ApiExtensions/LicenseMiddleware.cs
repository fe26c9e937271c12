/*
 * Gates API requests on a license check. Requests under the listed "/api/" prefixes continue at
 * once, marked as licensed with code 200. Other "/api" requests get the result of
 * License.CheckBinAsync, kept in a memory cache, mapped to a code and a message. Each request that
 * gets license info stores it in HttpContext.Items under "LicenseInfo" for later handlers. A code
 * of zero or below ends the request with that JSON, except on the license info route, which always
 * continues. Requests outside "/api" skip the check.
 */
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Caching.Memory;
using Rapid.Core.System.Security;
using System.Collections.ObjectModel;
using System.IO;
using RequestDelegate = Microsoft.AspNetCore.Http.RequestDelegate;

namespace Rapid.ApiExtensions;

/// <summary>
/// Kestrel中间件扩展
/// </summary>
public class LicenseMiddleware
{
    private readonly RequestDelegate _next;
    /// <summary>
    /// Shared across requests: the check result is cached under the key "LicenseResult", so the
    /// check does not run on every request.
    /// </summary>
    private readonly IMemoryCache _memoryCache;
    /// <summary>
    /// These are plain string prefixes after "/api/", not whole segments, so "user" also admits
    /// "/api/users".
    /// </summary>
    private readonly List<string> _paths = ["dashboard", "account", "authorization", "systeminfo", "user", "role", "group", "files", "operationlog", "permission", "systemlog", "system", "wechat", "home", "sse"];
    /// <summary>
    /// Kestrel中间件构造函数
    /// </summary>
    /// <param name="next">下一个中间件</param>
    /// <param name="memoryCache">Memory Cache</param>
    public LicenseMiddleware(RequestDelegate next, IMemoryCache memoryCache)
    {
        _next = next;
        _memoryCache = memoryCache;
    }

    /// <summary>
    /// 中间件执行方法
    /// </summary>
    /// <param name="context">http context</param>
    /// <returns>中间件集合</returns>
    public async Task InvokeAsync(HttpContext context)
    {
        // 查询证书是否有效路由
        bool isLicenseInfoRouter = context.Request.Path.StartsWithSegments("/api/dashboard/license");
        string path = context.Request.Path.Value?.ToLowerInvariant() ?? string.Empty;
        // Because "dashboard" is in the list, the license route matches here too, so the condition
        // below has to exclude it.
        bool isPath = _paths.Where(p => path.StartsWith("/api/" + p)).Any();
        var licenseResult = new LicenseResult
        {
            Code = 200
        };

        // 验证是否请求正式接口
        if (isPath && !isLicenseInfoRouter)
        {
            context.Items.Add("LicenseInfo", licenseResult);
            await _next.Invoke(context);
            return;
        }

        // 登录接口不中止请求
        if (context.Request.Path.StartsWithSegments("/api/authorization"))
        {
            context.Items.Add("LicenseInfo", licenseResult);
            await _next.Invoke(context);
            return;
        }

        var result = new Result();
        if (context.Request.Path.StartsWithSegments("/api"))
        {
            var website = "";

            // On a cache miss, result is left null, so either the check or the catch block fills
            // it.
            if (!_memoryCache.TryGetValue("LicenseResult", out result))
            {
                try
                {
                    result = await License.CheckBinAsync();
                    if (result.Code >= 0)
                    {
                        // Code 3 is cached for one day and other non-negative codes for twelve
                        // hours. Code -4 is cached for 36500 days, while other negative codes are
                        // not cached, so the check runs again on every request.
                        var caheTime = result.Code == 3 ? TimeSpan.FromDays(1) : TimeSpan.FromHours(12);
                        _memoryCache.Set("LicenseResult", result, caheTime);
                    }
                    else
                    {
                        if (result.Code == -4)
                        {
                            _memoryCache.Set("LicenseResult", result, TimeSpan.FromDays(365 * 100));
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures become code -2 carrying the exception text, and they are not
                    // cached.
                    result ??= new Result();
                    result.Code = -2;
                    result.Message = e.Message;
                }
            }

            var licenseErrorMessage = new ReadOnlyDictionary<int, string>(new Dictionary<int, string>
        {
            { -4,  "您的试用授权已到期，请重新申请试用授权 " + website},
            { -3,  "许可文件不存在，请联系官方进行授权 " + website},
            { -2,  "您的授权信息错误，请联系官方进行授权 " + website},
            { -1,  "您的授权已过期，请联系官方进行授权 " + website},
            { 0,  "您的授权已过期，请联系官方进行授权 " + website},
            { 1,  "您的授权即将过期，请联系官方及时续费 " + website},
            { 2,  "您正在使用订阅版系统，请注意按时续费 " + website},
            { 3,  "您正在使用试用版系统，请购买正式版授权 " + website},
            { 200,  "恭喜，您已获取永久正式版许可证，请放心使用！"}
        });

            licenseResult.Code = result.Code;
            licenseErrorMessage.TryGetValue(result.Code, out string? message);
            licenseResult.Message = message;
            // Next to the code and its mapped message, Data carries the remaining valid days from
            // the check result.
            licenseResult.Data = new
            {
                DaysExpire = result.ValidDays
            };
            context.Items.Add("LicenseInfo", licenseResult);

            // For example, code 0 is written as a 200 JSON body and the pipeline stops here, while
            // code 3 continues with the trial message in Items.
            if (result.Code <= 0 && !isLicenseInfoRouter)
            {
                context.Response.StatusCode = 200;
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsJsonAsync(licenseResult);
                return;
            }
        }

        await _next.Invoke(context);
    }
}

public static class MiddlewareExtensions
{
    /// <summary>
    /// UseMiddleware builds LicenseMiddleware with IMemoryCache from dependency injection, so a
    /// memory cache must be registered, and the position of this call in the pipeline decides which
    /// requests are checked.
    /// </summary>
    public static IApplicationBuilder UseLicense(this IApplicationBuilder builder)
    {
        return builder.UseMiddleware<LicenseMiddleware>();
    }
}

/// <summary>
/// Code is 200 on the shortcut paths and otherwise the checked result's code.
/// </summary>
public class LicenseResult
{
    public int Code { get; set; }

    public string Message { get; set; } = String.Empty;

    public object Data { get; set; } = new object();
}
