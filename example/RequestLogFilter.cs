using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Example;

/// <summary>
/// Writes the request log entry that LogFilterAttribute fills once the result has run.
/// </summary>
public class RequestLogFilter(ILogger<RequestLogFilter> logger) : LogFilterAttribute
{
    public override async Task OnResultExecutionAsync(ResultExecutingContext context, ResultExecutionDelegate next)
    {
        await base.OnResultExecutionAsync(context, next);
        logger.LogInformation("Request {IpAddress} {Method} {Path} account {Account} code {Code}",
            LogInfo.IpAddress, LogInfo.Method, LogInfo.Path, LogInfo.Account, LogInfo.Code);
    }
}
