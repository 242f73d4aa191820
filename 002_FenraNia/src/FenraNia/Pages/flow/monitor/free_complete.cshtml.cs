/*
 * Razor page model that shows a flow run and lets the user complete it. GET opens the run with
 * FlowRun.OpenStep, which fills the passed-step view, and reads the run name from that view's
 * first row. POST completes the run, reloads the data through OnGet, and then reports success or
 * failure.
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
    [Authorize]
    [ValidateAntiForgeryToken]
    public class free_completeModel : PageModel
    {
        private readonly IStringLocalizer<free_completeModel> _stringLocalizer;

        public free_completeModel(IStringLocalizer<free_completeModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }
        public string strRunName;
        public DataView dvwPassed;
        public string strMessage;
        public void OnGet()
        {
            // A key returned by OpenStep is localized into the message; a null result clears the
            // message.
            strMessage = FlowRun.OpenStep(longRunId, User.ToTUser(), out dvwPassed) is string strKey ? _stringLocalizer[strKey] : "";
            if (dvwPassed.Count > 0)
                strRunName = Conv.ToStr(dvwPassed[0]["RUN_NAME"]);
        }
        public void OnPost()
        {
            bool isDone = FlowRun.Complete(longRunId, User.GetUserId());
            // The call must come before the final assignment, because OnGet replaces strMessage.
            OnGet();
            strMessage = _stringLocalizer[isDone ? "operation_success" : "execution_failed"];
        }
    }
}
