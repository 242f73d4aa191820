/*
 * Runs a news search posted from the form. The subject text, the optional begin and end times and
 * the reader's login state are combined into one SQL filter fragment. That fragment drives both
 * the match count and the result table. Visibility follows the reader rules of the news list, but
 * the date window depends on whether the login cookie holds a numeric user id. GetNew and the
 * DisplayAttachment overloads are row helpers the view calls while rendering the results.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;

namespace FenraNia.Pages.office.news
{
    [Authorize, ValidateAntiForgeryToken]
    public class queryModel : PageModel
    {
        private readonly IStringLocalizer<queryModel> _stringLocalizer;
        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        string _subject;

        [BindProperty]
        public string strSubject
        {
            get
            {
                return _subject;
            }
            set
            {
                _subject = value;
            }
        }
        string _beginTime;

        [BindProperty]
        public string strBeginTime
        {
            get
            {
                return _beginTime;
            }
            set
            {
                _beginTime = value;
            }
        }
        string _endTime;

        [BindProperty]
        public string strEndTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                _endTime = value;
            }
        }

        public bool isPost;
        public long TotalItems;
        public DataTable dtbNews = new DataTable();

        public string strMessage;

        public void OnGet()
        {
        }

        public void OnPost()
        {
            isPost = true;
            strMessage = "";

            dtbNews.Columns.Add("Id");
            dtbNews.Columns.Add("PublishId");
            dtbNews.Columns.Add("Subject");
            dtbNews.Columns.Add("Readers");
            dtbNews.Columns.Add("IsDisplay", Type.GetType("System.Int32"));
            dtbNews.Columns.Add("IsReview", Type.GetType("System.Int32"));
            dtbNews.Columns.Add("Type", Type.GetType("System.Int32"));
            dtbNews.Columns.Add("CreateTime");

            TextChecker textChecker = new TextChecker();

            // The default "%%" matches any subject. Otherwise the checked text, limited to 64
            // characters, is wrapped as "%text%" for LIKE. CheckText runs twice with the same
            // arguments: once to test the text and once to use it.
            strSubject = "%%";
            if (textChecker.CheckText(Request.Form["query"].ToString(), false, 64, null) != "")
                strSubject = "%" + textChecker.CheckText(Request.Form["query"].ToString(), false, 64, null) + "%";
            strBeginTime = Request.Form["beginTime"].ToString();
            strEndTime = Request.Form["endTime"].ToString();

            const string MINBEGINTIME = "1976-06-06";
            const string MAXENDTIME = "2999-12-31";
            string endTime = Global.GetSmallDateTimeString(DateTime.Now);
            string beginTime = endTime;

            // With no begin time, a numeric cookie id widens the start to MINBEGINTIME; anyone
            // else keeps begin equal to now. A non-numeric id then moves the end to MAXENDTIME. So
            // such a reader gets items dated from now onward, while a numeric id with no begin
            // time gets everything from MINBEGINTIME up to now.
            if (strBeginTime == "")
                beginTime = (FenraNia.CheckNumber.IsInt64(Global.GetCookieString(Global.xmlSite, Global.strCkeLoginUserId, false)) == true) ? MINBEGINTIME : beginTime;
            else
                beginTime = strBeginTime;

            if (FenraNia.CheckNumber.IsInt64(Global.GetCookieString(Global.xmlSite, Global.strCkeLoginUserId, false)) == false)
                endTime = MAXENDTIME;

            // Single quotes in each value are doubled before the value is placed inside a quoted
            // SQL literal.
            string strCondition = " AND [Subject] LIKE N'" + strSubject.Replace("'", "''") + "' AND [CreateTime]>='" + beginTime.Replace("'", "''") + "' AND [CreateTime]<='" + endTime.Replace("'", "''") + "'";
            // Unlike the list page, Department items here match on DeptId equality rather than on
            // a bracketed Readers entry, and no month limit is applied.
            if (Global.GetCookieString(Global.xmlSite, Global.strCkeLoginUserId, false) == Global.strUnknownUserId)
                strCondition = strCondition + " AND [IsDisplay]=1 AND [Type]  IN (" + ((int)FenraNia.News.enumNewsReaders.Public).ToString() + ")";
            else
                strCondition = strCondition + " AND [IsDisplay]=1 AND [IsReview]=1 AND ([Type] IN (" + ((int)FenraNia.News.enumNewsReaders.Public).ToString() + "," + ((int)FenraNia.News.enumNewsReaders.AllUsers).ToString() + ") OR ([DeptId] =N'" + Global.strLoginDeptId + "' AND [Type] IN (" + ((int)FenraNia.News.enumNewsReaders.Department).ToString() + ")))";

            TotalItems = FenraNia.News.GetNewsCount(strCondition);

            dtbNews.Clear();
            // Zero is passed for both the page and the size. The table GetNewsList returns
            // replaces the one whose columns were added above.
            dtbNews = FenraNia.News.GetNewsList(0, 0, strCondition);


        }

        /// <summary>
        /// Applies the same age test as the list page. It returns only the image URL under
        /// strMainPath, not a full tag, so the view must supply the img element.
        /// </summary>
        public string GetNew(string createTime)
        {
            string strNew;

            DateTime dtmDateTime = Convert.ToDateTime(createTime);

            DateTime dtmCurrentDateTime = DateTime.Now;

            if (DateTime.Compare(dtmDateTime.AddDays(Global.IntFlowWebNew), dtmCurrentDateTime) >= 0)
            {
                strNew = Global.strMainPath + "images/new.gif";
            }
            else
            {
                strNew = "";
            }
            return strNew;
        }

        public string DisplayAttachment(string attachmentId)
        {
            return FenraNia.Common.DisplayAttachment(attachmentId);
        }

        public string DisplayAttachment(string attachmentId, string strCss)
        {
            return FenraNia.Common.DisplayAttachment(attachmentId, strCss);
        }
    }
}
