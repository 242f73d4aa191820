using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.mgmt.ancmt
{
	[Authorize]
	[ValidateAntiForgeryToken]
	public class readModel : PageModel
	{
		private readonly IStringLocalizer<readModel> _stringLocalizer;

		private long _userId;

		/// <summary>
		/// "id" binds from the query string on GET too; a missing or non-numeric value leaves it at
		/// 0.
		/// </summary>
		[BindProperty(Name="id", SupportsGet = true)]
		public long intAnnouncementId
		{
			get;
			set;
		}

		private string _userName;

		public string strSubject;

		public string strDeptName;

		public string strUserName;

		public string strSendTime;

		public string strViewCount;

		public string strReadCount;

		public string strAnnouncementContent;

		public string strAttachment;

		/// <summary>
		/// Bound only on POST, from the comment form.
		/// </summary>
		[BindProperty]
		public string strContent
		{
			get;
			set;
		}

		public long TotalItems;
		public DataTable dtbAnnouncementComment;

		public string strMessage;

		public readModel(IStringLocalizer<readModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}

		public void OnGet()
		{
		}

		/// <summary>
		/// Named handler, chosen by handler=DeleteReply in the request.
		/// </summary>
		public void OnGetDeleteReply()
		{
		}

		public void OnPost()
		{
		}

		public string GetCount(string readers)
		{
			return null;
		}
	}
}
