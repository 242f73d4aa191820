using System.Net;

namespace Brasator.Commons
{
    public static class SafeHtmlEncoder
    {
        public static string HtmlDecode(string strText)
        {
            return WebUtility.HtmlDecode(strText);
        }
    }
}
