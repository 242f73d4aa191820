/*
 * Deletes one regulation CMS post on POST, then sends the browser back to the list page it came
 * from.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Brasator.FenraNia.Office;

namespace FenraNia.Pages.office.mgmt.cms.regulation
{
    [Authorize]
    public class deleteModel : PageModel
    {
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; }

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage { get; set; }

        public void OnPost()
        {
            CmsPostManage cmsPostManage = new CmsPostManage(ConnectionSecret.Decrypt("iiduKiiiiiidK"), 3);
            // The post id is cast to int. The session user id (empty if absent) and the manage
            // flag go with it, so CmsPostManage gets the caller's rights. The redirect keeps the
            // list page number.
            cmsPostManage.DeleteCmsPost(ConnectionSecret.Decrypt("iiduKiiiiiidK"), (int)intPostId, "", HttpContext.Session.GetString("UserId") ?? "", HttpContext.Session.GetString("IsPostCmsManage") == "True");
            Response.Redirect("index?pager=" + intPage);
        }
    }
}
