using System.Data;
using FenraNia.Base;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Configuration;
using System.Web;

namespace FenraNia.Pages.mobile.web.flow
{
    /// <summary>
    /// Requires sign-in; the run id is the only value bound from the request.
    /// </summary>
    [Authorize]
    public class diagramModel : PageModel
    {
        private readonly IStringLocalizer<diagramModel> _stringLocalizer;
        private long longUserId;

        public diagramModel(IStringLocalizer<diagramModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        /// <summary>
        /// Run id comes from the "id" query value on GET; without it the value stays 0.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long longRunId { get; set; }
        public string strRunName;
        public string strDiagram;

        public string strMenu;
        public string strMessage;

        public void OnGet()
        {
        }
        private string FlowDiagramView(long runId)
        {
            return null;
        }
        /// <summary>
        /// Being public, this helper can be called from the page view through Model.
        /// </summary>
        public string GetPrcsDetail(DataTable dtbRunPrcs, int prcsId, string longDateTimePattern)
        {
            return null;
        }
        private string TimeSpanFormat(TimeSpan span)
        {
            return null;
        }
    }
}
