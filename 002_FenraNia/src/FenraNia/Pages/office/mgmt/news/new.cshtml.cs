/*
 * Creates a news item with optional attachments. OnGet issues a fresh temp-folder GUID for the
 * form. OnPostAsync saves the posted files under that GUID, then adds the news with the checked
 * subject and body, the target type and ids, and the logged-in user and department. Any failure
 * becomes a localised error message instead of an exception.
 */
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
		/// <summary>
		/// The limit is Global.digFileSize multiplied by Global.int1024 twice, so the setting is
		/// scaled into bytes.
		/// </summary>
		public long intMaxFileSize = Global.digFileSize * Global.int1024 * Global.int1024;
		public string strAttachMaxSize = Global.digFileSize.ToString();
		public bool isPost;
		public string strMessage;
		public string strStorageError = Global.strStorageApiError;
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

		public void OnGet()
		{
			// The "N" format gives 32 hex digits with no hyphens. The form posts it back so
			// uploads and the news record share one temp folder.
			strTempGuid = Guid.NewGuid().ToString("N");
		}

		public async Task OnPostAsync()
		{
			// isPost is set before the try block, so the result message shows whether the save
			// succeeds or fails.
			isPost = true;
			strMessage = "";
			try
			{
				TextChecker textChecker = new TextChecker();
				// Attachments must be saved under the GUID before AddNews, which receives the same
				// GUID to find them.
				await FenraNia.Common.SaveAttachmentsFromFormAsync(Request.Form.Files, strTempGuid);
				// The subject is checked with a 200 limit and the body with no practical limit. A
				// null ToUser converts to 0, a non-numeric one throws and is caught below, and a
				// null ToId is sent as "".
				FenraNia.News.AddNews(textChecker.CheckText(strSubject, false, 200, ""), textChecker.CheckText(strNewsContent, true, int.MaxValue, ""), Convert.ToInt32(ToUser), ToId ?? "", strTempGuid, Global.strLoginUserId, Global.strLoginDeptId);
				strMessage = Global.CompriseMessage(_stringLocalizer["Add news successfully."], "");
			}
			catch (Exception ex)
			{
				// Any exception from saving or adding is turned into a message, so the page still
				// renders.
				strMessage = Global.CompriseLoadErrorMessage(_stringLocalizer, ex);
			}
		}
	}
}
