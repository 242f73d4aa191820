using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Dynamic;
using Microsoft.VisualBasic.FileIO;
using FenraNia.Code;
using Microsoft.Extensions.Configuration.UserSecrets;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.mgmt.cms.gallery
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
			return null;
		}
    }//End of public class upload_imageModel : PageModel
}//End of namespace FenraNia.Pages.office.mgmt.cms.gallery
