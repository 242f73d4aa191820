using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.StaticFiles;

namespace FenraNia.Code
{
    public static class GeneralTool
    {
        public static string LeftPad(string strText, int intLength, char chrPad) => (strText ?? "").PadLeft(intLength, chrPad);

        public static int StrToInt(string strText) => int.TryParse(strText, out int intValue) ? intValue : 0;

        /// <summary>The page number of a pager value: 1 when it is missing or not a number.</summary>
        public static long StrPagerToInt(string strText) => long.TryParse(strText, out long intPage) && intPage > 0 ? intPage : 1;

        /// <summary>An amount in Chinese capital numerals, as written on a cheque.</summary>
        public static string ChineseNumber(decimal decAmount)
        {
            const string strDigits = "零壹贰叁肆伍陆柒捌玖", strUnits = "分角元拾佰仟万拾佰仟亿拾佰仟万";
            long intCents = (long)Math.Round(Math.Abs(decAmount) * 100);
            if (intCents == 0)
                return "零元整";
            string strText = "";
            for (int i = 0; intCents > 0; i++, intCents /= 10)
                strText = strDigits[(int)(intCents % 10)].ToString() + strUnits[i] + strText;
            strText = Regex.Replace(strText, "零角零分$", "整");
            strText = Regex.Replace(strText, "零[拾佰仟]", "零");
            strText = Regex.Replace(strText, "零{2,}", "零");
            strText = Regex.Replace(strText, "零([亿万元])", "$1").Replace("亿万", "亿").Replace("零角", "零");
            strText = Regex.Replace(Regex.Replace(strText, "零分$", ""), "^元", "");
            return (decAmount < 0 ? "负" : "") + strText;
        }

        /// <summary>The text made safe inside HTML and inside a quoted script string.</summary>
        public static string convertHTML(object objText) => WebUtility.HtmlEncode(Convert.ToString(objText));

        public static string htmlFilter(string strText) => WebUtility.HtmlEncode(strText);

        /// <summary>Decrypts a base64 AES text (key and IV from the key text); "" when it can't.</summary>
        public static void aesDecryptBase64(string strKey, string strInput, out string strOutput)
        {
            try
            {
                using Aes aes = Aes.Create();
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(strKey));
                aes.IV = MD5.HashData(Encoding.UTF8.GetBytes(strKey));
                byte[] bytInput = Convert.FromBase64String(strInput);
                strOutput = Encoding.UTF8.GetString(aes.DecryptCbc(bytInput, aes.IV));
            }
            catch (Exception)
            {
                strOutput = "";
            }
        }

        public static string GetContentType(string strFileName) =>
            new FileExtensionContentTypeProvider().TryGetContentType(strFileName, out string strType) ? strType : "application/octet-stream";

        public static string GetLastUrl(HttpRequest request) => request.Path + request.QueryString;

        /// <summary>The folder of the runs' attached files, each kept as "{attachment id}_{name}".</summary>
        public static string GetAttachPath(int intSortId, long intRunId, int intKind) => SetConfig.strAttachPath;

        /// <summary>Removed attachments are kept beside the others on the local disk (0), not in a backup folder.</summary>
        public static int GetAttachIsBackup(int intSortId, long intRunId) => 0;

        /// <summary>The name part that marks a removed attachment of the run.</summary>
        public static string GetNamePath(long intRunId) => "." + intRunId;
    }

    public static class StringTool
    {
        /// <summary>The condition that strField is one of the comma-separated values, or "" for none.</summary>
        public static string SqlIn(string strList, string strField)
        {
            string[] values = (strList ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return values.Length == 0 ? "" : strField + " IN (" + string.Join(",", values.Select(value => "'" + value.Replace("'", "''") + "'")) + ")";
        }

        public static bool chkFindInSet(string strValue, string strList) => (strList ?? "").Split(',').Contains(strValue);
    }

    public static class Responses
    {
        public static string ScriptStart = "<script>";
        public static string ScriptStop = "</script>";
    }

    public static class typLib
    {
        public static class FileManage
        {
            public static void MoveFile(string strFrom, string strTo) => File.Move(strFrom, strTo, true);
        }
    }

    /// <summary>The signed-in user's rights in the workflow pages.</summary>
    public static class UserPurview
    {
        /// <summary>Every signed-in user has the workflow functions.</summary>
        public static bool FunctionPurview(HttpContext context, string strFunctionIds, int intKind) => context.User.Identity.IsAuthenticated;

        public static int SuperManager(HttpContext context) =>
            Convert.ToInt32(SqlDb.Scalar("SELECT IsAdmin FROM users WHERE UserId = @0", GetLoginUserId(context).ToString()) ?? 0);

        /// <summary>The flow categories the user is limited to: "" for all.</summary>
        public static string FlowTypeId(HttpContext context) => "";

        public static int GetLoginUserId(HttpContext context) => GeneralTool.StrToInt(context.User.FindFirst("UserId")?.Value);

        public static int GetUserDeptId(HttpContext context) => GeneralTool.StrToInt(context.Session.GetString("DeptId"));

        /// <summary>The departments the user may pick from, quoted and comma-separated.</summary>
        public static string DeptPrivArrangeInList(HttpContext context, int intKind) =>
            string.Join(",", SqlDb.Query("SELECT DepartmentId FROM departments").Rows.Cast<System.Data.DataRow>().Select(row => "'" + row[0] + "'"));
    }

    /// <summary>The workflow file settings (section SetConfig of the app settings) and the cloud stores' keys.</summary>
    public static class SetConfig
    {
        static string Get(string strKey) => Global.HttpContextAccessor.HttpContext.RequestServices.GetRequiredService<IConfiguration>()["SetConfig:" + strKey];

        public static string strAttachPath => Global.RootPath + "/upload/flow/";
        public static string strFlowDataPath => Global.RootPath + "/upload/flow/backup/";
        public static string strGuidKey => Get("GuidKey");
        public static string strBucketAccessKeyId => Get("BucketAccessKeyId");
        public static string strBucketSecretAccessKey => Get("BucketSecretAccessKey");
        public static string strBucketRegion => Get("BucketRegion");
        public static string strBucketName => Get("BucketName");
        public static string strR2AccessKeyId => Get("R2AccessKeyId");
        public static string strR2SecretAccessKey => Get("R2SecretAccessKey");
        public static string strR2AccountId => Get("R2AccountId");
        public static string strR2BucketName => Get("R2BucketName");
        public static string strConnection => Get("Connection");
        public static string strBlobContainerName => Get("BlobContainerName");
    }
}
