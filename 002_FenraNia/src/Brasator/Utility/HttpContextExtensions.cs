using Microsoft.AspNetCore.Http;

namespace Brasator.Utility
{
    /// <summary>The request's values as the flow pages read them: "" (or 0) for a missing key, and no form on a GET.</summary>
    public static class HttpContextExtensions
    {
        public static string GetRequestFormString(this HttpContext context, string strKey) =>
            context.Request.HasFormContentType ? context.Request.Form[strKey].ToString() : "";

        public static string GetRequestQueryString(this HttpContext context, string strKey) => context.Request.Query[strKey].ToString();

        public static long GetRequestQueryLong(this HttpContext context, string strKey) =>
            long.TryParse(context.GetRequestQueryString(strKey), out long lngValue) ? lngValue : 0;

        public static bool IsPost(this HttpContext context) => HttpMethods.IsPost(context.Request.Method);
    }
}
