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

        public static string SetNullToEmpty(object objValue)
        {
            return objValue == null || objValue == DBNull.Value ? "" : objValue.ToString();
        }

        /// <summary>The value as a number, 0 when it is empty or no number.</summary>
        public static int SetObjToInt(object objValue)
        {
            return int.TryParse(SetNullToEmpty(objValue), out int intValue) ? intValue : 0;
        }

        public static string SetDateTimeToString(object objValue)
        {
            return Convert.ToDateTime(objValue).ToString("yyyy-MM-dd HH:mm:ss");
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
    }
}
