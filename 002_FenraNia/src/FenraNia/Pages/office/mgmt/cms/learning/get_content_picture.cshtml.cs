using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace FenraNia.Pages.office.mgmt.cms.learning
{
    /// <summary>A picture of a learning post's text (upload_image's URL): action "attachment", attid the file's id.</summary>
    [Authorize]
    public class get_content_pictureModel : PageModel
    {
        public IActionResult OnGet(string action, long attid)
        {
            return get_pictureModel.Picture(this, SqlDb.Query("SELECT CmsAttachmentId, Attachments FROM cmsAttachment WHERE @0 = 'attachment' AND CmsAttachmentId = @1 AND Attachments LIKE '%/%'", action, attid));
        }
    }
}
