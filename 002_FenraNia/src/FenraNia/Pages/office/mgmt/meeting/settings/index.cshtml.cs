/*
 * Edits the meeting lock time office setting. OnGet loads MeetingLockTime into intLockTime for the
 * form, and OnPost stores the posted number and sets a saved message.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Runtime.CompilerServices;
namespace FenraNia.Pages.office.mgmt.meeting.settings
{
	[Authorize]
	public class indexModel : PageModel
	{
		private readonly IStringLocalizer<indexModel> _stringLocalizer;
		public string strMessage;
		public indexModel(IStringLocalizer<indexModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}
		/// <summary>
		/// This binds on POST only. An absent value leaves 0.
		/// </summary>
		[BindProperty]
		public int intLockTime { get; set; }

		public void OnGet()
		{
			intLockTime = Common.SetObjToInt(SysPara.GetOfficeConfigParaElement("MeetingLockTime"));
		}

		public void OnPost()
		{
			SysPara.SetOfficeConfigParaElement("MeetingLockTime", intLockTime.ToString());
			// intLockTime is not reloaded after saving, so the form shows the value that was
			// posted.
			strMessage = _stringLocalizer["Saved."];
		}
	}
}
