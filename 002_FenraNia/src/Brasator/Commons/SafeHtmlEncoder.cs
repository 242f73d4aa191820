using System.Net;

namespace Brasator.Commons
{
    public static class SafeHtmlEncoder
    {
        public static string HtmlDecode(string strText)
        {
            return WebUtility.HtmlDecode(strText);
        }

        /// <summary>The text as it may stand inside a quoted LIKE pattern: quotes doubled, wildcards and backslashes escaped.</summary>
        public static string UrlSqlEncode(string strText, int intFrom, int intTo)
        {
            return strText.Replace("\\", "\\\\\\\\").Replace("'", "''").Replace("%", "\\%").Replace("_", "\\_");
        }
    }
}
