/*
 * Lists the meetings of the signed-in user's group a page at a time. OnGet loads the full table,
 * clamps the requested page, copies that page's rows into dtbMeeting and builds the pager markup.
 * The lookup helpers the view calls for each row hand off to a fresh queryModel that shares this
 * page's PageContext.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Brasator.FenraNia.Office;
using Brasator.Framework;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.DependencyInjection;

namespace FenraNia.Pages.office.meeting
{
	[Authorize]
	public class allModel : PageModel
	{
		private readonly IStringLocalizer<allModel> _stringLocalizer;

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

		public long TotalPages
		{
			// Rounds the division up: 45 items at 20 a page give 45 / 20 = 2, plus 1 for the
			// remainder, so 3. A PageSize below 1 yields 0 instead of dividing by zero.
			get
			{
				if (PageSize < 1) return 0;
				if (TotalItems % PageSize == 0)
					return TotalItems / PageSize;
				else
					return TotalItems / PageSize + 1;
			}
		}

		public DataTable dtbMeeting;

		public string strMessage;

		public allModel(IStringLocalizer<allModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}

		public void OnGet()
		{
			DataTable dtbAll = new MeetingManager().GetDataTable(BasePage.CurrentUser.GroupId, "");
			TotalItems = dtbAll.Rows.Count;
			PageSize = Global.intDefaultPageSize;
			// Clamps to 1..TotalPages. With no items TotalPages is 0, Min gives 0 and Max lifts it
			// to 1, so Skip below stays at 0.
			CurrentPage = Math.Max(1, Math.Min(CurrentPage, TotalPages));
			// Clone copies only the columns, so ImportRow can fill the page table while dtbAll
			// stays unchanged.
			dtbMeeting = dtbAll.Clone();
			foreach (DataRow row in dtbAll.Rows.Cast<DataRow>().Skip((int)((CurrentPage - 1) * PageSize)).Take(PageSize))
				dtbMeeting.ImportRow(row);
			strPager = Global.MakePagination("office/meeting/all", (int)CurrentPage, PageSize, 50, TotalItems, "[tag:id]", "30", "", -1);
		}

		public ActionResult OnGetSelectRoom()
		{
			return Query().OnGetSelectRoom();
		}

		public string GetSchedule(long meetingId)
		{
			return Query().GetSchedule(meetingId);
		}

		public string GetUserNames(string userIds)
		{
			return Query().GetUserNames(userIds);
		}

		public string GetMeetingRoom(int roomId)
		{
			return Query().GetMeetingRoom(roomId);
		}

		public string GetDeptNames(string deptIds)
		{
			return Query().GetDeptNames(deptIds);
		}

		queryModel Query()
		{
			return new queryModel(HttpContext.RequestServices.GetRequiredService<IStringLocalizer<queryModel>>()) { PageContext = PageContext };
		}
	}
}
