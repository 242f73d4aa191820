using System.Globalization;
using System.Net;
using FenraNia.Code;

namespace FenraNia
{
    /// <summary>
    /// Attachments are the files in one folder, RootPath/strFileUploadPath/{attachment id}, served from there.
    /// </summary>
    public static class Common
    {
        public static string DisplayAttachment(string strAttachmentId)
        {
            return DisplayAttachment(strAttachmentId, "");
        }

        /// <summary>A link to each attached file, or "" when there are none.</summary>
        public static string DisplayAttachment(string strAttachmentId, string strCss)
        {
            string strFolder = Global.RootPath + "/" + Global.strFileUploadPath + strAttachmentId;
            if (string.IsNullOrEmpty(strAttachmentId) || !Directory.Exists(strFolder))
                return "";
            return string.Concat(Directory.GetFiles(strFolder).Order().Select(strFile => Path.GetFileName(strFile)).Select(strName =>
                "<a class=\"" + strCss + "\" href=\"/" + Global.strFileUploadPath + strAttachmentId + "/" + Uri.EscapeDataString(strName) + "\">" + WebUtility.HtmlEncode(strName) + "</a> "));
        }

        /// <summary>As DisplayAttachment(id, css), led by strText when blShowText is set.</summary>
        public static string DisplayAttachment(string strAttachmentId, string strText, Global.enumAttachmentCSS css, bool blShowText)
        {
            string strLinks = DisplayAttachment(strAttachmentId, css.ToString());
            return blShowText && strLinks != "" ? strText + " " + strLinks : strLinks;
        }

        /// <summary>Keeps the posted files in the attachment folder strGuid.</summary>
        public static async Task SaveAttachmentsFromFormAsync(IFormFileCollection files, string strGuid)
        {
            string strFolder = Global.RootPath + "/" + Global.strFileUploadPath + Path.GetFileName(strGuid);
            Directory.CreateDirectory(strFolder);
            foreach (IFormFile file in files)
            {
                using FileStream stream = File.Create(strFolder + "/" + Path.GetFileName(file.FileName));
                await file.CopyToAsync(stream);
            }
        }

        /// <summary>The value as text; "" for null and DBNull.</summary>
        public static string SetNullToEmpty(object value)
        {
            return value is null or DBNull ? "" : value.ToString();
        }

        public static long? SetObjToLong(object value)
        {
            return value is null or DBNull ? null : Convert.ToInt64(value);
        }

        /// <summary>The date in the text, or DBNull (an SQL value) when there is none.</summary>
        public static object SetStringToDateTime(string text)
        {
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) ? date : DBNull.Value;
        }

        /// <summary>SQL parameters from name, value, name, value, ...; a name without "@" gets one.</summary>
        public static System.Data.SqlClient.SqlParameter[] SetSqlParametersShort(params object[] nameValuePairs)
        {
            return nameValuePairs.Chunk(2).Select(pair => new System.Data.SqlClient.SqlParameter(
                pair[0].ToString().StartsWith('@') ? pair[0].ToString() : "@" + pair[0], pair[1] ?? DBNull.Value)).ToArray();
        }
    }
}
