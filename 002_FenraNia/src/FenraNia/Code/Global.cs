using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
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
        public static string strExportPath = "upload/export/";
        /// <summary>The folder of the plan settings and example, relative to RootPath (set at start).</summary>
        public static string strModelsPath = "models/";
        public static string strAppPath => RootPath + "/";
        public static string emptyQuery = "?";
        public static string unknownImage = "?";
        public static string tinyToImage = "&gt;";
        /// <summary>Plan settings: status names, progress values, the plan limit.</summary>
        public static XmlDocument xmlPlan = new XmlDocument();

        /// <summary>"N": no remote storage; files are kept on this machine's disk under strStorageDevice.</summary>
        public static string getStorageEnable() => "N";
        public static string strStorageDevice => RootPath;
        public static string strApplicationPath => RootPath;

        public static string getStorageError() => strStorageApiError;

        /// <summary>The user's client (the domain of the sign-in): its files are kept under /data/userdata/{client}/.</summary>
        public static string getClientId(System.Security.Claims.ClaimsPrincipal user) => user.FindFirst("DomainName")?.Value;

        public static DateTime getCurrentTime(System.Security.Claims.ClaimsPrincipal user) => DateTime.Now;

        public static string formatDateTimeString(System.Security.Claims.ClaimsPrincipal user, string strDateTime, bool blWithTime)
        {
            return DateTime.Parse(strDateTime).ToString(blWithTime ? "yyyy-MM-dd HH:mm" : "yyyy-MM-dd");
        }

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

        /// <summary>Logs text when debugging; each "%s" in it takes the next of args.</summary>
        public static void WriteDebug(string text, params object[] args)
        {
            if (blDebug)
                Logger.LogDebug(text.Replace("%s", "{Arg}"), args);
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

        /// <summary>text without the matches of strPattern.</summary>
        public static string RegMatch(string text, string strPattern)
        {
            return Regex.Replace(text, strPattern, "");
        }

        public static string Left(string text, int intLength)
        {
            return text.Length > intLength ? text.Substring(0, intLength) : text;
        }

        /// <summary>Deletes the temp upload folder RootPath/strPath (one in strFileUploadPath) with what is left in it.</summary>
        public static void CleanTempFiles(string strPath, string strPattern, string strExcept)
        {
            string strFolder = Path.GetFullPath(RootPath + "/" + strPath);
            if (strFolder.StartsWith(Path.GetFullPath(RootPath + "/" + strFileUploadPath)) && Directory.Exists(strFolder))
                Directory.Delete(strFolder, true);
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
