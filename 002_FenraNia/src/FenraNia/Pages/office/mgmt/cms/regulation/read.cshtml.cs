/*
 * Shows one regulation post with its comments, and handles posting and deleting replies. OnGet
 * loads the post through GetCmsPostInfo, hides it from non-managers when its date or content is
 * empty, increments its view count and loads one page of 10 comments. OnPost stores a new comment,
 * then reloads the post fields and the comment page for the re-rendered view. OnPostDeleteReply
 * removes the comment named by the "code" query value and redirects back to this page.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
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
using Microsoft.Extensions.Primitives;
using Microsoft.AspNetCore.StaticFiles;

namespace FenraNia.Pages.office.mgmt.cms.regulation
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class readModel : PageModel
    {
        private readonly IStringLocalizer<readModel> _stringLocalizer;

        public readModel(IStringLocalizer<readModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Display fields for the view, filled from the first row that GetCmsPostInfo returns;
        /// strPostTime is formatted as yyyy-MM-dd HH:mm, or left empty when PostDate is empty.
        /// </summary>
        public string strPostTitle;
        public string strDeptName;
        public string strUserName;
        public string strPostTime;
        public string strViewCount;
        public string strPostContent;
        public string strAttachment;
        public DataTable dtbCmsComment;
        public string strMessage;

        //intPostId
        [BindProperty(Name = "id", SupportsGet = true)] public long intPostId { get; set; }
        //strContent
        [BindProperty] public string strContent { get; set; }

        /// <summary>
        /// Apart from the login check, every failure path redirects and returns before the comments
        /// are loaded or the view count changes.
        /// </summary>
        public void OnGet()
        {
            //获取窗体参数
            StringValues code = Request.Query["code"];
            StringValues strPage = Request.Query["pager"];

            //初始化参数
            string strUserId = (HttpContext.Session.GetString("UserId") ?? "");
            string strOwnerName = (HttpContext.Session.GetString("UserName") ?? "");
            string strDeptId = (HttpContext.Session.GetString("DeptId") ?? "");
            string strOwnerDeptName = (HttpContext.Session.GetString("DeptName") ?? "");
            bool isPostCmsManage = (HttpContext.Session.GetString("IsPostCmsManage") == "True");
            bool isAddCmsPost = (HttpContext.Session.GetString("IsAddCmsPost") == "True");
            if (string.IsNullOrEmpty(strUserId))
            {
                Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                response.Redirect("/" + "login/?ReturnUrl=" + Request.Path);
                return;
            }

            //实例化对象
            CmsPostManage cmsPostManage = new CmsPostManage(ConnectionSecret.Decrypt("iiduKiiiiiidK"), 3);
            Int32 intPageIndex;
            Int32 intPageSize = 10;
            Int64 intTotal;
            DataTable dtbTemp;
            strMessage = "";

            // Comment paging comes from the "pager" query value; a missing or non-numeric value
            // gives page 1.
            if (Int32.TryParse(strPage.ToString(), out intPageIndex)) { } else { intPageIndex = 1; }
            //获取记录信息
            dtbTemp = cmsPostManage.GetCmsPostInfo(_stringLocalizer, HttpContext, strUserId, isPostCmsManage, false, intPostId);
            // GetCmsPostInfo receives the session user and manage flag along with the post id; an
            // empty result is treated as a deleted post.
            if (dtbTemp.Rows.Count > 0)
            {
                strPostTitle = dtbTemp.Rows[0]["PostTitle"].ToString();
                strDeptName = dtbTemp.Rows[0]["DeptName"].ToString();
                strUserName = dtbTemp.Rows[0]["UserName"].ToString();
                // An empty PostDate yields an empty strPostTime, which the check below uses to
                // hide the post from non-managers; any other value must parse with
                // Convert.ToDateTime.
                strPostTime = dtbTemp.Rows[0]["PostDate"].ToString() == "" ? "" : Convert.ToDateTime(dtbTemp.Rows[0]["PostDate"].ToString()).ToString("yyyy-MM-dd HH:mm");
                // The view count is read before IncrementViewCount runs below, so the page shows
                // the count without the current visit.
                strViewCount = dtbTemp.Rows[0]["ViewCount"].ToString();
                strPostContent = dtbTemp.Rows[0]["PostContent"].ToString();
                strAttachment = dtbTemp.Rows[0]["Attachment"].ToString();
            }
            else
            {
                Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                response.Redirect("/" + "security/flow/alert/?title=" + _stringLocalizer["信息提示"] + "&content=" + _stringLocalizer["无法浏览信息，内容已删除！"] + "&button_text_l=" + _stringLocalizer["返回"] + "&button_href_l=javascript:history.back()");
                return;
            }
            //不能浏览时转到提示页
            if (!isPostCmsManage)
            {
                // Managers see posts even with an empty date or content; everyone else gets the
                // same 'content deleted' alert as for a missing row.
                if ((strPostTime.Length == 0) || (strPostContent.Length == 0))
                {
                    Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                    response.Redirect("/" + "security/flow/alert/?title=" + _stringLocalizer["信息提示"] + "&content=" + _stringLocalizer["无法浏览信息，内容已删除！"] + "&button_text_l=" + _stringLocalizer["返回"] + "&button_href_l=javascript:history.back()");
                    return;
                }
            }

            // 增加浏览数
            cmsPostManage.IncrementViewCount(intPostId);

            //列表查询
            dtbCmsComment = cmsPostManage.QueryCmsComment(_stringLocalizer, HttpContext, strUserId, isPostCmsManage, false, intPostId, 0, intPageIndex, intPageSize, out intTotal);
        }


        //删除回帖
        public void OnPostDeleteReply()
        {
            //获取窗体参数
            StringValues code = Request.Query["code"];
            StringValues pager = Request.Query["pager"];

            //初始化变量
            string strUserId = (HttpContext.Session.GetString("UserId") ?? "");
            string strDeptId = (HttpContext.Session.GetString("DeptId") ?? "");
            string strOwnerDeptName = (HttpContext.Session.GetString("DeptName") ?? "");
            bool isPostCmsManage = (HttpContext.Session.GetString("IsPostCmsManage") == "True");
            if (string.IsNullOrEmpty(strUserId))
            {
                Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                response.Redirect("/" + "login/?ReturnUrl=" + Request.Path);
                return;
            }
            // strUserName here is the page field, filled from the session rather than from the
            // post.
            strUserName = (HttpContext.Session.GetString("UserName") ?? "");

            //实例化类
            CmsPostManage cmsPostManage = new CmsPostManage(ConnectionSecret.Decrypt("iiduKiiiiiidK"), 3);
            string strMessage = "";

            //存储记录
            if ((code.ToString().Length > 0))
            {
                // A non-empty code is handed to DeleteCmsComment. The browser then returns to
                // read/ with the post id and the raw pager text, so the same comment page reloads.
                cmsPostManage.DeleteCmsComment(code.ToString());

                //重定向
                Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                response.Redirect("read/?id=" + intPostId + "&pager=" + pager);
                return;
            }
            else { strMessage = _stringLocalizer["参数不完整"]; }
        }

        /// <summary>
        /// The page number is read from the query string, not the form, so the comment list reloads
        /// at the page the reply was posted from.
        /// </summary>
        public void OnPost()
        {
            //获取窗体参数
            StringValues code = Request.Query["code"];
            StringValues pager = Request.Query["pager"];
            StringValues strPage = Request.Query["pager"];

            //初始化参数
            string strUserId = (HttpContext.Session.GetString("UserId") ?? "");
            string strOwnerName = HttpContext.Session.GetString("UserName") ?? "";
            string strDeptId = (HttpContext.Session.GetString("DeptId") ?? "");
            string strOwnerDeptName = (HttpContext.Session.GetString("DeptName") ?? "");
            bool isPostCmsManage = (HttpContext.Session.GetString("IsPostCmsManage") == "True");
            if (string.IsNullOrEmpty(strUserId))
            {
                Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                response.Redirect("/" + "login/?ReturnUrl=" + Request.Path);
                return;
            }

            //实例化对象
            CmsPostManage cmsPostManage = new CmsPostManage(ConnectionSecret.Decrypt("iiduKiiiiiidK"), 3);
            Int32 intPageIndex;
            Int32 intPageSize = 10;
            Int64 intTotal;
            DataTable dtbTemp;

            // A missing or non-numeric pager gives page 1, which is the page QueryCmsComment
            // reloads after the reply.
            if (Int32.TryParse(strPage.ToString(), out intPageIndex)) { } else { intPageIndex = 1; }

            //发表回复
            if (!string.IsNullOrEmpty(strContent))
            {
                // Before saving, backslashes become underscores, ASCII apostrophes become the
                // typographic ’, and semicolons become the full-width ；, so a;b'c\d is stored as
                // a；b’c_d.
                strContent = strContent.Replace("\\", "_").Replace("'", "’").Replace(";", "；");
                // The comment records the post id, a fixed 0, the author id and name, the full
                // request URL from GetDisplayUrl and the current time; only "OK" leads to the
                // reload below.
                strMessage = cmsPostManage.CreateCmsComment(intPostId, 0, strContent, strUserId, strOwnerName, Request.GetDisplayUrl(), DateTime.Now);
                if (strMessage == "OK")
                {
                    // After a successful reply, the post fields are reloaded for the re-rendered
                    // page without incrementing the view count.
                    dtbTemp = cmsPostManage.GetCmsPostInfo(_stringLocalizer, HttpContext, strUserId, isPostCmsManage, false, intPostId);
                    if (dtbTemp.Rows.Count > 0)
                    {
                        strPostTitle = dtbTemp.Rows[0]["PostTitle"].ToString();
                        strDeptName = dtbTemp.Rows[0]["DeptName"].ToString();
                        strUserName = dtbTemp.Rows[0]["UserName"].ToString();
                        strPostTime = dtbTemp.Rows[0]["PostDate"].ToString() == "" ? "" : Convert.ToDateTime(dtbTemp.Rows[0]["PostDate"].ToString()).ToString("yyyy-MM-dd HH:mm");
                        strViewCount = dtbTemp.Rows[0]["ViewCount"].ToString();
                        strPostContent = dtbTemp.Rows[0]["PostContent"].ToString();
                    }

                    //列表查询
                    dtbCmsComment = cmsPostManage.QueryCmsComment(_stringLocalizer, HttpContext, strUserId, isPostCmsManage, false, intPostId, 0, intPageIndex, intPageSize, out intTotal);
                    return;
                }
            }
            else { strMessage = _stringLocalizer["参数不完整"]; }
        }
    }
}
