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

        public static int GetRequestQueryInt(this HttpContext context, string strKey) =>
            int.TryParse(context.GetRequestQueryString(strKey), out int intValue) ? intValue : 0;

        /// <summary>The query's value, else the form's.</summary>
        public static string GetRequestString(this HttpContext context, string strKey) =>
            context.Request.Query.ContainsKey(strKey) ? context.GetRequestQueryString(strKey) : context.GetRequestFormString(strKey);

        public static string PostString(this HttpContext context, string strKey) => context.GetRequestFormString(strKey);

        public static int PostInt(this HttpContext context, string strKey) => int.TryParse(context.PostString(strKey), out int intValue) ? intValue : 0;

        public static long ToLong(this object value) => value == null || value == DBNull.Value ? 0 : Convert.ToInt64(value);

        /// <summary>The chosen items' values, each after a comma (",a,b"); "" when none is chosen.</summary>
        public static string GetSelectedItems(this List<Microsoft.AspNetCore.Mvc.Rendering.SelectListItem> list) =>
            string.Concat((list ?? new()).Where(i => i.Selected).Select(i => "," + i.Value));

        public static bool IsPost(this HttpContext context) => HttpMethods.IsPost(context.Request.Method);
    }
}
