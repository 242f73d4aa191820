using System.Net;

namespace FenraNia
{
    /// <summary>Redirects and string filters of the office pages that WebCore serves.</summary>
    public static class WebHelper
    {
        /// <summary>Sends the browser on to url; the page that calls it still renders.</summary>
        public static void abrk(HttpContext context, string url)
        {
            context.Response.Redirect(url);
        }

        /// <summary>Text as HTML that shows it as written.</summary>
        public static string abqa(string text)
        {
            return WebUtility.HtmlEncode(text);
        }
    }
}
