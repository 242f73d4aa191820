/*
 * Shows one meeting and its minutes by reusing meeting management's info page model. Load builds
 * that model through Twin with this request's PageContext, sets its meeting id and runs its OnGet;
 * OnGet here then copies the loaded fields for the view. Each lookup helper the view calls builds
 * another twin and forwards to it, so both pages render names, rooms and schedules the same way.
 */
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

		[BindProperty(Name="id", SupportsGet = true)]
		public long intMeetingId
		{
			get;
			set;
		}

		public MeetingData meetingData;

		public string strMeetingTitle;

		public string strDeptName;

		public string strUserName;

		public string strCreateTime;

		private string _userName;

		public List<MeetingMinutesData> listRecord;

		public long intMaxFileSize;

		public string strAttachMaxSize;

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
			// Load runs the twin's OnGet, so its loading happens here; only the display fields
			// below are copied across.
			mgmt.meeting.mgmt.infoModel info = Load(this, intMeetingId);
			meetingData = info.meetingData;
			strMeetingTitle = info.strMeetingTitle;
			strDeptName = info.strDeptName;
			strUserName = info.strUserName;
			strCreateTime = info.strCreateTime;
			listRecord = info.listRecord;
		}

		/// <summary>The meeting and its minutes as meeting management's info page loads them.</summary>
		public static mgmt.meeting.mgmt.infoModel Load(PageModel page, long intMeetingId)
		{
			mgmt.meeting.mgmt.infoModel info = Twin(page);
			info.intMeetingId = intMeetingId;
			info.OnGet();
			return info;
		}

		static mgmt.meeting.mgmt.infoModel Twin(PageModel page)
		{
			// The framework does not create the twin, so its localizer is resolved from the
			// request's services. PageContext is assigned to give it this request's HttpContext
			// and route data.
			return new mgmt.meeting.mgmt.infoModel(page.HttpContext.RequestServices.GetRequiredService<IStringLocalizer<mgmt.meeting.mgmt.infoModel>>()) { PageContext = page.PageContext };
		}

		public string GetSchedule(long meetingId)
		{
			return Twin(this).GetSchedule(meetingId);
		}

		public string GetUserNames(string userIds)
		{
			return Twin(this).GetUserNames(userIds);
		}

		public string GetMeetingRoom(int roomId)
		{
			return Twin(this).GetMeetingRoom(roomId);
		}

		public string GetDeptNames(string deptIds)
		{
			return Twin(this).GetDeptNames(deptIds);
		}
	}
}
