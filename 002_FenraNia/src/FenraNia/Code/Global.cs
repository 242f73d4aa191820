using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Localization;

namespace FenraNia.Code
{
    /// <summary>
    /// Site settings, page helpers and the signed-in user's values. The user's values are read from the
    /// current request, so they are properties, never fields that hold one user.
    /// </summary>
    public class Global
    {
        public static IHttpContextAccessor HttpContextAccessor;
        public static ILogger Logger;

        /// <summary>The writable web root: uploads and previews are kept and served from here.</summary>
        public static string RootPath;
        public static bool blDebug;

        public static int intDefaultPageSize = 20;
        public static int IntFlowWebNew = 3;
        public static string strMainPath = "/";
        public static string strImagePath = "/images/";
        public static string strFileUploadPath = "upload/attachment/";
        public static long digFileSize = 20;
        public static long int1024 = 1024;
        public static string strStorageApiError = "";

        /// <summary>"N": no remote storage; files are kept on this machine's disk under strStorageDevice.</summary>
        public static string getStorageEnable() => "N";
        public static string strStorageDevice => RootPath;
        public static string strApplicationPath => RootPath;

        public static string xmlSite = "site";
        public static string strCkeLoginUserId = "UserId";
        public static string strUnknownUserId = "";

        public enum enumAttachmentCSS { attachment }

        static HttpContext Context => HttpContextAccessor.HttpContext;

        public static string strLoginUserId => GetCookieString(xmlSite, strCkeLoginUserId, false);
        public static string strLoginDeptId => Context.Session.GetString("DeptId");
        public static string strLoginLanguageId => CultureInfo.CurrentUICulture.Name;

        /// <summary>The signed-in user's value of key, or strUnknownUserId for a guest.</summary>
        public static string GetCookieString(string site, string key, bool isEncrypted)
        {
            return Context.User.FindFirst(key)?.Value ?? strUnknownUserId;
        }

        public static void WriteDebug(string text)
        {
            if (blDebug)
                Logger.LogDebug(text);
        }

        public static void WriteTrace(string text)
        {
            Logger.LogTrace(text);
        }

        public static string GetShortDateString(DateTime date)
        {
            return date.ToString("yyyy-MM-dd");
        }

        public static string GetSmallDateTimeString(DateTime date)
        {
            return date.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>Keyed one-way encryption of text (HMAC-SHA256, hex): a path-safe name that hides the text.</summary>
        public static string Encrypt(string text, string key)
        {
            return Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(text))).ToLower();
        }

        public static string CompriseMessage(string message, string detail, string advice = "")
        {
            return string.Join("<br />", new[] { message, detail, advice }.Where(text => !string.IsNullOrEmpty(text)));
        }

        public static string CompriseErrorMessage(Exception ex, string root)
        {
            return WebUtility.HtmlEncode(ex.Message.Replace(root, ""));
        }

        /// <summary>What a page shows when it could not load: with the error's own text when debugging.</summary>
        public static string CompriseLoadErrorMessage(IStringLocalizer localizer, Exception ex)
        {
            if (blDebug)
                return CompriseMessage(localizer["Could not load page."], CompriseErrorMessage(ex, RootPath), localizer["Please contact system administrator for assistant."]);
            return CompriseMessage(localizer["Could not load page."], localizer["Please contact system administrator for assistant."]);
        }

        /// <summary>The site's value of data: for var_db_schema, the name of the database.</summary>
        public string GetData(StdData data)
        {
            return new MySqlConnector.MySqlConnectionStringBuilder(SqlDb.ConnectionString).Database;
        }

        /// <summary>Links to the pages of a list, at most intMaxLinks of them around the current page.</summary>
        public static string MakePagination(string strPath, int intPage, int intPageSize, int intMaxLinks, long intTotal, string strTag, string strWidth, string strQuery, int intStyle)
        {
            long intPages = (intTotal + intPageSize - 1) / intPageSize;
            long intFirst = Math.Max(1, intPage - intMaxLinks / 2);
            StringBuilder sbPager = new StringBuilder();
            for (long i = intFirst; i <= intPages && i < intFirst + intMaxLinks; i++)
                sbPager.Append(i == intPage ? "<b>" + i + "</b> " : "<a href=\"/" + strPath + "?pager=" + i + "\">" + i + "</a> ");
            return sbPager.ToString();
        }
    }
}
