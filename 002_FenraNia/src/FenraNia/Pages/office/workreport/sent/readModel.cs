/*
 * Opening a sent report only redirects to the sent list with read set to its id. That list then
 * redirects on to the query page's sent box, so no read flag is changed for sent items.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace FenraNia.Pages.office.workreport.sent
{
    [Authorize]
    public class readModel : PageModel
    {
        private readonly Microsoft.Extensions.Localization.IStringLocalizer<readModel> _stringLocalizer;
        public readModel(Microsoft.Extensions.Localization.IStringLocalizer<readModel> stringLocalizer)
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
        public string strReadFlag;
        public string strReportTitle;
        public string strReportType;
        public string strToName;
        public string strFromName;
        public string strReportTime;
        public string strReportContent;
        public string strAttachment;
        

        /* get memory */
        public void OnGet()
        {
            //return
            lngReportId = intReportId;
            lngPage = CurrentPage;

            // The page number is 0 when absent; the sent list raises it to 1 before its own
            // redirect.
            WebHelper.OaRedirect(HttpContext, "/office/workreport/sent?read=" + lngReportId +
                                                                "&pager=" + lngPage);

            return;
        }
    }
}
