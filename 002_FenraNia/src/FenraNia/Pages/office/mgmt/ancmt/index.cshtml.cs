/*
 * Pages through every announcement, newest first. It counts the rows, then fetches a single page
 * with LIMIT and OFFSET, so only that page is read; any failure becomes strMessage. The helpers
 * turn a row's dates, reader list, ids and attachment into display text for the view.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.mgmt.ancmt
{
	[Authorize]
	public class indexModel : PageModel
	{
		private readonly IStringLocalizer<indexModel> _stringLocalizer;

		private long _userId;

		[BindProperty(Name="pager", SupportsGet = true)]
		public long CurrentPage
		{
			get;
			set;
		}
		public long TotalItems;
		public int PageSize;

		public string strPager;

		/// <summary>
		/// How many pages TotalItems fills at PageSize each.
		/// </summary>
		public long TotalPages
		{
			get
			{
				// Adding PageSize - 1 rounds up: 45 items at 20 a page give 64 / 20 = 3 pages.
				return PageSize < 1 ? 0 : (TotalItems + PageSize - 1) / PageSize;
			}
		}
		public DataTable dtbAnnouncement;

		public string strMessage;

		public indexModel(IStringLocalizer<indexModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}

		public void OnGet()
		{
			strMessage = "";
			try
			{
				PageSize = Global.intDefaultPageSize;
				TotalItems = Convert.ToInt64(FenraNia.Code.SqlDb.Scalar("SELECT COUNT(*) FROM announcements"));
				// A page below 1 is read as 1. There is no upper clamp, so a page past the end
				// returns an empty table. AnnouncementId breaks ties in CreateTime, so rows keep
				// one order from page to page.
				dtbAnnouncement = FenraNia.Code.SqlDb.Query("SELECT * FROM announcements ORDER BY CreateTime DESC, AnnouncementId DESC LIMIT @0 OFFSET @1", PageSize, (Math.Max(CurrentPage, 1) - 1) * PageSize);
				strPager = Global.MakePagination("office/mgmt/ancmt/index", (int)Math.Max(CurrentPage, 1), PageSize, 50, TotalItems, "[tag:id]", "30", "", -1);
			}
			catch (Exception ex)
			{
				strMessage = Global.CompriseLoadErrorMessage(_stringLocalizer, ex);
			}
		}

		/// <summary>Not yet begun, published, or past its end date.</summary>
		public string GetAnnouncementStatus(string strBeginDate, string strEndDate)
		{
			// The start is compared with the current time but the end with today's date, so an
			// announcement stays Published for the whole of its end day.
			if (DateTime.Now < Convert.ToDateTime(strBeginDate))
				return _stringLocalizer["Waiting"];
			if (DateTime.Today > Convert.ToDateTime(strEndDate))
				return _stringLocalizer["Expired"];
			return _stringLocalizer["Published"];
		}

		/// <summary>How many users read it: the ids in readers.</summary>
		public string GetCount(string readers)
		{
			// Empty entries are dropped, so '3,,8' counts 2 and an empty string counts 0.
			return readers.Split(',', StringSplitOptions.RemoveEmptyEntries).Length.ToString();
		}

		public string GetUserNames(string userIds)
		{
			return FenraNia.User.GetUserNames(userIds);
		}

		public string GetDeptNames(string deptIds)
		{
			return FenraNia.Dept.GetDeptNames(deptIds);
		}

		public string DisplayAttachment(string attachmentId)
		{
			return FenraNia.Common.DisplayAttachment(attachmentId);
		}
	}
}
