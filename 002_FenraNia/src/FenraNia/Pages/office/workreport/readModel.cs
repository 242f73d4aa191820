/*
 * Marks a received report as read for the logged-in user, then returns to the query page, carrying
 * the list's filters, page number and the opened report's id.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace FenraNia.Pages.office.workreport
{
    [Authorize]
    public class readModel : PageModel
    {
        private readonly Microsoft.Extensions.Localization.IStringLocalizer<readModel> _stringLocalizer;
        public readModel(Microsoft.Extensions.Localization.IStringLocalizer<readModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Bound from the query string; both are 0 when absent.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intReportId { get; set; }
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }

        /* request content */
        /* response content */
        long lngPage, lngReportId;
        public string strReadFlag;
        public string strReportTitle;
        public string strReportType;
        public string strFromName;
        public string strReportTime;
        public string strReportContent;
        public string strAttachment;

        /* get memory */
        public void OnGet()
        {
            //return
            string strSearch, strTypeArg, strReadFlagArg, strToId, strBeginDate, strEndDate;
            strSearch = HttpContext.Request.Query["search"];
            strTypeArg = HttpContext.Request.Query["type"];
            strReadFlagArg = HttpContext.Request.Query["readFlag"];
            strToId = HttpContext.Request.Query["toId"];
            strBeginDate = HttpContext.Request.Query["beginDate"];
            strEndDate = HttpContext.Request.Query["endDate"];

            lngPage = CurrentPage;
            lngReportId = intReportId;
            // Only a row whose recipient is the logged-in user is changed, so opening someone
            // else's report changes nothing; the values go in as @0 and @1 parameters.
            SqlDb.Execute("UPDATE OaSocial SET OaReadFlag = '1' WHERE OaId = @0 AND OaToUser = @1", lngReportId, Global.strLoginUserId);

            // Null query values concatenate as empty text; readArticle tells the query page which
            // report was opened.
            WebHelper.OaRedirect(HttpContext, "/office/workreport/query?search=" + strSearch +
                                                                            "&type=" + strTypeArg +
                                                                            "&readFlag=" + strReadFlagArg +
                                                                            "&toId=" + strToId +
                                                                            "&beginDate=" + strBeginDate +
                                                                            "&endDate=" + strEndDate +
                                                                            "&pager=" + lngPage +
                                                                            "&readArticle=" + lngReportId);
            return;
        }
    }
}
