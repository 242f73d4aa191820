using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.meeting
{
	[Authorize]
	public class allModel : PageModel
	{
		private readonly IStringLocalizer<allModel> _stringLocalizer;

		private long _userId;

		/// <summary>
		/// "pager" binds from the query string on GET; a missing or non-numeric value leaves it at
		/// 0.
		/// </summary>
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
		/// Get-only, so only the constructor could assign it.
		/// </summary>
		public long TotalPages
		{
			get;
		}

		public DataTable dtbMeeting;

		public string strMessage;

		public allModel(IStringLocalizer<allModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}

		public void OnGet()
		{
		}

		/// <summary>
		/// Named handler, chosen by handler=SelectRoom.
		/// </summary>
		public ActionResult OnGetSelectRoom()
		{
			return null;
		}

		public string GetSchedule(long meetingId)
		{
			return null;
		}

		public string GetUserNames(string userIds)
		{
			return null;
		}

		public string GetMeetingRoom(int roomId)
		{
			return null;
		}

		public string GetDeptNames(string deptIds)
		{
			return null;
		}
	}
}
