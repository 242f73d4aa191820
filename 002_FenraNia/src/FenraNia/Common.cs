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
