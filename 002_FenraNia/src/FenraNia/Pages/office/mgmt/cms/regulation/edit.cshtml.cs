/*
 * Edits one regulation CMS post. OnGet loads the post into the bound properties and issues a new
 * temporary GUID, and the form posts both back to OnPost. OnPost checks the title, uploads the
 * form's files as temporary data under that GUID, saves the post, and on success makes the uploads
 * permanent. Each handler builds its own CmsPostManage and reads the upload size limit first.
 * Errors and the save result are reported through Alert, a redirect to the shared alert page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Localization;
using Brasator.FenraNia.Office;
using System.Data;

namespace FenraNia.Pages.office.mgmt.cms.regulation
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class editModel : PageModel
    {
        private readonly IStringLocalizer<editModel> _stringLocalizer;

        public editModel(IStringLocalizer<editModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Attachment string of the post; after an upload it takes the form
        /// file:&lt;id&gt;;guid:&lt;guid&gt;;.
        /// </summary>
        public string? strAttach;
        /// <summary>
        /// Upload limit in bytes, set by ReadMaxFileSize from the megabyte figure kept in
        /// strAttachMaxSize.
        /// </summary>
        public long intMaxFileSize;
        public string strAttachMaxSize;
        public bool isPost;
        public string? strMessage;
        public string? strStorageError;

        /// <summary>
        /// Bound from the query on GET as well, so the same id reaches OnGet, OnPost and
        /// OnPostDeleteFile.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; }

        /// <summary>
        /// List page number, carried so that Alert's back button returns to the same page of the
        /// list.
        /// </summary>
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage { get; set; }

        /// <summary>
        /// Recipient fields: OnGet fills ToId and ToUser from the PostToId and ToUser columns, and
        /// ToUserName from GetToName; OnPost passes ToId and ToUser on to SaveCmsPost.
        /// </summary>
        [BindProperty]
        public string? ToId { get; set; }

        [BindProperty]
        public string? ToName { get; set; }

        [BindProperty]
        public string? ToUser { get; set; }

        [BindProperty]
        public string? ToUserName { get; set; }

        [BindProperty]
        public string? strPostTitle { get; set; }

        [BindProperty]
        public string? strPostContent { get; set; }

        /// <summary>
        /// JavaScript-encoded copy of the content, set in OnGet so it can sit inside a script
        /// string.
        /// </summary>
        [BindProperty]
        public string? strPostContentRichtext { get; set; }

        /// <summary>
        /// Stored as 1 or 0: OnGet treats only the text "1" as true, and OnPost writes 1 or 0 back.
        /// </summary>
        [BindProperty]
        public bool isPublished { get; set; }

        [BindProperty]
        public bool isAllowComment { get; set; }

        /// <summary>
        /// Per-edit GUID made in OnGet and posted back; uploads are filed under it, and
        /// SetTempUploadData later ties them to the post.
        /// </summary>
        [BindProperty]
        public string? strTempGuid { get; set; }


        public void OnGet()
        {
            CmsPostManage cmsPostManage = new CmsPostManage(ConnectionSecret.Decrypt("iiduKiiiiiidK"), 3);
            ReadMaxFileSize(cmsPostManage);

            //记录查询
            DataTable dtbInstant = cmsPostManage.dbUnit.CreateDataTable("SELECT PostTitle,PostContent,isPublished,isAllowComment,Attachment,PostToId,ToUser FROM CmsPost WHERE PostId = ?", new object[] { intPostId });
            // No row for this id: report it and stop, leaving the bound fields empty.
            if (dtbInstant.Rows.Count == 0)
            {
                Alert(_stringLocalizer["记录不存在或编号错误!"]);
                return;
            }
            DataRow dtrInstant = dtbInstant.Rows[0];
            // A fresh GUID on every load, so each opening of the form files its uploads under its
            // own key.
            strTempGuid = Guid.NewGuid().ToString();
            ToId = dtrInstant["PostToId"].ToString();
            ToUser = dtrInstant["ToUser"].ToString();
            ToUserName = cmsPostManage.GetToName(ToUser);
            strPostTitle = dtrInstant["PostTitle"].ToString();
            strPostContent = dtrInstant["PostContent"].ToString();
            strPostContentRichtext = System.Text.Encodings.Web.JavaScriptEncoder.Default.Encode(strPostContent);
            isPublished = (dtrInstant["isPublished"].ToString() == "1");
            isAllowComment = (dtrInstant["isAllowComment"].ToString() == "1");
            strAttach = dtrInstant["Attachment"].ToString();
        }

        /// <summary>Saves the post with the form's files, then shows the alert page.</summary>
        public void OnPost()
        {
            // Missing session values give an empty user id and no manage rights.
            string strUserId = (HttpContext.Session.GetString("UserId") ?? "");
            bool isPostCmsManage = (HttpContext.Session.GetString("IsPostCmsManage") == "True");
            CmsPostManage cmsPostManage = new CmsPostManage(ConnectionSecret.Decrypt("iiduKiiiiiidK"), 3);
            ReadMaxFileSize(cmsPostManage);
            // Checked before any upload, so a post without a title stores no files.
            if (string.IsNullOrEmpty(strPostTitle))
            {
                Alert(_stringLocalizer["标题不能为空！"]);
                return;
            }

            //上传附件
            strAttach = cmsPostManage.dbUnit.GetDataResult("SELECT Attachment FROM CmsPost WHERE PostId = ?", new object[] { intPostId });
            // The bound comes from UploadTempFileCount for this user and GUID and is read again on
            // each pass, while the files are taken by index from Request.Form.Files.
            for (int l = 0; l < cmsPostManage.UploadTempFileCount(strUserId, strTempGuid); l++)
            {
                IFormFile file = Request.Form.Files[l];
                // The extension test ignores case through ToLower, so a file named a.EXE is
                // refused too.
                if (new[] { ".exe", ".com", ".aspx", ".ashx", ".asax", ".axd" }.Contains(Path.GetExtension(file.FileName).ToLower()))
                {
                    Alert(_stringLocalizer["上传文件失败，禁止上传exe|com|aspx|ashx|asax|axd类型文件！"]);
                    return;
                }
                // Compared in bytes; with no MaxUploadSize set the limit is 0, so any non-empty
                // file is refused.
                if (file.Length > intMaxFileSize)
                {
                    Alert(_stringLocalizer["上传文件失败，限制最大上传文件为"] + strAttachMaxSize + "MB！");
                    return;
                }
                string strUploadDataId = cmsPostManage.UploadTempFile(Request.Form.Files, l, strUserId, strTempGuid, out long intUploadDataSize);
                // The ids "0" and "-1" are reported as a lack of storage space.
                if (strUploadDataId == "0" || strUploadDataId == "-1")
                {
                    Alert(_stringLocalizer["存储空间不足，该附件文件过大无法完成存储！"]);
                    return;
                }
                // Each stored file rewrites strAttach, so after the loop it names the last file
                // uploaded.
                strAttach = "file:" + strUploadDataId + ";guid:" + strTempGuid + ";";
            }

            //存储记录
            strPostContent = SecurityCns.CheckSecurityPost(strPostContent, HttpContext);
            // Saves under the category "regulation", with the publish and comment flags as 1 or 0
            // and 2099-12-31 as a fixed end date; the result text is compared with "OK" below.
            strMessage = cmsPostManage.SaveCmsPost(intPostId, "", "", strPostTitle, "", strUserId, DateTime.Now, isPublished ? 1 : 0, strAttach, "regulation", isAllowComment ? 1 : 0, 0, Convert.ToDateTime("2099-12-31"), strPostContent, DateTime.Now, ToId, ToUser, isPostCmsManage);
            // Only a successful save moves the temporary uploads under this post id.
            if (strMessage == "OK")
            {
                //文件永久存储
                cmsPostManage.SetTempUploadData(intPostId, strTempGuid);
            }
            // The localizer key is built with the save result in it, so the text shown depends on
            // strMessage.
            Alert(_stringLocalizer["页面数据提交：" + strMessage]);
        }

        /// <summary>The largest file that the CMS takes (CmsSetting, in MB).</summary>
        void ReadMaxFileSize(CmsPostManage cmsPostManage)
        {
            strAttachMaxSize = cmsPostManage.dbUnit.GetDataResult("SELECT MaxUploadSize FROM CmsSetting", []);
            // Converts MB to bytes: a setting of 2.5 gives 2.5 × 1024 × 1024 = 2621440, and an
            // empty setting gives 0.
            intMaxFileSize = (strAttachMaxSize == "") ? 0 : Convert.ToInt64(Convert.ToDouble(strAttachMaxSize) * 1024 * 1024);
        }

        void Alert(string strContent)
        {
            // Redirects to the shared alert page, where only the content is URL-encoded and the
            // back button points to index at intPage. The handler keeps running after the
            // redirect, which is why each caller returns right after Alert.
            Response.Redirect("/" + "security/flow/alert/?title=" + _stringLocalizer["信息提示"] + "&content=" + System.Web.HttpUtility.UrlEncode(strContent) + "&button_text_l=" + _stringLocalizer["返回"] + "&button_href_l=index?pager=" + intPage);
        }

        public ActionResult OnPostDeleteFile()
        {
            string strResult = string.Empty;
            // The file is chosen by the code query value, with the session user id and manage flag
            // passed on as in the other handlers. The JSON result is always an empty string.
            new CmsPostManage(ConnectionSecret.Decrypt("iiduKiiiiiidK"), 3).DeletePostFile(intPostId, Request.Query["code"], HttpContext.Session.GetString("UserId") ?? "", HttpContext.Session.GetString("IsPostCmsManage") == "True");
            return new JsonResult(strResult);
        }

        public ActionResult OnGetHomePicture()
        {
            // Always answers 404 for this page.
            return NotFound();
        }
    }
}
