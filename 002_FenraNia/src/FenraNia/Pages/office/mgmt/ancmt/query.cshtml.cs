using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.mgmt.ancmt
{
	[Authorize]
	[ValidateAntiForgeryToken]
	public class queryModel : PageModel
	{
		private readonly IStringLocalizer<queryModel> _stringLocalizer;

		private string _userId;

		/// <summary>
		/// Bound only on POST; OnGet always sees null.
		/// </summary>
		[BindProperty]
		public string strSubject
		{
			get;
			set;
		}

		private string _deptId;

		/// <summary>
		/// Both times bind as raw strings, so binding accepts any text and no date format is
		/// enforced.
		/// </summary>
		[BindProperty]
		public string strBeginTime
		{
			get;
			set;
		}

		[BindProperty]
		public string strEndTime
		{
			get;
			set;
		}

		/// <summary>
		/// Public fields are not bound from the request.
		/// </summary>
		public bool isPost;
		private string _userName;
		public long TotalItems;
		public DataTable dtbAnnouncement;
		public string strMessage;

		public queryModel(IStringLocalizer<queryModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}

		public void OnGet()
		{
		}

		public void OnPost()
		{
		}

		public string GetCount(string readers)
		{
			return null;
		}

		public string GetNew(string readers)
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
