using System.Net;

namespace FenraNia
{
    /// <summary>Redirects, string filters and the constants of the office pages that WebCore serves.</summary>
    public static class WebHelper
    {
        /// <summary>The box of sent items (OKStateCount).</summary>
        public const string OaBoxSent = "1";
        /// <summary>A daily report; also the function of recorded events (OaFunction '4'), which work reports are.</summary>
        public const string OaReportDaily = "4";
        public const string OaReportWeekly = "5"; // weekly report
        public const string OaReportMonthly = "6"; // monthly report
        public const string OaReportYearly = "7"; // yearly report
        public const string OaTitleUnread = "Unread reports";
        public const string OaStateUnread = "Unread";
        public const string OaTitleRead = "Read reports";
        public const string OaStateRead = "Read";
        public const string OaSizeZero = "0 B";
        public const string OaSuffixByte = " B";
        public const string OaSuffixKB = " KB";
        public const string OaSuffixMB = " MB";
        public const string OaSuffixGB = " GB";
        public const string OaSuffixTB = " TB";
        public const string OaSuffixPB = " PB";

        /// <summary>Sends the browser on to url; the page that calls it still renders.</summary>
        public static void OaRedirect(HttpContext context, string url)
        {
            context.Response.Redirect(url);
        }

        /// <summary>Text as HTML that shows it as written.</summary>
        public static string OaHtmlEncode(string text)
        {
            return WebUtility.HtmlEncode(text);
        }

        /// <summary>Whether text is a whole number.</summary>
        public static bool OaCheckLong(string text)
        {
            return long.TryParse(text, out _);
        }

        /// <summary>An id without the spaces around it, cut to length.</summary>
        public static string OaCutId(string id, int length)
        {
            return OaCutText(id.Trim(), length);
        }

        /// <summary>Text cut to length.</summary>
        public static string OaCutText(string text, int length)
        {
            return text.Length > length ? text.Substring(0, length) : text;
        }

        /// <summary>A file's id as the text that shows it.</summary>
        public static string OaFileIdHtml(string id)
        {
            return WebUtility.HtmlEncode(id);
        }
    }
}
