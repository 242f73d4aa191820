/*
 * Shows the group's meetings that concern the signed-in user, optionally narrowed to one meeting
 * by query_id. OnGet hands a SQL condition and its two parameters to MeetingManager, and the
 * per-row helpers forward to a fresh queryModel sharing this PageContext.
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
	public class indexModel : PageModel
	{
		private readonly IStringLocalizer<indexModel> _stringLocalizer;

		[BindProperty(Name="query_id", SupportsGet = true)]
		public string strQueryId
		{
			get;
			set;
		}

		private string _userId;

		public DataTable dtbMeeting;

		public string strMessage;

		public indexModel(IStringLocalizer<indexModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}

		public void OnGet()
		{
			_userId = BasePage.CurrentUser.UserId.ToString();
			// A meeting matches when the user organized it (from_user_id is 'U' plus the id), is
			// listed among the dash-separated attendee ids, or belongs to a department listed in
			// to_content. REPLACE turns '3-17-42' into '3,17,42' so that FIND_IN_SET can find 17.
			string strWhere = "and (a.from_user_id = CONCAT('U', @0) or FIND_IN_SET(@0, REPLACE(a.attendee, '-', ','))"
				+ " or FIND_IN_SET((SELECT DepartmentId FROM users WHERE UserId = @0), REPLACE(a.to_content, '-', ',')))";
			// strQueryId is passed as @1 either way; without query_id the condition never refers
			// to it.
			if (strQueryId != null)
				strWhere += " and a.meetingId = @1";
			dtbMeeting = new MeetingManager().GetDataTable(BasePage.CurrentUser.GroupId, strWhere, _userId, strQueryId);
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
