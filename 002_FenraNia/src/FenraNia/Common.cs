using System.Data;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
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
        public static async Task<List<Attachment>> SaveAttachmentsFromFormAsync(IFormFileCollection files, string strGuid)
        {
            string strFolder = Global.RootPath + "/" + Global.strFileUploadPath + Path.GetFileName(strGuid);
            List<Attachment> attachments = new List<Attachment>();
            foreach (IFormFile file in files)
            {
                await SaveFileAsync(file, strFolder);
                attachments.Add(new Attachment { strAttachmentId = Path.GetFileName(strGuid), strFileName = Path.GetFileName(file.FileName) });
            }
            return attachments;
        }

        /// <summary>Keeps a posted file in strFolder, under its own name.</summary>
        public static async Task SaveFileAsync(IFormFile file, string strFolder)
        {
            Directory.CreateDirectory(strFolder);
            using FileStream stream = File.Create(strFolder + "/" + Path.GetFileName(file.FileName));
            await file.CopyToAsync(stream);
        }

        public static string GetGuid()
        {
            return Guid.NewGuid().ToString();
        }

        public enum enumWorkflowBlock { Horizontal }

        /// <summary>
        /// The steps of a workflow (rows of GetWorkflowList's fields, Manager as a name) side by side, the done ones
        /// marked; blDetail adds their times and manager.
        /// </summary>
        public static string GetWorkflowStep(enumWorkflowBlock block, DataTable dtbStep, bool blDetail)
        {
            StringBuilder sbStep = new StringBuilder("<table class=\"workflow\"><tr>");
            foreach (DataRow row in dtbStep.Rows)
            {
                sbStep.Append("<td>" + (Convert.ToString(row["Status"]) == "1" ? "&#10003; " : "") + WebUtility.HtmlEncode(Convert.ToString(row["Step"])) + " (" + row["WorkflowProgress"] + "%)");
                if (blDetail)
                    sbStep.Append("<br />" + row["StartTime"] + " - " + row["LimitTime"] + "<br />" + row["CompleteTime"] + "<br />" + WebUtility.HtmlEncode(Convert.ToString(row["Manager"])));
                sbStep.Append("</td>");
            }
            return sbStep.Append("</tr></table>").ToString();
        }

        /// <summary>
        /// The workflow XML of a plan's content: each line "n. step name (p%, d days)" is a step that brings the plan
        /// to p% when done, d days after strDate at the latest; content without such lines is one step to 100%.
        /// </summary>
        public static string MakeWorkflowFromExample(string strContent, string strDate)
        {
            XmlDocument xmlWorkflow = new XmlDocument();
            XmlElement root = xmlWorkflow.CreateElement("Workflow");
            xmlWorkflow.AppendChild(root);
            DateTime dtStart = Convert.ToDateTime(strDate);
            MatchCollection steps = Regex.Matches(WebUtility.HtmlDecode(Regex.Replace(strContent ?? "", "<[^>]*>", "\n")), @"^\s*(\d+)\.\s*(.+?)\s*\((\d+)%(?:,\s*(\d+)\s*days?)?\)", RegexOptions.Multiline);
            int intDays = 0;
            foreach (Match step in steps)
            {
                intDays += step.Groups[4].Success ? Convert.ToInt32(step.Groups[4].Value) : 0;
                AddStep(root, step.Groups[1].Value, step.Groups[2].Value, step.Groups[3].Value, Global.GetShortDateString(dtStart), step.Groups[4].Success ? Global.GetShortDateString(dtStart.AddDays(intDays)) : "noLimit");
            }
            if (steps.Count == 0)
                AddStep(root, "1", "Plan", "100", Global.GetShortDateString(dtStart), "noLimit");
            return xmlWorkflow.OuterXml;
        }

        /// <summary>The fields of a workflow step, in their order.</summary>
        public static readonly string[] StepFields = { "Number", "EnglishName", "WorkflowProgress", "StartTime", "LimitTime", "CompleteTime", "Postponements", "ManagerUserId", "Status" };

        static void AddStep(XmlElement root, params string[] values)
        {
            XmlElement step = root.OwnerDocument.CreateElement("Step");
            for (int i = 0; i < StepFields.Length; i++)
                step.AppendChild(root.OwnerDocument.CreateElement(StepFields[i])).InnerText = i < values.Length ? values[i] : i == 6 || i == 8 ? "0" : "";
            root.AppendChild(step);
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

        /// <summary>
        /// Keeps the editor's posted image in a folder of its own under temp/webapp and answers the
        /// CKEditor callback script with its URL (shared by the pages' upload_image).
        /// </summary>
        public static string UploadEditorImage(HttpRequest Request)
        {
            var file = Request.Form.Files.Count > 0 ? Request.Form.Files[0] : null;
            string strPath = "/data/userdata/temp/webapp";
            // 遠端儲存裝置是否啟用
            if (!Global.getStorageEnable().Equals("N"))
                strPath = "/temp/webapp";
            if (file != null)
            {
                var strGuid = Guid.NewGuid().ToString("N");
                // 遠端儲存裝置是否啟用
                if (Global.getStorageEnable().Equals("N"))
                {
                    if (!System.IO.Directory.Exists(Global.strStorageDevice + strPath))
                    {
                        System.IO.Directory.CreateDirectory(Global.strStorageDevice + strPath);
                    }

                    // 判斷實體路徑是否存在
                    if (!System.IO.Directory.Exists(Global.strStorageDevice + strPath + "/" + strGuid))
                    {
                        System.IO.Directory.CreateDirectory(Global.strStorageDevice + strPath + "/" + strGuid);
                    }
                }
                else
                {
                    if (!System.IO.Directory.Exists(Global.strApplicationPath + strPath))
                    {
                        System.IO.Directory.CreateDirectory(Global.strApplicationPath + strPath);
                    }

                    // 判斷實體路徑是否存在
                    if (!System.IO.Directory.Exists(Global.strApplicationPath + strPath + "/" + strGuid))
                    {
                        System.IO.Directory.CreateDirectory(Global.strApplicationPath + strPath + "/" + strGuid);
                    }
                }
                // 遠端儲存裝置是否啟用
                if (Global.getStorageEnable().Equals("N"))
                {
                    using (var fileStream = new FileStream(Global.strStorageDevice + strPath + "/" + strGuid + "/" + System.IO.Path.GetFileName(file.FileName), FileMode.Create, FileAccess.Write))
                    {
                        Task tastk = file.CopyToAsync(fileStream);
                        Task.WaitAll(tastk); //等待非同步寫入完成
                    }
                }
                else
                {
                    using (var fileStream = new FileStream(Global.strApplicationPath + strPath + "/" + strGuid + "/" + System.IO.Path.GetFileName(file.FileName), FileMode.Create, FileAccess.Write))
                    {
                        Task tastk = file.CopyToAsync(fileStream);
                        Task.WaitAll(tastk); //等待非同步寫入完成
                    }
                }
                string strUrl = strPath + "/" + strGuid + "/" + file.FileName;
                // 若遠端寫入服務未啟動，會導致圖片無法正常顯示
                // 遠端儲存裝置是否啟用
                if (!Global.getStorageEnable().Equals("N"))
                    strUrl = "/data" + strUrl;
                string CKEditorFuncNum = Request.Query["CKEditorFuncNum"];
                string url = @"<script>window.parent.CKEDITOR.tools.callFunction(" + CKEditorFuncNum + @", '" + strUrl + @"', '檔案上傳成功!!')</script>";
                return url;
            }
            else
            {
                string CKEditorFuncNum = Request.Query["CKEditorFuncNum"];
                string url = @"<script>window.parent.CKEDITOR.tools.callFunction(" + CKEditorFuncNum + @", null, '無圖片!!')</script>";
                return url;
            }
        }
    }
}
