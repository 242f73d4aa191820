/*
 * Constants and helpers for pages: the organization time zone, which is the server's local zone
 * id, markers for attachment thumbnails, scripts that a page writes into its response, and the
 * ViewData entries that a picker reads for its limit.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace FenraNia.Const
{
    public static class Configs
    {
        public static string OrganizationTimeZone => TimeZoneInfo.Local.Id;
    }

    public static class AttachConstant
    {
        public static class AttachFull
        {
            public const int AttachNo = 0;
        }

        public static class AttachSpecial
        {
            public const string FileSmallThumb = ".small";
            public const string FileMinThumb = ".min";
        }
    }

    /// <summary>Scripts that a page writes to tell the user and leave.</summary>
    public static class JSMin
    {
        public static class Js
        {
            /// <summary>
            /// Serializing the joined text yields a quoted JavaScript string whose quotes and angle
            /// brackets are escaped, so the message can't close the literal or the script tag.
            /// Title and message are run together with no separator.
            /// </summary>
            public static string Alert(string strTitle, string strMessage) => "<script>alert(" + JsonSerializer.Serialize(strTitle + strMessage) + ");</script>";
            public static string Close() => "<script>window.close();</script>";
            public static string Return() => "<script>history.back();</script>";
        }
    }

    public static class PageHelper
    {
        /// <summary>The most items that the page's picker takes, and their unit.</summary>
        public static void SetMaxSelect(PageModel page, int intMax, string strUnit)
        {
            // The view reads these two keys to cap its picker.
            page.ViewData["MaxSelect"] = intMax;
            page.ViewData["MaxSelectUnit"] = strUnit;
        }
    }
}
