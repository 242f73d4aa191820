/*
 * Searches learning-share posts by title and date range. OnGet only pre-fills a 30-day window
 * ending today; OnPost reads the form, escapes the title for a LIKE search, stretches the dates to
 * whole-day bounds, and loads every match in category 10 into dtbCmsPost, adding a localized
 * not-found message when nothing returns.
 */
using System;
using System.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;
using FenraNia.Component;

namespace FenraNia.Pages.office.mgmt.cms.learning
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class queryModel : PageModel
    {
        private readonly IStringLocalizer<queryModel> _stringLocalizer;
        private string strUserIdSession;
        private string strSessionLanguage;
        private string strSessionCultureName;

        /// <summary>
        /// Set only in OnPost, so the view can tell a search result from the first visit.
        /// </summary>
        public bool isPost = false;
        public long TotalItems = 0;
        public DataTable dtbCmsPost = null;
        public string strMessage = "";

        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty]
        public string strPostTitle { get; set; }
        [BindProperty]
        public string strBeginTime { get; set; }
        [BindProperty]
        public string strEndTime { get; set; }

        public void OnGet()
        {
            //先讀取目前登入者資訊
            clsUserInfo objUserInfo = new();
            strUserIdSession = objUserInfo.GetUserId(User);
            strSessionLanguage = objUserInfo.GetUserLanguage(User);
            strSessionCultureName = objUserInfo.GetLocaleName(User);
            bool isSessionAdmin = objUserInfo.GetIsAdmin(User);
            bool isSessionSysMgmt = objUserInfo.GetIsSysMgmt(User);
            string strUserGroupId = objUserInfo.GetUserGroupId(User);

            //初始化日期區間
            DateTime dtToday = DateTime.Now;
            // Example: for a given today, begin is that date minus 30 days and end is today, both
            // as yyyy-MM-dd.
            strBeginTime = dtToday.AddDays(-30).ToString("yyyy-MM-dd");
            strEndTime = dtToday.ToString("yyyy-MM-dd");
        }

        public void OnPost()
        {
            //先讀取目前登入者資訊
            isPost = true;
            clsUserInfo objUserInfo = new();
            strUserIdSession = objUserInfo.GetUserId(User);
            strSessionLanguage = objUserInfo.GetUserLanguage(User);
            strSessionCultureName = objUserInfo.GetLocaleName(User);
            bool isSessionAdmin = objUserInfo.GetIsAdmin(User);
            bool isSessionSysMgmt = objUserInfo.GetIsSysMgmt(User);
            string strUserGroupId = objUserInfo.GetUserGroupId(User);

            //表單回傳資料
            strPostTitle = Request.Form["strPostTitle"];
            strBeginTime = Request.Form["strBeginTime"];
            // Form values are read directly, so empty fields arrive as null or "" and are handled
            // just below.
            strEndTime = Request.Form["strEndTime"];

            //讀取文章
            string strPostTitleEscape = clsSysSecurity.EscapeSqlLike(clsSysSecurity.CleanString(strPostTitle));
            // An empty begin falls back to a fixed start date; otherwise 00:00:00.000 is appended
            // so the day is counted from midnight.
            string strBeginDatetime = (strBeginTime == null || strBeginTime == "") ? "2020-01-01" : strBeginTime + " 00:00:00.000";
            // An empty end becomes today's date with no time part; a given end gets 23:59:59.997
            // so the whole end day is included.
            string strEndDatetime = (strEndTime == null || strEndTime == "") ? DateTime.Now.ToString("yyyy-MM-dd") : strEndTime + " 23:59:59.997";

            clsSQL objSQL = new();
            objSQL.strProcedureName = "cmsPostListByPage1";
            objSQL.ArrParameters.Add(10); //分類：學習分享
            objSQL.ArrParameters.Add(0); //@intTeacherId
            objSQL.ArrParameters.Add(""); //@strStudentId
            // The title is cleaned first and then escaped for LIKE, and that escaped text is what
            // is sent.
            objSQL.ArrParameters.Add(strPostTitleEscape); //@strPostTitle
            objSQL.ArrParameters.Add(strBeginDatetime); //@strBeginTime
            objSQL.ArrParameters.Add(strEndDatetime); //@strEndTime
            objSQL.ArrParameters.Add(0); //@intEventId

            objSQL.ArrParameters.Add(-1); //@intPageIndex -1 代表顯示全部
            objSQL.ArrParameters.Add(10); //@intPageSize

            // TotalItems is filled through the out argument alongside the table.
            dtbCmsPost = clsDataAccess.GetTableBySQL(objSQL.strProcedureName + " " + objSQL.SQLParameters1(), objSQL.ArrParameters, out TotalItems);

            //檢查讀取的文章
            if (dtbCmsPost == null || dtbCmsPost.Rows.Count <= 0)
            {
                strMessage += _stringLocalizer["post_data_not_found"] + "<br />";
            }
        }
    }
}
