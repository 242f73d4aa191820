/*
 * Creates a post in the type given by the type_id query value. OnGet redirects to index for a
 * non-integer type, then prepares the upload limit label, the type name and a fresh strTempGuid
 * that the form posts back. OnPost checks the temp id, rights, type and required fields in that
 * order, adds the post with CmsPostDal.AddPost inside a transaction, and moves attachments under
 * the save id derived from the temp id. It commits only after both succeed and then redirects to
 * the new post's read page.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Security.Cryptography;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using FenraNia;

namespace FenraNia.Pages.office.mgmt.cms.post
{
    [Authorize()]
    [ValidateAntiForgeryToken]
    public partial class newModel : PageModel
    {
        private readonly Microsoft.Extensions.Localization.IStringLocalizer<newModel> _stringLocalizer;

        public newModel(IStringLocalizer<newModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Raw type id text from the query; OnGet needs it to be an integer, and OnPost needs
        /// so_int of it to be non-zero.
        /// </summary>
        [BindProperty(Name = "type_id", SupportsGet = true)]
        public string? strTypeId{ get; set; }

        #region 表单变量

        [BindProperty]
        public string? ToId{ get; set; }

        /// <summary>
        /// Optional: unlike ToId it is passed to AddPost without a check.
        /// </summary>
        [BindProperty]
        public string? ToUser{ get; set; }

        [BindProperty]
        public string? strPostTitle{ get; set; }

        [BindProperty]
        public string? strPostContent{ get; set; }

        [BindProperty]
        public bool isPublished{ get; set; } = true;

        [BindProperty]
        public bool isAllowComment{ get; set; } = true;

        [BindProperty]
        public string? strTempGuid{ get; set; }

        /// <summary>
        /// Display name of the type, looked up by AppHelper.GetTypeName during OnGet only.
        /// </summary>
        public string? strTypeName{ get; set; }

        public long intMaxFileSize;
        public string strAttachMaxSize;

        #endregion

        #region 同页面内基础变量定义

        public bool isPost;

        public string strMessage;

        public string strStorageError;

        #endregion

        #region 页面加载方法

        public void OnGet()
        {
            // A missing or non-integer type sends the user back to index before any other work.
            if(!ComFunc.IsInt(strTypeId))
            {
                Response.Redirect("index");
                return;
            }

            if(NoPermission())
            {
                strMessage = _stringLocalizer["您没有权限进行该操作！"];
                return;
            }

            string? strAttach = SysConfig.GetSetting("attach");

            // 获取附件允许的最大上传字节
            intMaxFileSize = UploadHelper.GetMaxFileSize(ComFunc.nvl(strAttach, ".jpg|.jpeg|.png|.webp|.gif|.svg|.doc|.docx|.xls|.xlsx|.ppt|.pptx|.msg|.pdf|.txt|.rar|.zip|.apk|.mp4|.mp3"));
            // 当允许上传的最大字节数不小于1M时则计算出相应的M值
            if (intMaxFileSize / 1024 / 1024 > 0)
            {
                // Integer division truncates: 2097152 bytes shows as 2M, and 3145727 bytes also
                // shows as 2M.
                strAttachMaxSize = $"{intMaxFileSize / 1024 / 1024}M";
            }
            // 当允许上传的最大字节数小于1M时则计算出相应的K值
            else
            {
                strAttachMaxSize = $"{intMaxFileSize / 1024}K";
            }

            // 是否为POST请求方式
            isPost = Request.Method=="POST";

            // 获取栏目名称
            strTypeName = AppHelper.GetTypeName(ComFunc.so_int(strTypeId));

            // Built on each GET, so reloading the form issues a new temp id; OnPost requires the
            // whole string to be 32 characters.
            strTempGuid = ComFunc.Getws_prefix + AppHelper.NewTempGuid() + ComFunc.Getws_suffix;
        }

        #endregion


        #region 增加方法

        public void OnPost()
        {
            // Without a 32-character temp id no save id can be derived, so this failure returns
            // before anything is handed back.
            if(ComFunc.nvl(strTempGuid).Length != 32)
            {
                strMessage = _stringLocalizer["参数缺失！"];
                return;
            }

            string strSaveGuid = ComFunc.GetTempGuid(strTempGuid);

            if(NoPermission())
            {
                strMessage = _stringLocalizer["您没有权限进行该操作！"];
                // From here on, every failure hands the temp id to ComFunc.SetSaveGuid before
                // returning.
                ComFunc.SetSaveGuid(strTempGuid);
                return;
            }

            // A type id of 0, or text that so_int turns into 0, is rejected.
            if(ComFunc.so_int(strTypeId) == 0)
            {
                strMessage = _stringLocalizer["栏目参数错误！"];
                ComFunc.SetSaveGuid(strTempGuid);
                return;
            }

            if(ComFunc.nvl(ToId) == "")
            {
                strMessage = _stringLocalizer["信息公开范围为空，请重新选择！"];
                ComFunc.SetSaveGuid(strTempGuid);
                return;
            }

            if(ComFunc.nvl(strPostTitle) == "")
            {
                strMessage = _stringLocalizer["信息标题为空，请重新输入！"];
                ComFunc.SetSaveGuid(strTempGuid);
                return;
            }

            // Content is taken from strPostContent directly; there is no rich text field on this
            // page.
            if(ComFunc.nvl(strPostContent) == "")
            {
                strMessage = _stringLocalizer["信息内容为空，请重新输入！"];
                ComFunc.SetSaveGuid(strTempGuid);
                return;
            }

            using(DbConnection conn=ConnFactory.CreateConnection())
            {


                AppHelper.BeginTransaction(conn);


                // The client address is the X-Forwarded-For header when it is not blank, otherwise
                // the connection's remote IP; the returned table's single row holds result,
                // message and details.
                DataTable dtbCmsPost = CmsPostDal.AddPost(conn, strTypeId, ToId, ToUser, strPostTitle, strPostContent, isPublished ? 1 : 0, isAllowComment ? 1 : 0, User.Identity.Name, ComFunc.nvl(Request.Headers["X-Forwarded-For"]).Trim() == "" ? HttpContext.Connection.RemoteIpAddress?.ToString() : Request.Headers["X-Forwarded-For"].ToString());
                if(dtbCmsPost.Rows.Count == 1)
                {
                    if(ComFunc.nvl(dtbCmsPost.Rows[0]["result"]) == "success")
                    {
                        // Attachments move inside the open transaction; if MoveAttachments fails,
                        // the connection is closed without CommitTransaction and the user stays on
                        // the form.
                        if(!MoveAttachments(strTempGuid,strSaveGuid,conn))
                        {

                            conn.Close();

                            return;
                        }

                        AppHelper.CommitTransaction(conn);

                        conn.Close();


                        // The details column of the status row supplies the new post's id, and
                        // pager=-1 is passed to the read page.
                        Response.Redirect($"read?type_id={strTypeId}&id={dtbCmsPost.Rows[0]["details"]}&pager=-1");
                    }
                    else
                    {
                        if(ComFunc.nvl(dtbCmsPost.Rows[0]["result"]) == "session")
                        {
                            strMessage = _stringLocalizer["请重新登录！"];
                        }
                        else
                        {
                            strMessage = ComFunc.nvl(dtbCmsPost.Rows[0]["message"]);
                        }
                        // A rejected add hands back the temp id; no storage folder is removed
                        // here.
                        ComFunc.SetSaveGuid(strTempGuid);
                    }
                }
                else
                {
                    // Any row count other than one is a system error.
                    strMessage = _stringLocalizer["系统错误！"];
                    ComFunc.SetSaveGuid(strTempGuid);
                }
            }
        }


        #endregion
    }
}
