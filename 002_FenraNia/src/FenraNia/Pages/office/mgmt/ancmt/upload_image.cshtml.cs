/*
 * Receives an uploaded image, accepting a body of up to 20,971,520 bytes (20 MiB), and returns as
 * HTML the text that UploadEditorImage builds from the request.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.mgmt.ancmt
{
	[Authorize]
	[IgnoreAntiforgeryToken]
	[RequestFormLimits(MultipartBodyLengthLimit = 20971520)]
	[RequestSizeLimit(20971520)]
	public class upload_imageModel : PageModel
	{
		private readonly IStringLocalizer<upload_imageModel> _stringLocalizer;

		public upload_imageModel(IStringLocalizer<upload_imageModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}

		public ActionResult OnPost(IFormFile upload)
		{
			return Content(FenraNia.Common.UploadEditorImage(Request), "text/html");
		}
	}
}
