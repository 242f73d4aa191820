/*
 * Razor page model that shows a flow run and lets the signed-in user complete it. GET opens the
 * run through FlowRun.OpenStep, which also fills the passed-step view; the run name comes from
 * that view's first row. POST calls FlowRun.Complete, reloads the page data through OnGet, and
 * then sets a success or failure message.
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
    public class fixup_completeModel : PageModel
    {
        private readonly IStringLocalizer<fixup_completeModel> _stringLocalizer;

        public fixup_completeModel(IStringLocalizer<fixup_completeModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }
        public string strRunName;
        public DataView dvwPassed;
        public string strMessage { get; set; }
        public void OnGet()
        {
            // When OpenStep returns a string, it is used as a localizer key for the message; a
            // null result leaves the message empty.
            strMessage = FlowRun.OpenStep(longRunId, User.ToTUser(), out dvwPassed) is string strKey ? _stringLocalizer[strKey] : "";
            if (dvwPassed.Count > 0)
                strRunName = Conv.ToStr(dvwPassed[0]["RUN_NAME"]);
        }
        public void OnPost()
        {
            bool isDone = FlowRun.Complete(longRunId, User.GetUserId());
            // OnGet runs before the result message is set because OnGet overwrites strMessage
            // itself; in the other order, the completion result would be lost.
            OnGet();
            strMessage = _stringLocalizer[isDone ? "operation_success" : "execution_failed"];
        }
    }
}
