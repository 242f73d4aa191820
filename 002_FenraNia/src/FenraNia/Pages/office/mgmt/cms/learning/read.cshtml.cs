/*
 * Shows one learning-share post with its attachments and comments, and lets users add or delete
 * comments. OnGet adds a view through clsPostCore.AddView, loads the post, then lists comments in
 * category 11 whose @intTeacherId slot carries the post's own intId. OnPost repeats that load and,
 * when the query has action=addComment, inserts the comment through cmsPostNew before reading the
 * list, so the new comment appears. OnPostDeleteReply passes postid, commentid and the current
 * user id to clsPostCore.Delete, keeps its returned text as strMessage, then calls OnGet, which
 * appends to that message and adds another view.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;
using FenraNia.Component;
using FenraNia.Storage;

namespace FenraNia.Pages.office.mgmt.cms.learning
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class readModel : PageModel
    {
        private readonly IStringLocalizer<readModel> _stringLocalizer;

        /// <summary>
        /// Taken from the loaded row's intId; it stays 0 when the post is not found, and the
        /// comment query then uses 0.
        /// </summary>
        private long intPostId2;
        /// <summary>
        /// Copied from the post so a new comment carries the same student id.
        /// </summary>
        private string strStudentId;

        public string strPostTitle;
        public string strDeptName;
        public string strUserName;
        public string strPostTime;
        public string strViewCount;
        public string strPostContent;
        public string strAttachment;

        /// <summary>
        /// Filled with every comment of the post; the query uses page index -1 and page size 10.
        /// </summary>
        public DataTable dtbCmsComment = null;

        public string strMessage = "";

        public readModel(IStringLocalizer<readModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; }
        /// <summary>
        /// Comment text bound from the form; OnPost cleans it before inserting.
        /// </summary>
        [BindProperty]
        public string strContent { get; set; }

        /// <summary>
        /// Get 頁面 pager
        /// </summary>
        public void OnGet()
        {
            //先讀取目前登入者權限
            clsUserInfo objUserInfo = new();
            string strUserIdSession = objUserInfo.GetUserId(User);
            string strSessionLanguage = objUserInfo.GetUserLanguage(User);
            string strSessionCultureName = objUserInfo.GetLocaleName(User);
            bool isSessionAdmin = objUserInfo.GetIsAdmin(User);
            bool isSessionSysMgmt = objUserInfo.GetIsSysMgmt(User);
            string strUserGroupId = objUserInfo.GetUserGroupId(User);

            //瀏覽次數 +1
            bool blCountResult = clsPostCore.AddView(intPostId);

            //取得文章資料
            DataTable dtbCmsPost = clsPostCore.GetPost(intPostId);

            // Only the first row is read; with no row the message is added and the display fields
            // stay null.
            if (dtbCmsPost.Rows.Count > 0)
            {
                //取得文章內容存到變數
                intPostId2 = Convert.ToInt64(dtbCmsPost.Rows[0]["intId"]);
                strPostTitle = dtbCmsPost.Rows[0]["strPostTitle"].ToString();
                strDeptName = dtbCmsPost.Rows[0]["strDeptName"].ToString();
                strUserName = dtbCmsPost.Rows[0]["strUserName"].ToString();
                // ToLocalTime treats a value of unspecified kind as UTC, so the stored time is
                // shifted by the server's offset before formatting.
                strPostTime = Convert.ToDateTime(dtbCmsPost.Rows[0]["dtmPublishedTime"]).ToLocalTime().ToString();
                strViewCount = dtbCmsPost.Rows[0]["intViewCount"].ToString();
                strStudentId = dtbCmsPost.Rows[0]["strStudentId"].ToString();

                //顯示本文
                strPostContent = dtbCmsPost.Rows[0]["htmlContent"].ToString();

                //取得附檔列表
                strAttachment = clsAttachmentService.List(_stringLocalizer, 7, intPostId.ToString(), User);
            }
            else
            {
                strMessage += _stringLocalizer["post_data_not_found"] + "<br />";
            }

            //取得迴響
            string strBeginTime = "2020-01-01";
            string strEndTime = DateTime.Now.ToString("yyyy-MM-dd");
            // Both strings are always non-empty here, so the time parts are always appended,
            // giving a range from a fixed start to the end of today.
            string strBeginDatetime = (strBeginTime == null || strBeginTime == "") ? "2020-01-01" : strBeginTime + " 00:00:00.000";
            string strEndDatetime = (strEndTime == null || strEndTime == "") ? DateTime.Now.ToString("yyyy-MM-dd") : strEndTime + " 23:59:59.997";

            clsSQL objSQL = new();
            objSQL.strProcedureName = "cmsPostListByPage1";
            objSQL.ArrParameters.Add(11); //迴響
            // The post's intId goes into the @intTeacherId slot, which is how comments of this
            // post are selected.
            objSQL.ArrParameters.Add(intPostId2); //@intTeacherId
            objSQL.ArrParameters.Add(""); //@strStudentId
            objSQL.ArrParameters.Add(""); //@strPostTitle
            objSQL.ArrParameters.Add(strBeginDatetime); //@strBeginTime
            objSQL.ArrParameters.Add(strEndDatetime); //@strEndTime
            objSQL.ArrParameters.Add(0); //@intEventId

            objSQL.ArrParameters.Add(-1); //@intPageIndex -1 代表顯示全部
            objSQL.ArrParameters.Add(10); //@intPageSize

            // This overload takes no out argument for the total count.
            dtbCmsComment = clsDataAccess.GetTableBySQL(objSQL.strProcedureName + " " + objSQL.SQLParameters1(), objSQL.ArrParameters);

        }

        /// <summary>
        /// 刪除回覆
        /// </summary>
        public void OnPostDeleteReply()
        {
            //刪除回覆
            strMessage = clsPostCore.Delete(Convert.ToInt64(Request.Query["postid"]), Convert.ToInt64(Request.Query["commentid"]), new clsUserInfo().GetUserId(User));

            //重新讀取文章與迴響
            OnGet();
        }

        /// <summary>
        /// Post 頁面 pager
        /// </summary>
        public void OnPost()
        {
            //先讀取目前登入者資訊
            clsUserInfo objUserInfo = new();
            // OnPost also calls AddView, so submitting a comment counts as another view.
            string strUserIdSession = objUserInfo.GetUserId(User);
            string strSessionLanguage = objUserInfo.GetUserLanguage(User);
            bool isSessionAdmin = objUserInfo.GetIsAdmin(User);
            bool isSessionSysMgmt = objUserInfo.GetIsSysMgmt(User);
            string strUserGroupId = objUserInfo.GetUserGroupId(User);

            //瀏覽次數 +1
            bool blCountResult = clsPostCore.AddView(intPostId);

            //取得文章資料
            DataTable dtbCmsPost = clsPostCore.GetPost(intPostId);

            if (dtbCmsPost.Rows.Count > 0)
            {
                //取得文章內容存到變數
                intPostId2 = Convert.ToInt64(dtbCmsPost.Rows[0]["intId"]);
                strPostTitle = dtbCmsPost.Rows[0]["strPostTitle"].ToString();
                strDeptName = dtbCmsPost.Rows[0]["strDeptName"].ToString();
                strUserName = dtbCmsPost.Rows[0]["strUserName"].ToString();
                strPostTime = Convert.ToDateTime(dtbCmsPost.Rows[0]["dtmPublishedTime"]).ToLocalTime().ToString();
                strViewCount = dtbCmsPost.Rows[0]["intViewCount"].ToString();
                strStudentId = dtbCmsPost.Rows[0]["strStudentId"].ToString();

                //顯示本文
                strPostContent = dtbCmsPost.Rows[0]["htmlContent"].ToString();

                //取得附檔列表
                strAttachment = clsAttachmentService.List(_stringLocalizer, 7, intPostId.ToString(), User);
            }
            else
            {
                strMessage += _stringLocalizer["post_data_not_found"] + "<br />";
            }

            //取得迴響
            string strBeginTime = "2020-01-01";
            string strEndTime = DateTime.Now.ToString("yyyy-MM-dd");
            string strBeginDatetime = (strBeginTime == null || strBeginTime == "") ? "2020-01-01" : strBeginTime + " 00:00:00.000";
            string strEndDatetime = (strEndTime == null || strEndTime == "") ? DateTime.Now.ToString("yyyy-MM-dd") : strEndTime + " 23:59:59.997";

            clsSQL objSQL = new();
            objSQL.strProcedureName = "cmsPostListByPage1";
            objSQL.ArrParameters.Add(11); //迴響
            objSQL.ArrParameters.Add(intPostId2); //@intTeacherId
            objSQL.ArrParameters.Add(""); //@strStudentId
            objSQL.ArrParameters.Add(""); //@strPostTitle
            objSQL.ArrParameters.Add(strBeginDatetime); //@strBeginTime
            objSQL.ArrParameters.Add(strEndDatetime); //@strEndTime
            objSQL.ArrParameters.Add(0); //@intEventId

            objSQL.ArrParameters.Add(-1); //@intPageIndex -1 代表顯示全部
            objSQL.ArrParameters.Add(10); //@intPageSize

            // objSQLComment keeps the comment-list query while objSQL is replaced by a new
            // instance for the insert, so the list query stays intact and runs after the insert.
            clsSQL objSQLComment = objSQL; //發表新的迴響之後才讀取

            //檢查是否有發表新的迴響
            if (Request.Query["action"] == "addComment")
            {
                //清除資料，準備存入資料庫用的變數
                string strContentTrim = clsSysSecurity.CleanString(strContent);

                //設定資料庫寫入指令內容
                objSQL = new();
                // A comment is stored as a post in category 11 whose parent is the current post.
                objSQL.strProcedureName = "cmsPostNew";
                objSQL.ArrParameters.Add(11); //@intCategoryId
                objSQL.ArrParameters.Add(intPostId2); //@intParentId
                objSQL.ArrParameters.Add(0); //0 //@intTeacherId
                objSQL.ArrParameters.Add(strUserIdSession); //@strUserId
                objSQL.ArrParameters.Add(strUserGroupId); //@strDeptId
                // The comment takes the post's student id, empty title and empty plain content.
                objSQL.ArrParameters.Add(strStudentId); //@strStudentId
                objSQL.ArrParameters.Add(""); //@strStudentName
                objSQL.ArrParameters.Add(""); //@strPostTitle
                objSQL.ArrParameters.Add(""); //@strArticleUrl
                // BreakLine2R is applied to the cleaned text before it goes into htmlContent.
                objSQL.ArrParameters.Add(clsSysSecurity.BreakLine2R(strContentTrim)); //@htmlContent
                objSQL.ArrParameters.Add("N"); //@strSticky
                objSQL.ArrParameters.Add("Y"); //@strPublished
                objSQL.ArrParameters.Add("Y"); //@strAllowComment
                objSQL.ArrParameters.Add(""); //@strPostContent

                objSQL.ArrParameters.Add(0); //2 @intModifyId
                objSQL.ArrParameters.Add(strUserIdSession); //3 @strModifyUserId
                objSQL.ArrParameters.Add(strUserGroupId); //4 @strModifyUserDeptId

                //執行資料庫寫入指令，並取得輸出數值
                Dictionary<string, object> outputParameters;
                // The insert's result and output parameters are not read.
                int result = clsDataAccess.ExecuteNonQuery(objSQL.strProcedureName + " " + objSQL.SQLParameters1(), objSQL.ArrParameters, out outputParameters);
            }
            // Runs whether or not a comment was added, after any insert.
            dtbCmsComment = clsDataAccess.GetTableBySQL(objSQLComment.strProcedureName + " " + objSQLComment.SQLParameters1(), objSQLComment.ArrParameters);
            
        }

    }
}
