/*
 * Lists the announcements now in effect for the signed-in user, one page at a time, on mobile.
 * OnGet counts the matching rows, loads one page with the same WHERE clause so the total and the
 * page agree, and then builds the pager links. Any exception along the way leaves a load error in
 * strMessage instead.
 */
using System.Data;
using FenraNia.Base;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Configuration;
using System.Web;

namespace FenraNia.Pages.mobile.web.office.ancmt
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        private long longUserId;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }
        public long TotalItems;
        /// <summary>
        /// Rounds up: 45 items at a page size of 20 give 2.25, so 3 pages.
        /// </summary>
        public long TotalPages => (long)Math.Ceiling(Convert.ToDecimal(TotalItems) / Convert.ToDecimal(PageSize));
        public int PageSize;
        public string strPager;
        public DataTable dtbAnnouncement;

        public string strMenu;
        public string strMessage;

        /// <summary>The announcements to the user or to their department, from their begin date to their end date.</summary>
        public void OnGet()
        {
            strMessage = "";
            strMenu = _stringLocalizer["Announcements"];
            PageSize = Global.intDefaultPageSize;
            try
            {
                longUserId = Convert.ToInt64(Global.strLoginUserId);
                // For ToTypeCode 'U', the user id is looked up in the comma-separated ToId list;
                // for any other code, the department id is. BeginDate must already have passed,
                // and EndDate must not be before today's date.
                string strCondition = " WHERE FIND_IN_SET(CASE ToTypeCode WHEN 'U' THEN @0 ELSE @1 END, ToId) AND BeginDate <= NOW() AND EndDate >= CURDATE()";
                TotalItems = Convert.ToInt64(SqlDb.Scalar("SELECT COUNT(*) FROM announcements" + strCondition, longUserId, Global.strLoginDeptId));
                // A page number below 1 counts as 1, so page 3 at size 20 skips 40 rows. Important
                // ones come first, then the newest begin date, with AnnouncementId fixing the
                // order among equal dates.
                dtbAnnouncement = SqlDb.Query("SELECT * FROM announcements" + strCondition + " ORDER BY Important DESC, BeginDate DESC, AnnouncementId DESC LIMIT @2 OFFSET @3", longUserId, Global.strLoginDeptId, PageSize, (Math.Max(CurrentPage, 1) - 1) * PageSize);
                // The pager is built from the same clamped page number, the page size and the
                // total count.
                strPager = Global.MakePagination("mobile/web/office/ancmt/index", (int)Math.Max(CurrentPage, 1), PageSize, 50, TotalItems, "[tag:id]", "30", "", -1);
            }
            catch (Exception ex)
            {
                strMessage = Global.CompriseLoadErrorMessage(_stringLocalizer, ex);
            }
        }
    }
}
