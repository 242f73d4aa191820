/*
 * Mobile page for finishing a free-process run. GET and POST each set the flow menu and then hand
 * the request to flow.monitor's free_completeModel through MyBase.Desktop, with this page as the
 * argument. Only run_id is bound, from the query on GET and from the form on POST. strRunName,
 * dvwPassed and strMessage are public fields that the markup reads.
 */
using System.Data;
using System.Data.Common;
using FenraNia.Code;
using FenraNia.Base;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Authorization;

namespace FenraNia.Pages.mobile.web.flow.list
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class free_completeModel : PageModel
    {
        private readonly IStringLocalizer<free_completeModel> _stringLocalizer;
        private long longFlowId;

        public free_completeModel(IStringLocalizer<free_completeModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }

        public string strRunName;
        public DataView dvwPassed;

        public string strMenu;

        public string strMessage;

        /// <summary>
        /// The menu is set before the delegated handler runs, so it is present even when that
        /// handler returns early.
        /// </summary>
        public void OnGet()
        {
            strMenu = MyBase.FlowMenu;
            MyBase.Desktop<FenraNia.Pages.flow.monitor.free_completeModel>(this, desktop => desktop.OnGet());
        }

        public void OnPost()
        {
            strMenu = MyBase.FlowMenu;
            MyBase.Desktop<FenraNia.Pages.flow.monitor.free_completeModel>(this, desktop => desktop.OnPost());
        }

    }
}
