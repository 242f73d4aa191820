/*
 * Handles the editor's image upload. It rejects requests that lack a session user or a file, and
 * files over the configured kilobyte limit, then writes the upload into a fresh GUID folder under
 * cms/ and returns JSON.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Net.Http;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.mgmt.cms.regulation
{
    /// <summary>
    /// Antiforgery validation is skipped for this handler, and both the request and the multipart
    /// body are capped at 20971520 bytes (20 × 1024 × 1024).
    /// </summary>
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

        /// <summary>The editor's image, kept in a temp folder of the user's own: answers its name and URL.</summary>
        public ActionResult OnPost(IFormFile upload)
        {
            string strUserId = (HttpContext.Session.GetString("UserId") ?? "");
            AppSettings appSettings = new AppSettings();
            if (strUserId == "" || upload == null)
            {
                return StatusCode(500, new { error = new { message = _stringLocalizer["参数不完整"].Value } });
            }
            // The per-file limit is intMaxFileSizeKB kilobytes and excludes the limit itself: with
            // a limit of 500, a file of 512000 bytes or more is refused.
            if (upload.Length >= appSettings.intMaxFileSizeKB * 1024)
            {
                return StatusCode(500, new { error = new { message = (_stringLocalizer["上传文件失败，限制最大上传文件为"] + appSettings.intMaxFileSizeKB + "KB！") } });
            }
            FileService fileService = new FileService(appSettings);
            string strFolder = "cms/" + Guid.NewGuid();
            // The file is named after the current time to the second plus the lowercased original
            // extension, as in cms/{guid}/{timestamp}.png; the new GUID folder keeps two uploads
            // in the same second apart.
            string strFile = strFolder + "/" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(upload.FileName).ToLower();
            Directory.CreateDirectory(fileService.GetTempPath(strUserId, strFolder));
            using (FileStream fileStream = new FileStream(fileService.GetTempPath(strUserId, strFile), FileMode.Create))
            {
                upload.CopyTo(fileStream);
            }
            return new JsonResult(new { fileName = upload.FileName, url = fileService.GetTempUrl(strUserId, strFile) });
        }
    }
}
