/*
 * Lets a signed-in user hand the current step of a flow run to another user. OnGet opens the step
 * through FlowRun.OpenStep, which also returns the step's rows. It then fills the run and step
 * labels and the list of candidate users, and shows the submit button only when OpenStep gave no
 * message key. OnPost performs the entrust first and then reruns OnGet, so the page shows the run
 * after the change. Last, it overwrites the message with a success or failure text.
 */
using FenraNia.Data;
using FenraNia.Flow;
using FenraNia.Grant;
using FenraNia.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using System.Collections.Generic;

namespace FenraNia.Pages.flow.monitor
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class fixup_entrustModel : PageModel
    {
        private readonly IStringLocalizer<fixup_entrustModel> _stringLocalizer;

        public fixup_entrustModel(IStringLocalizer<fixup_entrustModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        /// <summary>
        /// Bound on GET and POST alike. A missing or non-numeric run_id leaves it 0.
        /// </summary>
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }
        /// <summary>
        /// Bound only on POST, so on GET these stay null until the page fills them.
        /// </summary>
        [BindProperty] public List<SelectListItem> listToUserId { get; set; }
        [BindProperty] public string strToUserId { get; set; }
        /// <summary>
        /// Fields are not model-bound, so each request must refill them.
        /// </summary>
        public string strRunName;
        public DataView dvwPassed;
        public string strLitUser;
        public string strCurrentPrcsId;
        public string strCurrentPrcsName;
        public bool isbtnSubmitVisible;
        public string strMessage;
        public void OnGet()
        {
            listToUserId = TDeptUserMent.GetUsers(User, 0, 0).GetSelectListItem(CodeTable.fields.CODE_NO, CodeTable.fields.CODE_NAME);
            // Only a string result from OpenStep is treated as a localizer key; any other result
            // leaves the message empty, and an empty message is what later makes the submit button
            // visible.
            strMessage = FlowRun.OpenStep(longRunId, User.ToTUser(), out dvwPassed) is string strKey ? _stringLocalizer[strKey] : "";
            // dvwPassed is read right after OpenStep; with zero rows the run name, step id, step
            // name and user label keep their null defaults.
            if (dvwPassed.Count > 0)
            {
                strRunName = Conv.ToStr(dvwPassed[0][TFlowRunPrcsService.fields.RUN_NAME]);
                strCurrentPrcsId = Conv.ToStr(dvwPassed[0][TFlowRunPrcsService.fields.FLOW_PRCS]);
                strCurrentPrcsName = Conv.ToStr(dvwPassed[0][TFlowRunPrcsService.fields.PRCS_NAME]);
                strLitUser = global::FenraNia.User.GetUserName(User.GetUserId().ToString(), "");
            }
            isbtnSubmitVisible = strMessage == "";
        }
        public void OnPost()
        {
            bool isDone = FlowRun.Entrust(longRunId, User.GetUserId().ToString(), strToUserId);
            OnGet();
            // Set after OnGet, so this outcome text replaces any key message OnGet wrote, while
            // the button visibility OnGet computed stays as it was.
            strMessage = _stringLocalizer[isDone ? "operation_success" : "execution_failed"];
        }
    }
}
