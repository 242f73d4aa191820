using System.Net;

namespace FenraNia
{
    /// <summary>Redirects, string filters and the constants of the office pages that WebCore serves.</summary>
    public static class WebHelper
    {
        /// <summary>The box of sent items (OKStateCount).</summary>
        public const string msabk1 = "1";
        /// <summary>A daily report; also the function of recorded events (OaFunction '4'), which work reports are.</summary>
        public const string msabk2 = "4";
        public const string msabk3 = "5"; // weekly report
        public const string msabk4 = "6"; // monthly report
        public const string msabk5 = "7"; // yearly report
        public const string msabl = "Unread reports";
        public const string msabm = "Unread";
        public const string msabc = "Read reports";
        public const string msabd = "Read";
        public const string abbn = "0 B";
        public const string OaSuffixByte = " B";
        public const string OaSuffixKB = " KB";
        public const string OaSuffixMB = " MB";
        public const string OaSuffixGB = " GB";
        public const string OaSuffixTB = " TB";
        public const string OaSuffixPB = " PB";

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

        /// <summary>Whether text is a whole number.</summary>
        public static bool abos(string text)
        {
            return long.TryParse(text, out _);
        }

        /// <summary>An id without the spaces around it, cut to length.</summary>
        public static string abqd(string id, int length)
        {
            return abql(id.Trim(), length);
        }

        /// <summary>Text cut to length.</summary>
        public static string abql(string text, int length)
        {
            return text.Length > length ? text.Substring(0, length) : text;
        }

        /// <summary>A file's id as the text that shows it.</summary>
        public static string mqbf(string id)
        {
            return WebUtility.HtmlEncode(id);
        }
    }
}
