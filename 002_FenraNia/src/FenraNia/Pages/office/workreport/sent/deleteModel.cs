/*
 * Handles deletion from the sender's side: it sets OaDeleteFromFlag on the report instead of
 * removing the row, then returns to the sent list at the same page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace FenraNia.Pages.office.workreport.sent
{
    [Authorize]
    public class deleteModel : PageModel
    {
        private readonly Microsoft.Extensions.Localization.IStringLocalizer<deleteModel> _stringLocalizer;
        public deleteModel(Microsoft.Extensions.Localization.IStringLocalizer<deleteModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intReportId { get; set; }
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }

        /* request content */
        /* response content */
        long lngReportId, lngPage;

        /* get memory */
        public void OnPost()
        {
            lngReportId = intReportId;
            lngPage = CurrentPage;
            // The WHERE clause limits the change to reports the logged-in user sent; for any other
            // id no row changes and the redirect still happens.
            SqlDb.Execute("UPDATE OaSocial SET OaDeleteFromFlag = '1' WHERE OaId = @0 AND OaFromUser = @1", lngReportId, Global.strLoginUserId);
            WebHelper.OaRedirect(HttpContext, "/office/workreport/sent?id=" + lngReportId + 
                                                                "&pager=" + lngPage);
            return;
        }
    }
}
