/*
 * Hands the current step of a flow run to a user named in a free-text field. OnGet opens the step
 * with FlowRun.OpenStep and shows the run name and step id. OnPost entrusts the step to ToId
 * first, then reruns OnGet so the page reflects the change, and writes the result text last.
 */
using FenraNia.Data;
using FenraNia.Flow;
using FenraNia.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;

namespace FenraNia.Pages.flow.monitor
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class free_entrustModel : PageModel
    {
        private readonly IStringLocalizer<free_entrustModel> _stringLocalizer;

        public free_entrustModel(IStringLocalizer<free_entrustModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }
        /// <summary>
        /// Bound only on POST and kept as text, so binding checks nothing numeric.
        /// </summary>
        [BindProperty] public string ToId { get; set; }
        /// <summary>
        /// Fields are not model-bound, so each request must refill them.
        /// </summary>
        public string strRunName;
        public DataView dvwPassed;
        public string strCurrentPrcsId;
        public string strMessage;
        public void OnGet()
        {
            strMessage = FlowRun.OpenStep(longRunId, User.ToTUser(), out dvwPassed) is string strKey ? _stringLocalizer[strKey] : "";
            // With no rows from OpenStep, the run name and step id stay null and the page shows
            // only the message.
            if (dvwPassed.Count > 0)
            {
                strRunName = Conv.ToStr(dvwPassed[0]["RUN_NAME"]);
                strCurrentPrcsId = Conv.ToStr(dvwPassed[0]["FLOW_PRCS"]);
            }
        }
        public void OnPost()
        {
            bool isDone = FlowRun.Entrust(longRunId, User.GetUserId().ToString(), ToId);
            OnGet();
            // Written after OnGet, so it replaces any key message OnGet produced.
            strMessage = _stringLocalizer[isDone ? "operation_success" : "execution_failed"];
        }
    }
}
