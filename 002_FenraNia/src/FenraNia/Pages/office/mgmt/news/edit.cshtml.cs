/*
 * Loads one news item into an edit form and saves the edited version back. OnGet reads the
 * subject, content, readers, type and attachment key for the id in the query. OnPostAsync stores
 * uploaded files under that key, then updates the item with checked text. Either handler turns any
 * exception into a localized message, and the page still renders.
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
	[ValidateAntiForgeryToken]
	[Authorize]
	public class editModel : PageModel
	{
		private readonly IStringLocalizer<editModel> _stringLocalizer;
		public string strAttach;
		/// <summary>
		/// Upload limit in bytes is the configured count times 1024 twice, so a count of 10 gives
		/// 10,485,760.
		/// </summary>
		public long intMaxFileSize = Global.digFileSize * Global.int1024 * Global.int1024;
		public string strAttachMaxSize = Global.digFileSize.ToString();
		public bool isPost;
		public string strMessage;
		public string strStorageError = Global.strStorageApiError;
		public editModel(IStringLocalizer<editModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}
		[BindProperty(Name="id", SupportsGet=true)]
		public long intNewsId { get; set; }
		[BindProperty(Name="pager", SupportsGet=true)]
		public long intPage { get; set; }
		[BindProperty]
		public string ToId { get; set; }
		[BindProperty]
		public string ToName { get; set; }
		[BindProperty]
		public string ToUser { get; set; }
		[BindProperty]
		public string ToUserName { get; set; }
		[BindProperty]
		public string strSubject { get; set; }
		[BindProperty]
		public string strNewsContent { get; set; }
		[BindProperty]
		public string strNewsContentRichtext { get; set; }
		[BindProperty]
		public string strTempGuid { get; set; }

		public void OnGet()
		{
			strMessage = "";
			try
			{
				strSubject = FenraNia.News.GetNewsSubject(intNewsId);
				strNewsContent = FenraNia.News.GetNewsContent(intNewsId);
				ToId = FenraNia.News.GetNewsReaders(intNewsId);
				ToUser = FenraNia.News.GetNewsType(intNewsId).ToString();
				// strTempGuid is a bound property, so the attachment key loaded here comes back on
				// post and the save uses the same key.
				strTempGuid = FenraNia.News.GetNewsAttachment(intNewsId);
				strAttach = FenraNia.Common.DisplayAttachment(strTempGuid);
			}
			catch (Exception ex)
			{
				strMessage = Global.CompriseLoadErrorMessage(_stringLocalizer, ex);
			}
		}

		public async Task OnPostAsync()
		{
			// Set before the try so it stays true even when the save fails.
			isPost = true;
			strMessage = "";
			try
			{
				TextChecker textChecker = new TextChecker();
				// Files are stored before the update, so the attachment list rebuilt after it
				// includes them.
				await FenraNia.Common.SaveAttachmentsFromFormAsync(Request.Form.Files, strTempGuid);
				// The subject is capped at 200 by the checker. A non-numeric ToUser makes
				// Convert.ToInt32 throw, and the catch reports it. A missing reader list is stored
				// as an empty string.
				FenraNia.News.UpdateNews(intNewsId, textChecker.CheckText(strSubject, false, 200, ""), textChecker.CheckText(strNewsContent, true, int.MaxValue, ""), Convert.ToInt32(ToUser), ToId ?? "", strTempGuid);
				strAttach = FenraNia.Common.DisplayAttachment(strTempGuid);
				strMessage = Global.CompriseMessage(_stringLocalizer["Save news successfully."], "");
			}
			catch (Exception ex)
			{
				strMessage = Global.CompriseLoadErrorMessage(_stringLocalizer, ex);
			}
		}
	}
}
