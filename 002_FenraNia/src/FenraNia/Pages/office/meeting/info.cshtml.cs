using System.Collections.Generic;
using Brasator.FenraNia.Office;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.DependencyInjection;

namespace FenraNia.Pages.office.meeting
{
	[Authorize]
	[ValidateAntiForgeryToken]
	public class infoModel : PageModel
	{
		private readonly IStringLocalizer<infoModel> _stringLocalizer;

		private long _userId;

		/// <summary>
		/// "id" binds from the query string on GET; a missing or non-numeric value leaves it at 0.
		/// </summary>
		[BindProperty(Name="id", SupportsGet = true)]
		public long intMeetingId
		{
			get;
			set;
		}

		/// <summary>
		/// Public fields are not bound from the request and stay null until a handler assigns them.
		/// </summary>
		public MeetingData meetingData;

		public string strMeetingTitle;

		public string strDeptName;

		public string strUserName;

		public string strCreateTime;

		private string _userName;

		/// <summary>
		/// Null until a handler assigns it.
		/// </summary>
		public List<MeetingMinutesData> listRecord;

		public long intMaxFileSize;

		public string strAttachMaxSize;

		/// <summary>
		/// Bound only on POST; OnGet sees null.
		/// </summary>
		[BindProperty]
		public string strTempGuid
		{
			get;
			set;
		}

		public string strStorageError;

		public bool isPosted;

		public string strMessage;

		public infoModel(IStringLocalizer<infoModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}

		public void OnGet()
		{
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
