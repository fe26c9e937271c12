/*
 * Only Description is set where the attribute is applied, as on UserController.Get. The other five
 * properties hold per-request details rather than declared ones.
 */
namespace Microsoft.AspNetCore.Mvc
{
    /// <summary>
    /// 日誌資訊，標於操作方法上，由 LogFilterAttribute 填入請求和回應的詳細資料
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class LogInfoAttribute : Attribute
    {
        public string IpAddress { get; set; }

        public string Path { get; set; }

        public string Method { get; set; }

        public string Account { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }
    }
}
