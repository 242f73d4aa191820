using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Net.Http;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.mgmt.cms.regulation
{
    [IgnoreAntiforgeryToken]
    [Authorize]
    [RequestSizeLimit(20971520)]//20MB
    [RequestFormLimits(MultipartBodyLengthLimit = 20971520)]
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
    }
}
