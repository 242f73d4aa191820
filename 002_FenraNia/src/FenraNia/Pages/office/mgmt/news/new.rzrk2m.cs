using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using System.Runtime.CompilerServices;
using System.Web;
namespace FenraNia.Pages.office.mgmt.news
{
	/// <summary>
	/// A post without a valid anti-forgery token is rejected.
	/// </summary>
	[ValidateAntiForgeryToken]
	[Authorize]
	public class newModel : PageModel
	{
		private readonly IStringLocalizer<newModel> _stringLocalizer;
		public long intMaxFileSize;
		public string strAttachMaxSize;
		public bool isPost;
		public string strMessage;
		public string strStorageError;
		public newModel(IStringLocalizer<newModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}
		/// <summary>
		/// These fields bind only on POST and are null on the first GET.
		/// </summary>
		[BindProperty]
		public string ToId { get; set; }
		[BindProperty]
		public string ToUser { get; set; }
		[BindProperty]
		public string strSubject { get; set; }
		[BindProperty]
		public string strNewsContent { get; set; }
		[BindProperty]
		public string strTempGuid { get; set; }
	}
}
