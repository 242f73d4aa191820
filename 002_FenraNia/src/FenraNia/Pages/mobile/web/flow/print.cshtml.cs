using FenraNia.Base;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using System.Net.Http.Json;
using System.Web;
using Microsoft.Extensions.Configuration;

namespace FenraNia.Pages.mobile.web.flow
{
    /// <summary>
    /// Requires sign-in; the run id is the only value bound from the request.
    /// </summary>
    [Authorize]
    public class printModel : PageModel
    {
        private long longUserId;
        private readonly IStringLocalizer<printModel> _stringLocalizer;
        private readonly IHttpClientFactory _httpClientFactory;

        /// <summary>
        /// Clients come from IHttpClientFactory, which pools handlers instead of creating a new
        /// HttpClient for each request.
        /// </summary>
        public printModel(IHttpClientFactory httpClientFactory, IStringLocalizer<printModel> stringLocalizer)
        {
            _httpClientFactory = httpClientFactory;
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Run id comes from the "id" query value on GET; without it the value stays 0.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long longRunId { get; set; }
        public string strRunName;
        public string strRunTime;
        public string strDocxPdfPrint;
        public string strPrintHtml;
        public string strPrintPreload;

        public string strMenu;
        public string strMessage;

        public void OnGet()
        {
        }

        /// <summary>
        /// This helper and the other public ones below it can be called from the page view through
        /// Model.
        /// </summary>
        public string FlowDiagramView(long runId)
        {
            return null;
        }
        public string GetPrcsDetail(DataTable dtbRunPrcs, int prcsId, string longDateTimePattern)
        {
            return null;
        }
        public string AttachmentView(string publicAttachmentId)
        {
            return null;
        }
        public string CommentView(long runId)
        {
            return null;
        }
        private string TimeSpanFormat(TimeSpan span)
        {
            return null;
        }
        private string TagFormCulture(string culture)
        {
            return null;
        }
    }
}
