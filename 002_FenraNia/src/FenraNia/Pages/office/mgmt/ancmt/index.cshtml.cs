using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.mgmt.ancmt
{
	/// <summary>
	/// Every handler requires a signed-in user.
	/// </summary>
	[Authorize]
	public class indexModel : PageModel
	{
		private readonly IStringLocalizer<indexModel> _stringLocalizer;

		private long _userId;

		/// <summary>
		/// SupportsGet binds "pager" from the query string on GET; a missing or non-numeric value
		/// leaves it at 0.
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
		public DataTable dtbAnnouncement;

		public string strMessage;

		public indexModel(IStringLocalizer<indexModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}

		public void OnGet()
		{
		}

		public string GetAnnouncementStatus(string strBeginDate, string strEndDate)
		{
			return null;
		}

		public string GetCount(string readers)
		{
			return null;
		}

		public string GetUserNames(string userIds)
		{
			return null;
		}

		public string GetDeptNames(string deptIds)
		{
			return null;
		}

		public string DisplayAttachment(string attachmentId)
		{
			return null;
		}
	}
}
