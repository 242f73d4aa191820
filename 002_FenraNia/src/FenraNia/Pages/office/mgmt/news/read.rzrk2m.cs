using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using System.Runtime.CompilerServices;
namespace FenraNia.Pages.office.mgmt.news
{
	[ValidateAntiForgeryToken]
	[Authorize]
	public class readModel : PageModel
	{
		private readonly IStringLocalizer<readModel> _stringLocalizer;
		public string strSubject;
		public string strDeptName;
		public string strUserName;
		public string strSendTime;
		public string strViewCount;
		public string strNewsContent;
		public string strAttachment;
		public long TotalItems;
		public System.Data.DataTable dtbNewsComment;
		public string strMessage;
		public readModel(IStringLocalizer<readModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}
		/// <summary>
		/// The id is bound on GET, so a plain link opens the item. A missing id gives 0.
		/// </summary>
		[BindProperty(Name="id", SupportsGet=true)]
		public long intNewsId { get; set; }
		/// <summary>
		/// This field binds on POST only.
		/// </summary>
		[BindProperty]
		public string strContent { get; set; }
	}
}
