using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.meeting
{
	[Authorize]
	public class indexModel : PageModel
	{
		private readonly IStringLocalizer<indexModel> _stringLocalizer;

		/// <summary>
		/// "query_id" binds as raw text from the query string; it is null when absent.
		/// </summary>
		[BindProperty(Name="query_id", SupportsGet = true)]
		public string strQueryId
		{
			get;
			set;
		}

		/// <summary>
		/// Not bound from the request.
		/// </summary>
		private string _userId;

		public DataTable dtbMeeting;

		public string strMessage;

		public indexModel(IStringLocalizer<indexModel> stringLocalizer)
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
