/*
 * Accepts an image from the rich-text editor and answers JSON with either a URL or an error
 * message.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Runtime.CompilerServices;
namespace FenraNia.Pages.office.mgmt.news
{
	/// <summary>
	/// 20971520 bytes is 20 × 1024 × 1024, the cap on the multipart body and on the request.
	/// </summary>
	[RequestFormLimits(MultipartBodyLengthLimit=20971520)]
	[RequestSizeLimit(20971520)]
	[IgnoreAntiforgeryToken]
	[Authorize]
	public class upload_imageModel : PageModel
	{
		private readonly IStringLocalizer<upload_imageModel> _stringLocalizer;
		public upload_imageModel(IStringLocalizer<upload_imageModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}

		/// <summary>
		/// Keeps the editor's image and answers its URL.
		/// </summary>
		public async Task<ActionResult> OnPostAsync(IFormFile upload)
		{
			if (upload == null)
				return new JsonResult(new { uploaded = 0, error = new { message = _stringLocalizer["There is no image."].Value } });
			// A fresh key per call keeps same-named uploads apart.
			string strGuid = Guid.NewGuid().ToString("N");
			// Every file in the form is saved under the key, but the URL names only upload.
			await FenraNia.Common.SaveAttachmentsFromFormAsync(Request.Form.Files, strGuid);
			// Path.GetFileName drops any directory part of the client's name, and EscapeDataString
			// makes it safe inside the URL path.
			return new JsonResult(new { uploaded = 1, fileName = upload.FileName, url = "/" + Global.strFileUploadPath + strGuid + "/" + Uri.EscapeDataString(Path.GetFileName(upload.FileName)) });
		}
	}
}
