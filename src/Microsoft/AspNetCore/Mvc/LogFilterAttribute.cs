/*
 * An MVC filter that, just before an action's result runs, fills a per-request log record with the
 * client address, request path and method, the account id and a result code, then hands off to the
 * base result pipeline. The record starts as the action method's own LogInfoAttribute when one is
 * declared, otherwise a fresh instance. Because the factory clones the filter for each request,
 * the LogInfo property is never shared between requests. The account and code come from the JWT
 * claims and from the shape of the returned object, with PropExist checking members before dynamic
 * access.
 */
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Rapid.ApiExtensions.Jwt;
using System.Collections;
using System.Dynamic;
using System.Reflection;

namespace Microsoft.AspNetCore.Mvc
{
    /// <summary>
    /// MVC 日誌過濾屬性，用於記錄 API 請求和回應信息
    /// </summary>
    public class LogFilterAttribute : ActionFilterAttribute, IFilterFactory
    {
        /// <summary>
        /// 每個請求使用自己的實例，LogInfo 不在請求之間共用
        /// </summary>
        public bool IsReusable => false;

        /// <summary>
        /// 為請求建立此過濾器的副本
        /// </summary>
        /// <param name="serviceProvider">服務提供者</param>
        /// <returns>過濾器副本</returns>
        public IFilterMetadata CreateInstance(IServiceProvider serviceProvider) => (IFilterMetadata)MemberwiseClone();

        /// <summary>
        /// 日誌資訊，包含請求和回應的詳細資料
        /// </summary>
        protected LogInfoAttribute LogInfo { get; set; }

        /// <summary>
        /// 在操作執行後異步記錄請求和回應數據
        /// </summary>
        /// <param name="context">操作執行上下文</param>
        /// <param name="next">下一個操作執行委派</param>
        /// <returns>非同步任務</returns>
        public override async Task OnResultExecutionAsync(ResultExecutingContext context, ResultExecutionDelegate next)
        {
            // Any failure while gathering details is recorded in the log entry instead of being
            // thrown.
            try
            {
                // 獲取控制器和操作信息
                var controllerActionDescriptor = context.ActionDescriptor as ControllerActionDescriptor;
                // Passing false skips inherited attributes, so only an attribute placed directly
                // on the action method is used.
                LogInfo = controllerActionDescriptor?.MethodInfo.GetCustomAttribute<LogInfoAttribute>(false) ?? new LogInfoAttribute();

                // 獲取客戶端 IP 地址
                LogInfo.IpAddress = context.HttpContext.Request.Headers["X-Forwarded-For"].FirstOrDefault();
                if (LogInfo.IpAddress?.Contains(',') ?? false)
                {
                    LogInfo.IpAddress = LogInfo.IpAddress
                                                .Split(',')
                                                .Where(m => m != "127.0.0.1")
                                                .FirstOrDefault();
                }
                // Values of four characters or fewer fall back to the socket address; for example
                // "::1" has length 3, so the connection's RemoteIpAddress replaces it when
                // present.
                if (LogInfo.IpAddress.IsNullOrEmpty() || (LogInfo.IpAddress?.Length ?? 0) <= 4)
                {
                    if (context.HttpContext.Connection?.RemoteIpAddress != null) LogInfo.IpAddress = context.HttpContext.Connection?.RemoteIpAddress?.ToString();
                }

                // 獲取請求路徑和方法
                LogInfo.Path = context.HttpContext.Request.Path;
                LogInfo.Method = context.HttpContext.Request.Method;

                // 全域LOG檢查JWT Token
                var jwt = Jwt.Get<Payload>(context.HttpContext.User.Claims);

                // 獲取操作結果
                dynamic resultValue = null;
                // Matching is by the simple type name, so only exact OkObjectResult or
                // ObjectResult instances are inspected; other result types leave Account and Code
                // unset.
                Type resultType = context.Result.GetType();
                if (resultType.Name == nameof(OkObjectResult))
                {
                    resultValue = (context.Result as OkObjectResult)?.Value;
                    // When the caller's claims give an Id of 0 and the response reports success
                    // with a Token in Data, the account is read from that token's payload instead.
                    if (jwt != null && jwt.Id == 0 &&
                        resultValue != null &&
                        PropExist((object)resultValue, "Code") &&
                        (resultValue?.Code == "200" ||
                         resultValue?.Code == "201") &&
                        PropExist((object)resultValue, "Data"))
                    {
                        if (resultValue?.Data is Token token)
                        {
                            jwt = Jwt.GetPayload(token.AccessToken);
                        }
                    }

                    // A null payload records account "0".
                    LogInfo.Account = jwt?.Id.ToString() ?? "0";

                    if (PropExist((object)resultValue, "Code"))
                    {
                        // The explicit string cast needs Code to already be a string; any binder
                        // failure is caught below and recorded as code "500".
                        LogInfo.Code = (string)resultValue?.Code;
                    }
                }
                else if (resultType.Name == nameof(ObjectResult))
                {
                    resultValue = (context.Result as ObjectResult)?.Value;
                    // Same flow as the OkObjectResult branch, but success is judged by a numeric
                    // Status of 200 or 201.
                    if (jwt != null && jwt.Id == 0 &&
                        resultValue != null &&
                        PropExist((object)resultValue, "Status") &&
                        (resultValue?.Status == 200 ||
                         resultValue?.Status == 201) &&
                        PropExist((object)resultValue, "Data"))
                    {
                        if (resultValue?.Data is Token token)
                        {
                            jwt = Jwt.GetPayload(token.AccessToken);
                        }
                    }

                    LogInfo.Account = jwt?.Id.ToString() ?? "0";

                    if (PropExist((object)resultValue, "Status"))
                    {
                        // Interpolation turns any Status type into text, unlike the string cast
                        // used for Code.
                        LogInfo.Code = $"{resultValue?.Status}";
                    }
                }
            }
            catch (Exception ex)
            {
                // 發生異常時記錄錯誤信息
                LogInfo.Code = "500";
                // Fields filled before the failure stay in the record; only Code and Description
                // are overwritten.
                LogInfo.Description = ex.Message;
            }

            // 繼續執行操作
            await base.OnResultExecutionAsync(context, next);
        }

        /// <summary>
        /// 檢查對象是否具有指定的屬性
        /// </summary>
        /// <param name="data">要檢查的對象</param>
        /// <param name="propName">屬性名稱</param>
        /// <returns>如果對象具有該屬性則返回 true，否則返回 false</returns>
        private static bool PropExist(dynamic data, string propName)
        {
            // A null value, such as an OkObjectResult with no body, reports false, so callers skip
            // the dynamic member access.
            if (data == null) return false;

            // 處理 ExpandoObject 類型
            if (data is ExpandoObject) return ((IDictionary<string, object>)data).ContainsKey(propName);

            // 處理一般對象類型
            return data.GetType().GetProperty(propName) != null;
        }
    }
}
