/*
 * Receives image uploads from the meeting editor and returns whatever Common.UploadEditorImage
 * produces from the whole request, sent as text/html.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace FenraNia.Pages.office.mgmt.meeting.mgmt
{
    /// <summary>
    /// The multipart body and the whole request are both capped at 20971520 bytes, so larger
    /// uploads are rejected before the handler runs.
    /// </summary>
    [RequestFormLimits(MultipartBodyLengthLimit = 20971520)] // 20MB
    [RequestSizeLimit(20971520)]
    [IgnoreAntiforgeryToken]
    [Authorize]
    public class upload_imageModel : PageModel
    {
        //宣告多國語系
        private readonly IStringLocalizer<upload_imageModel> _stringLocalizer;

        public upload_imageModel(IStringLocalizer<upload_imageModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public ActionResult OnPost(IFormFile upload)
        {
            // The full Request is passed on, so the helper reads the files itself rather than
            // using the bound parameter.
            return Content(FenraNia.Common.UploadEditorImage(Request), "text/html");
        }
    }
}
