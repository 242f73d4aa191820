/*
 * Lists the news the current reader may see for the current calendar month, one page at a time.
 * OnGet builds a single SQL filter fragment from the login cookie and department. It uses that
 * fragment both to count the matches and to fetch the requested page, then builds the pager from
 * the count. While rendering each row, the view calls GetNew and the DisplayAttachment overloads.
 * Any failure becomes a localized message, which includes error details only when debug output is
 * on.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;

namespace FenraNia.Pages.office.news
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        long _currentPage;

        /// <summary>
        /// Bound from "pager" on GET as well as POST. Any value below 1, including a missing one
        /// that binds as 0, is stored as 1, so page numbers start at 1.
        /// </summary>
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage
        {
            get
            {
                return _currentPage;
            }
            set
            {
                if (value > 0)
                    _currentPage = value;
                else
                    _currentPage = 1;
            }
        }
        public long TotalItems;
        /// <summary>
        /// Rounds up. With TotalItems 45 and PageSize 20, 45 % 20 is 5, so the result is 2 + 1 = 3
        /// pages. A PageSize below 1 returns 0 instead of dividing by zero.
        /// </summary>
        public long TotalPages
        {
            get
            {
                if (PageSize < 1) return 0;

                if (TotalItems % PageSize == 0)
                    return TotalItems / PageSize;
                else
                    return TotalItems / PageSize + 1;
            }
        }
        public int PageSize = Global.intDefaultPageSize;
        public string strPager;
        public DataTable dtbNews = new DataTable();

        public string strMessage = "";
        public void OnGet()
        {
            strMessage = "";

            try
            {
                Global.WriteDebug("News List Page");

                // A reader whose login cookie equals strUnknownUserId sees displayed items of the
                // Public type only. Any other reader also needs IsReview=1. That reader sees
                // Public or AllUsers items, plus Department items whose Readers text contains the
                // bracketed login department id. Both branches keep only rows from the year and
                // month of today's date. The fragment starts with " AND" so it can be appended to
                // an existing WHERE clause.
                string strCondition = (Global.GetCookieString(Global.xmlSite, Global.strCkeLoginUserId, false) == Global.strUnknownUserId) ?
                " AND [IsDisplay]=1 AND [Type] IN (" + ((int)FenraNia.News.enumNewsReaders.Public).ToString() + ") AND YEAR([CreateTime])=YEAR('" + Global.GetShortDateString(DateTime.Now) + "') AND MONTH([CreateTime])=MONTH('" + Global.GetShortDateString(DateTime.Now) + "')"
                : " AND [IsDisplay]=1 AND [IsReview]=1 AND ([Type] IN (" + ((int)FenraNia.News.enumNewsReaders.Public).ToString() + "," + ((int)FenraNia.News.enumNewsReaders.AllUsers).ToString() + ") OR ([Readers] LIKE N'%[" + Global.strLoginDeptId + "]%' AND [Type] IN (" + ((int)FenraNia.News.enumNewsReaders.Department).ToString() + "))) AND YEAR([CreateTime])=YEAR('" + Global.GetShortDateString(DateTime.Now) + "') AND MONTH([CreateTime])=MONTH('" + Global.GetShortDateString(DateTime.Now) + "')";

                TotalItems = FenraNia.News.GetNewsCount(strCondition);

                // Count and list use the same condition, so the pager total matches the rows that
                // can be shown.
                dtbNews = FenraNia.News.GetNewsList(CurrentPage, PageSize, strCondition);

                strPager = Global.MakePagination("office/news/index", (int)CurrentPage, PageSize, 50, TotalItems, "[tag:id]", "30", "", -1);
            }
            catch (Exception ex)
            {
                if (Global.blDebug)
                    strMessage = Global.CompriseMessage(
                        _stringLocalizer["Could not load page."],
                        Global.CompriseErrorMessage(ex, FenraNia.Code.Global.RootPath),
                        _stringLocalizer["Please contact system administrator for assistant."]
                        );
                else
                    strMessage = Global.CompriseMessage(
                        _stringLocalizer["Could not load page."],
                        _stringLocalizer["Please contact system administrator for assistant."]
                        );
            }
        }

        /// <summary>
        /// Returns an image tag while the item is within IntFlowWebNew days of its creation time,
        /// and an empty string after that. For example, with IntFlowWebNew 3, an item created on
        /// the 1st at 10:00 is marked until the 4th at 10:00. A createTime that cannot be parsed
        /// throws from Convert.ToDateTime.
        /// </summary>
        public string GetNew(string createTime)
        {
            string strNew;

            DateTime dtmDateTime = Convert.ToDateTime(createTime);

            DateTime dtmCurrentDateTime = DateTime.Now;

            if (DateTime.Compare(dtmDateTime.AddDays(Global.IntFlowWebNew), dtmCurrentDateTime) >= 0)
            {
                strNew = "<img src=\"" + Global.strImagePath + "new.gif\" />";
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
