/*
 * Creates a new regulation post. OnGet rejects users without the IsAddCmsPost session flag, loads
 * the upload size limit, makes sure the temp upload folder exists and issues a fresh strTempGuid
 * for the form. OnPost repeats the login and permission checks and validates the title and any
 * staged files. When isPublished is set, it creates the post with a new id and list type
 * "regulation", then hands the temp uploads under strTempGuid to SetTempUploadData after a
 * successful save.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System;
using System.IO;
using System.Data;
using System.Net.Http;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.AspNetCore.StaticFiles;

namespace FenraNia.Pages.office.mgmt.cms.regulation
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class newModel : PageModel
    {
        private readonly IStringLocalizer<newModel> _stringLocalizer;

        public newModel(IStringLocalizer<newModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Upload limit in bytes, derived from CmsSetting.MaxUploadSize given in megabytes; it
        /// stays 0 when CmsSetting has no row.
        /// </summary>
        public long intMaxFileSize;
        public string strAttachMaxSize;
        public bool isPost;
        public string strMessage;
        public string strStorageError;

        //ToId
        [BindProperty] public string ToId { get; set; }
        //ToUser
        [BindProperty] public string ToUser { get; set; }
        //strPostTitle
        [BindProperty] public string strPostTitle { get; set; }
        //strPostContent
        [BindProperty] public string strPostContent { get; set; }
        //isPublished
        [BindProperty] public bool isPublished { get; set; } = true;
        //isAllowComment
        [BindProperty] public bool isAllowComment { get; set; } = true;
        //strTempGuid
        [BindProperty] public string strTempGuid { get; set; }

        public void OnGet()
        {
            //初始化参数
            string strUserId = (HttpContext.Session.GetString("UserId") ?? "");
            string strOwnerName = (HttpContext.Session.GetString("UserName") ?? "");
            string strDeptId = (HttpContext.Session.GetString("DeptId") ?? "");
            string strDeptName = (HttpContext.Session.GetString("DeptName") ?? "");
            if (string.IsNullOrEmpty(strUserId))
            {
                Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                response.Redirect("/" + "login/?ReturnUrl=" + Request.Path);
                return;
            }
            bool isPostCmsManage = (HttpContext.Session.GetString("IsPostCmsManage") == "True");
            bool isAddCmsPost = (HttpContext.Session.GetString("IsAddCmsPost") == "True");
            // Posting rights come only from the session flag IsAddCmsPost being exactly "True".
            // OnPost repeats this check because a POST can arrive without a prior GET.
            if (!isAddCmsPost)
            {
                Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                response.Redirect("/" + "security/flow/alert/?title=" + _stringLocalizer["信息提示"] + "&content=" + _stringLocalizer["您没有发布内容的权限!"] + "&button_text_l=" + _stringLocalizer["返回"] + "&button_href_l=javascript:history.back()");
                return;
            }

            //实例化对象
            CmsPostManage cmsPostManage = new CmsPostManage(ConnectionSecret.Decrypt("iiduKiiiiiidK"), 3);

            //附件上传大小
            intMaxFileSize = 0;
            strAttachMaxSize = "";
            DataTable dtbInstant = cmsPostManage.dbUnit.CreateDataTable("SELECT MaxUploadSize,MaxAttachment FROM CmsSetting");
            if (dtbInstant.Rows.Count > 0)
            {
                strAttachMaxSize = dtbInstant.Rows[0]["MaxUploadSize"].ToString();
                // MaxUploadSize must parse as a number; a value of 10 becomes 10 × 1024 × 1024 =
                // 10485760 bytes.
                intMaxFileSize = Convert.ToInt64(Convert.ToDouble(strAttachMaxSize) * 1024 * 1024);
            }

            //检查临时文件目录
            if (string.IsNullOrEmpty(cmsPostManage.GetConfigValue("CmsFilePath", "CmsConfig")))
            {
                //创建临时保存目录
                string strConfigDir = Directory.GetCurrentDirectory();
                // Without a configured CmsFilePath, the temp folder is created under wwwroot
                // relative to the working directory; an existing folder is left as it is.
                System.IO.Directory.CreateDirectory(Path.Combine(strConfigDir, "wwwroot", "upload/cmsfiles/temp"));
            }

            isPost = false;
            strMessage = "";
            strStorageError = "";
            // OnPost uses the GUID generated here to count the staged uploads and then pass them
            // to SetTempUploadData; every GET makes a new one.
            strTempGuid = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Apart from the login and permission redirects and the successful save, every exit
        /// returns to the page with strMessage or strStorageError set.
        /// </summary>
        public void OnPost()
        {
            //初始化参数
            string strUserId = (HttpContext.Session.GetString("UserId") ?? "");
            string strOwnerName = (HttpContext.Session.GetString("UserName") ?? "");
            string strDeptId = (HttpContext.Session.GetString("DeptId") ?? "");
            string strDeptName = (HttpContext.Session.GetString("DeptName") ?? "");
            if (string.IsNullOrEmpty(strUserId))
            {
                Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                response.Redirect("/" + "login/?ReturnUrl=" + Request.Path);
                return;
            }
            bool isPostCmsManage = (HttpContext.Session.GetString("IsPostCmsManage") == "True");
            bool isAddCmsPost = (HttpContext.Session.GetString("IsAddCmsPost") == "True");
            if (!isAddCmsPost)
            {
                Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                response.Redirect("/" + "security/flow/alert/?title=" + _stringLocalizer["信息提示"] + "&content=" + _stringLocalizer["您没有发布内容的权限!"] + "&button_text_l=" + _stringLocalizer["返回"] + "&button_href_l=javascript:history.back()");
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
                intMaxFileSize = Convert.ToInt64(Convert.ToDouble(strAttachMaxSize) * 1024 * 1024);
            }

            if (string.IsNullOrEmpty(strPostTitle))
            {
                strMessage = _stringLocalizer["标题不能为空！"];
            }
            // A missing title, or a non-empty result from CheckSecurityPost, returns with
            // strMessage set, so the page renders again with the message and nothing is stored.
            strMessage = SecurityCns.CheckSecurityPost(strMessage, HttpContext);
            if (!string.IsNullOrEmpty(strMessage))
            {
                return;
            }
            // The loop runs once per temp upload counted for this user and GUID; only form files
            // with a non-empty name are inspected.
            long intUploadCount = cmsPostManage.UploadTempFileCount(strUserId, strTempGuid);
            int l = 0;
            for (int k = 1; k <= intUploadCount; k++)
            {
                if (this.Request.Form.Files[l].FileName != "")
                {
                    //获取文件名和类型
                    string strFilePath = this.Request.Form.Files[l].FileName;
                    string strExtension = System.IO.Path.GetExtension(strFilePath).ToLower();
                    // Extensions are lowercased before the block-list test, so ".ASPX" is refused
                    // too; a refused or oversized file ends the request with strMessage set.
                    if (strExtension == ".exe" || strExtension == ".com" || strExtension == ".aspx" || strExtension == ".ashx" || strExtension == ".asax" || strExtension == ".axd")
                    {
                        strMessage = _stringLocalizer["上传文件失败，禁止上传exe|com|aspx|ashx|asax|axd类型文件！"];
                        return;
                    }
                    //验证大小
                    if (this.Request.Form.Files[l].Length > intMaxFileSize)
                    {
                        strMessage = _stringLocalizer["上传文件失败，限制最大上传文件为"] + strAttachMaxSize + "MB！";
                        return;
                    }

                    if (this.Request.Form.Files[l].Length > 0)
                    {
                        //上传附件
                        long intUploadDataSize;
                        string strUploadDataId = cmsPostManage.UploadTempFile(this.Request.Form.Files, l, strUserId, strTempGuid, out intUploadDataSize);

                        // The id returned by UploadTempFile is a status: "0" and "-1" set the two
                        // storage-shortage messages, and any other value sets the success message.
                        if (strUploadDataId == "0") { strStorageError = _stringLocalizer["存储空间不足，请联系企业管理员在系统设置中进行扩容操作！"]; }
                        else if (strUploadDataId == "-1") { strStorageError = _stringLocalizer["存储空间不足，该附件文件过大无法完成存储！"]; }
                        else
                        {
                            strStorageError = _stringLocalizer["上传成功！"];
                        }
                        return;
                    }
                }
            }

            //状态判断
            if (isPublished == true)
            {
                //初始化参数
                long intPostId = cmsPostManage.CreateCmsPostId();
                // A new post starts with no attachment string; its files reach it only through
                // SetTempUploadData after the save.
                string strAttach = "";
                DateTime datInstant = Convert.ToDateTime("2099-12-31");

                //设置状态
                strUserId = (HttpContext.Session.GetString("UserId") ?? "");
                strDeptId = (HttpContext.Session.GetString("DeptId") ?? "");
                strDeptName = (HttpContext.Session.GetString("DeptName") ?? "");

                //存储记录
                strPostContent = SecurityCns.CheckSecurityPost(strPostContent, HttpContext);
                // The content is saved as returned by CheckSecurityPost. The record gets the fixed
                // values "3" and "regulation", the published and comment flags as 1 or 0, a fixed
                // far-future date, and the posted ToId and ToUser.
                strMessage = cmsPostManage.CreateCmsPost(intPostId, "3", "", strPostTitle, "", strUserId, DateTime.Now, (isPublished == true) ? 1 : 0, strAttach, "regulation", (isAllowComment == true) ? 1 : 0, 0, datInstant, strPostContent, DateTime.Now, ToId, ToUser);
                if (strMessage == "OK")
                {
                    //文件永久存储
                    cmsPostManage.SetTempUploadData(intPostId, strTempGuid);

                    //重定向
                    Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                    // The relative redirect to query/ happens only on "OK"; any other result falls
                    // out of the handler and the page shows strMessage.
                    response.Redirect("query/");
                    return;
                }
            }
            else
            {
                // With isPublished false nothing is stored: the handler only sets isPost and a
                // please-wait message for the page.
                isPost = true;
                strMessage = _stringLocalizer["正在处理中，请不要关闭窗口..."];
            }
        }
    }
}
