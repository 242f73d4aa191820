/*
 * Edits an existing CMS post. OnGet looks up the post's type in CmsType and derives who the type
 * publishes to: everyone, a position, a department or one user. It turns the visitor away unless
 * they match that audience, then fills the bound form fields from the CmsPost row along with a
 * fresh strTempGuid. OnPost checks the title and security, stages any uploaded files as temp data
 * under that GUID, and saves through SaveCmsPost; SetTempUploadData runs for the same GUID only
 * after a save returns "OK". OnPostDeleteFile and OnGetHomePicture are small handlers that act on
 * one attachment named by the "code" query value.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Web;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Primitives;
using Microsoft.AspNetCore.Html;

namespace FenraNia.Pages.office.mgmt.cms.post
{
    [Authorize]
    [ValidateAntiForgeryToken]
    //栏目管理
    public partial class editModel : PageModel
    {
        /// <summary>
        /// Localizes every user-facing message; the Chinese literals passed to it are the lookup
        /// keys.
        /// </summary>
        private readonly IStringLocalizer<editModel> _stringLocalizer;

        public editModel(IStringLocalizer<editModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Holds the attachment string: read from CmsPost in OnGet, and in OnPost either built from
        /// a staged upload or reloaded from the stored row.
        /// </summary>
        public string strAttach;
        /// <summary>
        /// Largest accepted file in bytes, derived from CmsSetting.MaxUploadSize given in
        /// megabytes; it stays 0 when CmsSetting has no row.
        /// </summary>
        public long intMaxFileSize;
        public string strAttachMaxSize;
        /// <summary>
        /// isPost, strMessage and strStorageError are page state for the view; OnGet resets them
        /// only when the id is 0 or the type id is empty.
        /// </summary>
        public bool isPost;
        public string strMessage;
        public string strStorageError;

        //strTypeId
        [BindProperty(Name = "type_id", SupportsGet = true)] public string strTypeId { get; set; }
        //intPostId
        [BindProperty(Name = "id", SupportsGet = true)] public long intPostId { get; set; }
        //intPage
        [BindProperty(Name = "pager", SupportsGet = true)] public long intPage { get; set; }
        //ToId
        [BindProperty] public string ToId { get; set; }
        //ToName
        [BindProperty] public string ToName { get; set; }
        //ToUser
        [BindProperty] public string ToUser { get; set; }
        //ToUserName
        [BindProperty] public string ToUserName { get; set; }
        //strPostTitle
        [BindProperty] public string strPostTitle { get; set; }
        //strPostContent
        [BindProperty] public string strPostContent { get; set; }
        //strPostContentRichtext
        [BindProperty] public string strPostContentRichtext { get; set; }
        //isPublished
        [BindProperty] public bool isPublished { get; set; } = true;
        //isAllowComment
        [BindProperty] public bool isAllowComment { get; set; } = true;
        //strTempGuid
        [BindProperty] public string strTempGuid { get; set; }

        //strTypeName
        public string strTypeName { get; set; }

        /// <summary>
        /// Every early exit is a redirect followed by return, so the form fields are only filled
        /// for a user who passes the type lookup and the audience check.
        /// </summary>
        public void OnGet()
        {
            //获取窗体参数
            StringValues code = Request.Query["code"];
            StringValues typeid = Request.Query["typeid"];

            //初始化
            string strUserId = (HttpContext.Session.GetString("UserId") ?? "");
            string strUserName = HttpContext.Session.GetString("UserName") ?? "";
            string strDeptId = (HttpContext.Session.GetString("DeptId") ?? "");
            string strDeptName = (HttpContext.Session.GetString("DeptName") ?? "");
            if (string.IsNullOrEmpty(strUserId))
            {
                Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                response.Redirect("/" + "login/?ReturnUrl=" + Request.Path);
                return;
            }

            //实例化类
            CmsPostManage cmsPostManage = new CmsPostManage(ConnectionSecret.Decrypt("iiduKiiiiiidK"), 3);
            DataTable dtbInstant;
            DataRow dtrInstant;

            //栏目查询
            dtbInstant = cmsPostManage.dbUnit.CreateDataTable("SELECT * FROM CmsType WHERE TypeId = ?", new object[] { strTypeId });
            // The type row decides both the audience label shown on the form and who may edit;
            // with no row the visitor is sent to the 'content deleted' alert.
            if (dtbInstant.Rows.Count > 0)
            {
                strTypeName = dtbInstant.Rows[0]["TypeName"].ToString();

                // ToPublish is the audience id and ToUser the user list; both are copied into the
                // bound ToId and ToUser properties that OnPost later passes to SaveCmsPost.
                string strTypeToPublish = dtbInstant.Rows[0]["ToPublish"].ToString();
                string strTypeToUser = dtbInstant.Rows[0]["ToUser"].ToString();
                string strToId = strTypeToPublish;
                string strToUser = strTypeToUser;
                string strToName = null;
                string strToUserName = cmsPostManage.GetToName(strToUser);
                // The chain below reads the first character with Substring(0, 1), so a ToPublish
                // value that is empty rather than "AllUsers" throws ArgumentOutOfRangeException.
                if (strToId == "AllUsers")
                {
                    strToName = _stringLocalizer["所有人"];
                }

                //发布标题
                if (strToId == "AllUsers")
                {
                    strToName = _stringLocalizer["所有人"];
                }
                else if (strToId.Substring(0, 1) == "P")
                {
                    // The first character picks the lookup: an id starting with "P" is a position
                    // read from Org_Post, and one starting with "D" is a department read from
                    // Org_Department. For example, "D012" reads DeptName for DeptId "D012".
                    strToName = cmsPostManage.dbUnit.GetDataResult("SELECT PostName FROM Org_Post WHERE PostId=?", new object[] { strToId });
                    strToName = _stringLocalizer["取用户职务："] + strToName;
                }
                else if (strToId.Substring(0, 1) == "D")
                {
                    strToName = cmsPostManage.dbUnit.GetDataResult("SELECT DeptName FROM Org_Department WHERE DeptId=?", new object[] { strToId });
                    strToName = _stringLocalizer["取用户部门："] + strToName;
                }
                else if (strToId.Substring(0, 1) == "U")
                {
                    strToName = strToName + _stringLocalizer["的信息"];
                }
                ToId = strToId; ToName = strToName; ToUser = strToUser; ToUserName = strToUserName;

                //判断是否授权
                if (strToId == "AllUsers")
                {

                }
                else if (strToId.Substring(0, 1) == "P")
                {
                    // Position audiences allow editing only when GetUserPostId() equals the
                    // audience id exactly; a null result is compared as the empty string, so it
                    // never matches a non-empty id.
                    if ((GetUserPostId() ?? "") == strToId)
                    {

                    }
                    else
                    {
                        strMessage = _stringLocalizer["您没有编辑权限："] + strToName + _stringLocalizer["发布的文章！"];
                        Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                        response.Redirect("/" + "security/flow/alert/?title=" + _stringLocalizer["信息提示"] + "&content=" + HttpUtility.UrlEncode(strMessage) + "&button_text_l=" + _stringLocalizer["返回"] + "&button_href_l=../index/?typeid=" + strTypeId + "&pager=" + intPage);
                        return;
                    }
                }
                else if (strToId.Substring(0, 1) == "D")
                {
                    // Department audiences allow editing when the id is one of the comma-separated
                    // items from GetAllUserPostDepartmentId(). Whole items are compared, so a list
                    // "D01,D02" admits D02 but not D0.
                    if (GetAllUserPostDepartmentId().Split(new char[] { ',' }).ToList().Contains(strToId))
                    {
                        //校验
                    }
                    else
                    {
                        strMessage = _stringLocalizer["您没有编辑权限："] + strToName + _stringLocalizer["发布的文章！"];
                        Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                        response.Redirect("/" + "security/flow/alert/?title=" + _stringLocalizer["信息提示"] + "&content=" + HttpUtility.UrlEncode(strMessage) + "&button_text_l=" + _stringLocalizer["返回"] + "&button_href_l=../index/?typeid=" + strTypeId + "&pager=" + intPage);
                        return;
                    }
                }
                else if (strToId == strUserId)
                {
                    //校验
                }
                else
                {
                    // Any other audience id passes only when it equals the session user id, so a
                    // single-user audience lets just that user edit. All denials show the audience
                    // label and link back to the list with the same type and page.
                    strMessage = _stringLocalizer["您没有编辑权限："] + strToName + _stringLocalizer["发布的文章！"];
                    Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                    response.Redirect("/" + "security/flow/alert/?title=" + _stringLocalizer["信息提示"] + "&content=" + HttpUtility.UrlEncode(strMessage) + "&button_text_l=" + _stringLocalizer["返回"] + "&button_href_l=../index/?typeid=" + strTypeId + "&pager=" + intPage);
                    return;
                }

                //检查临时文件目录
                if (string.IsNullOrEmpty(cmsPostManage.GetConfigValue("CmsFilePath", "CmsConfig")))
                {
                    //创建临时保存目录
                    string strConfigDir = Directory.GetCurrentDirectory();
                    // When no CmsFilePath is configured, the temp folder under wwwroot is created
                    // relative to the process working directory; CreateDirectory leaves an
                    // existing folder as it is.
                    System.IO.Directory.CreateDirectory(Path.Combine(strConfigDir, "wwwroot", "upload/cmsfiles/temp"));
                }
            }
            else
            {
                Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                response.Redirect("/" + "security/flow/alert/?title=" + _stringLocalizer["信息提示"] + "&content=" + _stringLocalizer["无法修改信息，内容已删除！"] + "&button_text_l=" + _stringLocalizer["返回"] + "&button_href_l=javascript:history.back()");
                return;
            }

            //附件上传大小
            strAttach = "";
            intMaxFileSize = 0;
            strAttachMaxSize = "";
            dtbInstant = cmsPostManage.dbUnit.CreateDataTable("SELECT MaxUploadSize,MaxAttachment FROM CmsSetting");
            if (dtbInstant.Rows.Count > 0)
            {
                strAttachMaxSize = dtbInstant.Rows[0]["MaxUploadSize"].ToString();
                intMaxFileSize = Convert.ToInt64(Convert.ToDouble(strAttachMaxSize) * 1024 * 1024);
            }

            //记录查询
            if ((intPostId != 0) && (strTypeId != ""))
            {
                // The post is read by PostId alone; the type id only decides whether this branch
                // runs.
                dtbInstant = cmsPostManage.dbUnit.CreateDataTable("SELECT PostTitle,PostContent,isPublished,isAllowComment,Attachment FROM CmsPost WHERE PostId = ?", new object[] { intPostId });
                if (dtbInstant.Rows.Count > 0)
                {
                    dtrInstant = dtbInstant.Rows[0];
                    // A new GUID on each form load groups this editing session's temp uploads;
                    // OnPost uses the posted value to count them and later passes it to
                    // SetTempUploadData.
                    strTempGuid = System.Guid.NewGuid().ToString();
                    strPostTitle = dtrInstant["PostTitle"].ToString();
                    strPostContent = dtrInstant["PostContent"].ToString();
                    strPostContentRichtext = System.Text.Encodings.Web.JavaScriptEncoder.Default.Encode(dtrInstant["PostContent"].ToString());
                    // Only the text "1" counts as true, so "0", "True" or a null column (which
                    // gives an empty string) all give false.
                    isPublished = (dtrInstant["isPublished"].ToString() == "1");
                    isAllowComment = (dtrInstant["isAllowComment"].ToString() == "1");
                    strAttach = dtrInstant["Attachment"].ToString();
                    // Returning here skips the reset in the else branch, so isPost, strMessage and
                    // strStorageError keep their default values.
                    return;
                }
                else
                {
                    // A missing row for a non-zero id ends at the alert page with a history-back
                    // button.
                    strMessage = _stringLocalizer["记录不存在或编号错误!"];
                    Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                    response.Redirect("/" + "security/flow/alert/?title=" + _stringLocalizer["信息提示"] + "&content=" + _stringLocalizer["记录不存在或编号错误!"] + "&button_text_l=" + _stringLocalizer["返回"] + "&button_href_l=javascript:history.back()");
                    return;
                }
            }
            else
            {
                isPost = false;
                strMessage = "";
                strStorageError = "";
            }
        }

        /// <summary>
        /// A new page model is built for each request, so OnPost reads the session and settings
        /// again itself; only bound properties such as strTempGuid, ToId and ToUser arrive from the
        /// form.
        /// </summary>
        public void OnPost()
        {
            //获取窗体参数
            StringValues code = Request.Query["code"];
            StringValues typeid = Request.Query["typeid"];

            //初始化
            string strUserId = (HttpContext.Session.GetString("UserId") ?? "");
            string strUserName = HttpContext.Session.GetString("UserName") ?? "";
            string strDeptId = (HttpContext.Session.GetString("DeptId") ?? "");
            string strDeptName = (HttpContext.Session.GetString("DeptName") ?? "");
            if (string.IsNullOrEmpty(strUserId))
            {
                Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                response.Redirect("/" + "login/?ReturnUrl=" + Request.Path);
                return;
            }

            //实例化类
            CmsPostManage cmsPostManage = new CmsPostManage(ConnectionSecret.Decrypt("iiduKiiiiiidK"), 3);

            //附件上传大小
            intMaxFileSize = 0;
            strAttachMaxSize = "";
            DataTable dtbInstant = cmsPostManage.dbUnit.CreateDataTable("SELECT MaxUploadSize,MaxAttachment FROM CmsSetting");
            if (dtbInstant.Rows.Count > 0)
            {
                strAttachMaxSize = dtbInstant.Rows[0]["MaxUploadSize"].ToString();
                // Same megabyte-to-byte conversion as in OnGet; with no CmsSetting row the limit
                // stays 0, so every non-empty upload is rejected below.
                intMaxFileSize = Convert.ToInt64(Convert.ToDouble(strAttachMaxSize) * 1024 * 1024);
            }

            // An empty title only sets the message. The actual stop comes after CheckSecurityPost,
            // whose result replaces strMessage and ends the request when it is not empty.
            if (string.IsNullOrEmpty(strPostTitle))
            {
                strMessage = _stringLocalizer["标题不能为空！"];
            }
            bool isGenerateFile = false;
            bool isPostCmsManage = false;

            strMessage = SecurityCns.CheckSecurityPost(strMessage, HttpContext);
            if (!string.IsNullOrEmpty(strMessage))
            {
                Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                response.Redirect("/" + "security/flow/alert/?title=" + _stringLocalizer["信息提示"] + "&content=" + _stringLocalizer["页面数据提交失败："+strMessage] + "&button_text_l=" + _stringLocalizer["返回"] + "&button_href_l=index?typeid=" + strTypeId + "&pager=" + intPage);
                return;
            }
            // The loop runs once per temp upload counted for this user and GUID, and it maps k to
            // the zero-based form index l. With a count of 2 it reads Request.Form.Files[0] and
            // then Files[1].
            long intUploadCount = cmsPostManage.UploadTempFileCount(strUserId, strTempGuid);
            int l = 0;
            for (int k = 1; k <= intUploadCount; k++)
            {
                {
                    l = k - 1;
                    //获取文件名和类型
                    string strFilePath = Request.Form.Files[l].FileName;
                    string strExtension = System.IO.Path.GetExtension(strFilePath).ToLower();
                    // The extension is lowercased first, so "SETUP.EXE" is refused just like
                    // "setup.exe"; a name with no extension yields an empty string and passes.
                    if (strExtension == ".exe" || strExtension == ".com" || strExtension == ".aspx" || strExtension == ".ashx" || strExtension == ".asax" || strExtension == ".axd")
                    {
                        strMessage = _stringLocalizer["上传文件失败，禁止上传exe|com|aspx|ashx|asax|axd类型文件！"];
                        Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                        response.Redirect("/" + "security/flow/alert/?title=" + _stringLocalizer["信息提示"] + "&content=" + _stringLocalizer["页面数据提交失败："+strMessage] + "&button_text_l=" + _stringLocalizer["返回"] + "&button_href_l=index?typeid=" + strTypeId + "&pager=" + intPage);
                        return;
                    }
                    //验证大小
                    if (Request.Form.Files[l].Length > intMaxFileSize)
                    {
                        // A file larger than the byte limit stops the whole save. A file exactly
                        // at the limit passes, since the test is strictly greater than.
                        strMessage = _stringLocalizer["上传文件失败，限制最大上传文件为"] + strAttachMaxSize + "MB！";
                        Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                        response.Redirect("/" + "security/flow/alert/?title=" + _stringLocalizer["信息提示"] + "&content=" + _stringLocalizer["页面数据提交失败："+strMessage] + "&button_text_l=" + _stringLocalizer["返回"] + "&button_href_l=index?typeid=" + strTypeId + "&pager=" + intPage);
                        return;
                    }

                    // Empty files are skipped without an error and do not mark a file as
                    // generated.
                    if (Request.Form.Files[l].Length > 0)
                    {
                        //检查文件是否存入磁盘
                        if (OaConfig.SaveDataInDisk.ToString() == "0")
                        {
                            // Attachments cannot be stored in the database: while
                            // OaConfig.SaveDataInDisk reads "0", no upload can be staged and the
                            // save aborts.
                            strMessage = _stringLocalizer["附件内容[数据库]模式已不适应该系统版本，请联系管理员重新上传或转移文件！"];
                            Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                            response.Redirect("/" + "security/flow/alert/?title=" + _stringLocalizer["信息提示"] + "&content=" + _stringLocalizer["页面数据提交失败："+strMessage] + "&button_text_l=" + _stringLocalizer["返回"] + "&button_href_l=index?typeid=" + strTypeId + "&pager=" + intPage);
                            return;
                        }
                        //上传附件
                        long intUploadDataSize;
                        string strUploadDataId = cmsPostManage.UploadTempFile(Request.Form.Files, l, strUserId, strTempGuid, out intUploadDataSize);

                        // The id returned by UploadTempFile doubles as a status. "0" aborts with a
                        // storage message, "-1" records a too-large message but continues, and any
                        // other value is treated as a stored file id.
                        if (strUploadDataId == "0")
                        {
                            strStorageError = _stringLocalizer["存储空间不足，请联系企业管理员在系统设置中进行扩容操作！"];
                            Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                            response.Redirect("/" + "security/flow/alert/?title=" + _stringLocalizer["信息提示"] + "&content=" + _stringLocalizer["页面数据提交失败："+strStorageError] + "&button_text_l=" + _stringLocalizer["返回"] + "&button_href_l=index?typeid=" + strTypeId + "&pager=" + intPage);
                            return;
                        }
                        else if (strUploadDataId == "-1") { strStorageError = _stringLocalizer["存储空间不足，该附件文件过大无法完成存储！"]; }
                        else
                        {
                            strStorageError = _stringLocalizer["上传成功！"];
                        }
                        // Marking a generated file stops the save branches from reloading the
                        // stored Attachment, so strAttach keeps the "file:{id};guid:{tempGuid};"
                        // form built just below.
                        isGenerateFile = true;

                        //恢复窗体
                        strAttach = "file:" + strUploadDataId + ";guid:" + strTempGuid + ";";
                    }
                }
            }

            //状态判断
            if (isPublished == true)
            {
                // Both save branches copy the bound id and pass a fixed far-future date literal to
                // SaveCmsPost; the literal differs between the published and unpublished branches.
                Int64 intPostId2 = this.intPostId;
                //初始化参数
                DateTime datInstant = Convert.ToDateTime("2099-12-31");

                //设置状态
                strUserId = (HttpContext.Session.GetString("UserId") ?? "");
                strDeptId = (HttpContext.Session.GetString("DeptId") ?? "");
                strDeptName = (HttpContext.Session.GetString("DeptName") ?? "");


                // IsPostCmsManage is read from the session again at save time and passed to
                // SaveCmsPost as its last argument.
                isPostCmsManage = (HttpContext.Session.GetString("IsPostCmsManage") == "True");
                // Without a new upload, the existing Attachment value is read from CmsPost, so the
                // save writes back the stored attachment string.
                if (isGenerateFile == false)
                {
                    strAttach = cmsPostManage.dbUnit.GetDataResult("SELECT Attachment FROM CmsPost WHERE PostId = @PostId", new object[] { this.intPostId });
                }

                //存储记录
                strPostContent = SecurityCns.CheckSecurityPost(strPostContent, HttpContext);
                // What gets saved is the result of CheckSecurityPost on the content. The published
                // and comment flags become 1 or 0, and ToId and ToUser come from the posted form.
                strMessage = cmsPostManage.SaveCmsPost(intPostId2, "", "", strPostTitle, "", strUserId, DateTime.Now, (isPublished == true) ? 1 : 0, strAttach, "regulation", (isAllowComment == true) ? 1 : 0, 0, datInstant, strPostContent, DateTime.Now, ToId, ToUser, isPostCmsManage);
                // Only the exact string "OK" counts as success; anything else is shown as the
                // failure reason on the alert page.
                if (strMessage == "OK")
                {
                    //文件永久存储
                    cmsPostManage.SetTempUploadData(intPostId2, strTempGuid);

                    //重定向
                    Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                    // SetTempUploadData runs just before this redirect, so the temp uploads under
                    // strTempGuid are handed over with the post id only after a successful save.
                    // The alert button links back to the list with the same type and page.
                    response.Redirect("/" + "security/flow/alert/?title=" + _stringLocalizer["信息提示"] + "&content=" + _stringLocalizer["页面数据提交成功："+strMessage] + "&button_text_l=" + _stringLocalizer["返回"] + "&button_href_l=index?typeid=" + strTypeId + "&pager=" + intPage);
                    return;
                }
                else
                {
                    Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                    response.Redirect("/" + "security/flow/alert/?title=" + _stringLocalizer["信息提示"] + "&content=" + _stringLocalizer["页面数据提交失败："+strMessage] + "&button_text_l=" + _stringLocalizer["返回"] + "&button_href_l=index?typeid=" + strTypeId + "&pager=" + intPage);
                    return;
                }
            }
            else
            {
                //状态判断
                Int64 intPostId2 = this.intPostId;
                DateTime datInstant = Convert.ToDateTime("2999-12-31");
                isPostCmsManage = (HttpContext.Session.GetString("IsPostCmsManage") == "True");

                // As in the published branch, the stored attachment string is kept unless a file
                // was staged in this request.
                if (isGenerateFile == false)
                {
                    strAttach = cmsPostManage.dbUnit.GetDataResult("SELECT Attachment FROM CmsPost WHERE PostId = @PostId", new object[] { this.intPostId });
                }

                //存储记录
                strPostContent = SecurityCns.CheckSecurityPost(strPostContent, HttpContext);
                SecurityCns.CheckSecurityPost(strPostContent, HttpContext);
                strMessage = cmsPostManage.SaveCmsPost(intPostId2, "", "", strPostTitle, "", strUserId, DateTime.Now, (isPublished == true) ? 1 : 0, strAttach, "regulation", (isAllowComment == true) ? 1 : 0, 0, datInstant, strPostContent, DateTime.Now, ToId, ToUser, isPostCmsManage);
                if (strMessage == "OK")
                {
                    //文件永久存储
                    cmsPostManage.SetTempUploadData(intPostId2, strTempGuid);

                    Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                    // Unlike the published branch, both outcomes link back with history-back and
                    // include the attachment string in the message text.
                    response.Redirect("/" + "security/flow/alert/?title=" + _stringLocalizer["信息提示"] + "&content=" + ("操作成功！Attachment:"+strAttach) + "&button_text_l=" + _stringLocalizer["返回"] + "&button_href_l=javascript:history.back()");
                }
                else
                {
                    Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                    response.Redirect("/" + "security/flow/alert/?title=" + _stringLocalizer["信息提示"] + "&content=" + ("保存附件失败："+strMessage+" 提交了 Attachment："+strAttach) + "&button_text_l=" + _stringLocalizer["返回"] + "&button_href_l=javascript:history.back()");
                }
            }
        }

        /// <summary>
        /// Deletes one attachment of the bound post, named by the "code" query value, by passing
        /// the session user and manage flag to DeletePostFile. It always answers with an empty
        /// text/plain body, so the response says nothing about whether the deletion succeeded.
        /// </summary>
        public ActionResult OnPostDeleteFile()
        {
            //获取窗体参数
            StringValues code = Request.Query["code"];

            byte[] bytFileTmp = new byte[0];
            //实例化类
            CmsPostManage cmsPostManage = new CmsPostManage(ConnectionSecret.Decrypt("iiduKiiiiiidK"), 3);

            //初始化参数
            string strUserId = (HttpContext.Session.GetString("UserId") ?? "");
            string strUserName = (HttpContext.Session.GetString("UserName") ?? "");
            string strDeptId = (HttpContext.Session.GetString("DeptId") ?? "");
            string strDeptName = (HttpContext.Session.GetString("DeptName") ?? "");
            string strMessage = "";
            string msReq = "file:" + code + ";".ToString();
            cmsPostManage.DeletePostFile(intPostId, code, strUserId, HttpContext.Session.GetString("IsPostCmsManage") == "True");

            Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
            response.Headers.Add("inline", "filename=" + System.Web.HttpUtility.UrlEncode("deletefile.txt") + "");
            response.ContentType = "text/plain";
            return new FileContentResult(bytFileTmp, response.ContentType);
        }

        public ActionResult OnGetHomePicture()
        {
            // Reports whether GetPostFiles finds any file for this post and code: a non-empty
            // array gives the localized success message, an empty one the 'file not found'
            // message, both wrapped by ComFunc.MessageJson.
            return Content(ComFunc.MessageJson(_stringLocalizer[new CmsPostManage(ConnectionSecret.Decrypt("iiduKiiiiiidK"), 3).GetPostFiles(intPostId, Request.Query["code"]).Length > 0 ? "设置成功！" : "文件不存在！"]).ToString());
        }
    }
}
