/*
 * Shows one post with its comments and handles adding and deleting comments. OnGet validates
 * type_id and id, reads the post with CmsPostDal.ReadPost and the comments from table 2 of
 * CmsCommentDal.GetPostData, all in one transaction. OnPostDeleteReply and OnPost send the comment
 * change to CmsCommentDal and read its status from table 0 of the returned DataSet. A success
 * redirects, and any other result leaves a message in strMessage.
 */
using System;
using System.Data;
using System.Data.Common;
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
    public partial class readModel : PageModel
    {
        private readonly Microsoft.Extensions.Localization.IStringLocalizer<readModel> _stringLocalizer;

        public readModel(IStringLocalizer<readModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "type_id", SupportsGet = true)]
        public string? strTypeId{ get; set; }

        /// <summary>
        /// A negative id sends OnGet back to the type's index and makes both POST handlers report a
        /// system error.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId{ get; set; }

        /// <summary>
        /// Comment text posted by the form and passed to AddComment.
        /// </summary>
        [BindProperty]
        public string? strContent{ get; set; }

        #region 页面加载方法

        /// <summary>
        /// Filled only when ReadPost reports success; otherwise they stay null for the page.
        /// </summary>
        public string? strPostTitle, strDeptName, strUserName, strPostTime, strViewCount, strPostContent, strAttachment;
        public DataTable dtbCmsComment;

        public string strMessage;
        public string? strTypeName{ get; set; }

        public void OnGet()
        {
            if(!ComFunc.IsInt(strTypeId))
            {
                Response.Redirect("index");
                return;
            }

            // Negative ids return to the list of the same type; 0 is still read.
            if(intPostId < 0)
            {
                Response.Redirect($"index?type_id={strTypeId}");
                return;
            }

            if(NoPermission())
            {
                strMessage = _stringLocalizer["您没有权限进行该操作！"];
                return;
            }


            using(DbConnection conn=ConnFactory.CreateConnection())
            {


                AppHelper.BeginTransaction(conn);


                // ReadPost returns one row carrying both the status columns and the post's
                // columns.
                DataTable dtbCmsPost = CmsPostDal.ReadPost(conn,intPostId, strTypeId, User.Identity.Name);
                if(dtbCmsPost.Rows.Count == 1)
                {
                    if(ComFunc.nvl(dtbCmsPost.Rows[0]["result"]) == "success")
                    {
                        strTypeName = ComFunc.nvl(dtbCmsPost.Rows[0]["type_name"]);
                        strPostTitle = ComFunc.nvl(dtbCmsPost.Rows[0]["post_title"]);
                        strDeptName = ComFunc.nvl(dtbCmsPost.Rows[0]["dept_name"]);
                        strUserName = ComFunc.nvl(dtbCmsPost.Rows[0]["user_name"]);
                        // create_time is passed as nvl's fallback, so the creation time is shown
                        // when post_time is empty.
                        strPostTime = ComFunc.nvl(dtbCmsPost.Rows[0]["post_time"], dtbCmsPost.Rows[0]["create_time"]);
                        strViewCount = ComFunc.nvl(dtbCmsPost.Rows[0]["view_count"]);
                        strPostContent = ComFunc.nvl(dtbCmsPost.Rows[0]["post_content"]);
                        strAttachment = ComFunc.nvl(dtbCmsPost.Rows[0]["attachment"]);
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

                        // The early returns close the connection without CommitTransaction, and
                        // the comment list is not loaded.
                        conn.Close();

                        return;
                    }
                }
                else
                {
                    strMessage = _stringLocalizer["系统错误！"];

                    conn.Close();

                    return;
                }

                // 获取文章回帖列表
                dtbCmsComment = CmsCommentDal.GetPostData(conn,new DataTable(),intPostId, Convert.ToInt64(strTypeId), User.Identity.Name).Tables[2];


                AppHelper.CommitTransaction(conn);


                conn.Close();
            }
        }

        #endregion


        #region 删除回复功能

        public void OnPostDeleteReply()
        {
            // The reply id comes from the query string, not the form, and so_int turns missing
            // text into whatever it returns for it.
            long intReplyId = ComFunc.so_int(Request.Query["reply_id"]);

            // The type id is not checked here; so_int of it is passed to DeleteComment.
            if(intPostId < 0)
            {
                strMessage = _stringLocalizer["系统错误！"];
                return;
            }

            if(NoPermission())
            {
                strMessage = _stringLocalizer["您没有权限进行该操作！"];
                return;
            }


            using(DbConnection conn=ConnFactory.CreateConnection())
            {


                AppHelper.BeginTransaction(conn);
                // 调用删除回复存储方法
                DataTable dtbCmsPost = new DataTable();
                // The caller's address is the connection's remote IP only; the X-Forwarded-For
                // header is not consulted here.
                DataSet dsCmsPost = CmsCommentDal.DeleteComment(conn,dtbCmsPost, intReplyId, intPostId, ComFunc.so_int(strTypeId), User.Identity.Name, HttpContext.Connection.RemoteIpAddress?.ToString());
                dtbCmsPost = dsCmsPost.Tables[0];

                if(dtbCmsPost.Rows.Count == 1)
                {
                    if(ComFunc.nvl(dtbCmsPost.Rows[0]["result"]) == "success")
                    {

                        AppHelper.CommitTransaction(conn);

                        conn.Close();

                        // After a delete the read page is reloaded without a pager value.
                        Response.Redirect($"read?type_id={strTypeId}&id={intPostId}");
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

                        conn.Close();

                        return;
                    }
                }
                else
                {
                    strMessage = _stringLocalizer["系统错误！"];

                    conn.Close();

                    return;
                }
            }
        }

        #endregion


        #region 跟帖

        public void OnPost()
        {
            // The type id must be an integer, because it also chooses the return page below.
            if(ComFunc.IsInt(strTypeId) == false)
            {
                strMessage = _stringLocalizer["参数错误！"];
                return;
            }

            if(intPostId < 0)
            {
                strMessage = _stringLocalizer["系统错误！"];
                return;
            }

            // 归档同页面需记录文章返回页
            string strReturnPage;
            // Type id 16388624 returns to resource.shtml, and every other type to knowledge.shtml.
            if(strTypeId == "16388624")
            {
                strReturnPage = "resource.shtml";
            }
            else
            {
                strReturnPage = "knowledge.shtml";
            }

            if(NoPermission())
            {
                strMessage = _stringLocalizer["您没有权限进行该操作！"];
                return;
            }


            using(DbConnection conn=ConnFactory.CreateConnection())
            {


                AppHelper.BeginTransaction(conn);
                DataTable dtbCmsPost = new DataTable();
                // Table 0 of the returned DataSet holds the status row for the new comment.
                DataSet dsCmsPost = CmsCommentDal.AddComment(conn,dtbCmsPost, strTypeId, intPostId, strContent, User.Identity.Name, HttpContext.Connection.RemoteIpAddress?.ToString());
                dtbCmsPost = dsCmsPost.Tables[0];

                if(dtbCmsPost.Rows.Count == 1)
                {
                    if(ComFunc.nvl(dtbCmsPost.Rows[0]["result"]) == "success")
                    {
                        strContent = ComFunc.DecodeContent(strContent);
                        AppHelper.CommitTransaction(conn);
                        conn.Close();

                        // On success the user goes to the chosen page under ws_workstation with
                        // the same type and id.
                        Response.Redirect(ws_workstation + strReturnPage + $"?type_id={strTypeId}&id={intPostId}");
                    }
                    else
                    {

                        // A rejected comment is still committed before its message is shown, and a
                        // session result gets no relogin text here, only the message column.
                        AppHelper.CommitTransaction(conn);

                        conn.Close();

                        strMessage = ComFunc.nvl(dtbCmsPost.Rows[0]["message"]);

                        return;
                    }
                }
                else
                {
                    // Any row count other than one is a system error.
                    strMessage = _stringLocalizer["系统错误！"];

                    conn.Close();

                    return;
                }
            }
        }

        #endregion
    }
}
