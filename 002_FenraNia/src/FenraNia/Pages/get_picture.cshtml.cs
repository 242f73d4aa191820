using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.StaticFiles;
using FenraNia.Storage;

namespace FenraNia.Pages
{
    /// <summary>
    /// A picture that the gallery's thumbnails name (office/mgmt/cms/gallery index): action "attachment", id the number
    /// that the thumbnail writes for a file of album "album", ~((file id - album id) &amp; 0x7FFFFFFF).
    /// </summary>
    [Authorize]
    public class get_pictureModel : PageModel
    {
        public IActionResult OnGet(string action, string value, long id, long album)
        {
            System.Data.DataTable dtb = SqlDb.Query(@"SELECT CmsAttachmentId, Attachments FROM cmsAttachment
                WHERE @0 = 'attachment' AND Attachments LIKE '%/%' AND -CAST((CmsAttachmentId - CmsPostId) & 2147483647 AS SIGNED) - 1 = @1 AND CmsPostId = @2", action, id, album);
            return Picture(this, dtb);
        }

        /// <summary>The file of the first row (CmsAttachmentId, Attachments), or NotFound.</summary>
        public static IActionResult Picture(PageModel page, System.Data.DataTable dtb)
        {
            if (dtb.Rows.Count == 0)
                return page.NotFound();
            string strPath = clsAttachmentService.GetPath(Convert.ToInt64(dtb.Rows[0]["CmsAttachmentId"]), dtb.Rows[0]["Attachments"].ToString());
            if (!System.IO.File.Exists(strPath))
                return page.NotFound();
            if (!new FileExtensionContentTypeProvider().TryGetContentType(strPath, out string strContentType))
                strContentType = "application/octet-stream";
            return page.PhysicalFile(strPath, strContentType);
        }
    }
}
