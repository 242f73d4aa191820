/*
 * Moves a flow run from its current step to a chosen next step and lets the user pick who handles
 * it. OnGet loads the user's current step and lists the steps that may follow it. It picks the one
 * named by prcs_to, or else the first, and lists that step's users, preselecting the first when
 * TOP_DEFAULT is 1. OnPost reruns OnGet to rebuild intPrcsTo from the posted prcs_to, forwards
 * only when a next step exists, and runs OnGet again to show the run as it now stands.
 */
using FenraNia.Data;
using FenraNia.Flow;
using FenraNia.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Collections.Generic;
using System.Data;

namespace FenraNia.Pages.flow.monitor
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class fixup_forwardModel : PageModel
    {
        private readonly IStringLocalizer<fixup_forwardModel> _stringLocalizer;

        public fixup_forwardModel(IStringLocalizer<fixup_forwardModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }
        /// <summary>
        /// The same prcs_to key is bound here as text and as an int on the user-select page.
        /// </summary>
        [BindProperty(Name = "prcs_to", SupportsGet = true)]
        public string strPrcsTo { get; set; }
        /// <summary>
        /// Bound only on POST, unlike prcs_to, so it cannot be preset from the query string.
        /// </summary>
        [BindProperty] public string strRealPrcsTo { get; set; }
        [BindProperty] public List<SelectListItem> listFlowPrcs { get; set; }
        /// <summary>
        /// Bound only on POST. A post without this field keeps the default true, as do the three
        /// notification flags below.
        /// </summary>
        [BindProperty] public bool isFirstGetDoIt { get; set; } = true;
        [BindProperty] public string strToUserId { get; set; }
        [BindProperty] public string strHostUserId { get; set; }
        [BindProperty] public List<SelectListItem> listHostUserId { get; set; }
        [BindProperty] public string strPrcsUserId { get; set; }
        [BindProperty] public string strPrcsUserName { get; set; }
        [BindProperty] public bool isNotification { get; set; } = true;
        [BindProperty] public bool isWorkflowNoticeCreateUser { get; set; } = true;
        [BindProperty] public bool isWorkflowNoticeAllUser { get; set; } = true;
        /// <summary>
        /// Not model-bound. These fields hold state the page computes for rendering, and it is lost
        /// between requests.
        /// </summary>
        public int intPrcsTo;
        public int intUserFilter;
        public int intAutoType;
        public int intUserLock;
        public bool isTopDefault;
        public DataView dvwPassed;
        public string strCurrentPrcsId;
        public string strCurrentPrcsName;
        public string strCurrentUserName;
        public string strSelectFlowPrcs;
        public string strRunName;
        public string strUserPrompt;
        public bool isUserVisible;
        public string strPrcsMessage;
        public bool isNotificationVisible;
        public string strLitButton;
        public string strScript;
        public string strMessage { get; set; }
        public void OnGet()
        {
            // A message key from OpenStep does not stop the load; the current step below is still
            // read and the labels are still filled.
            strMessage = FlowRun.OpenStep(longRunId, User.ToTUser(), out dvwPassed) is string strKey ? _stringLocalizer[strKey] : "";
            DataView dvStep = FlowRun.CurrentStep(longRunId, User.GetUserId());
            // No current step for this user leaves every label null and intPrcsTo at 0, which
            // makes OnPost skip the forward.
            if (dvStep.Count == 0)
                return;
            strRunName = Conv.ToStr(dvStep[0]["RUN_NAME"]);
            strCurrentPrcsId = Conv.ToStr(dvStep[0]["FLOW_PRCS"]);
            strCurrentPrcsName = Conv.ToStr(dvStep[0]["PRCS_NAME"]);
            strCurrentUserName = global::FenraNia.User.GetUserName(User.GetUserId().ToString(), "");
            DataView dvNext = FlowRun.NextSteps(Conv.ToInt(dvStep[0]["FLOW_ID"]), Conv.ToInt(strCurrentPrcsId));
            listFlowPrcs = dvNext.GetSelectListItem("PRCS_ID", "PRCS_NAME");
            // A prcs_to that matches no next step falls back to the first next step, and with no
            // next steps rowNext is null. Example: with next steps 3 and 5, prcs_to 5 picks 5,
            // while prcs_to 9 picks 3.
            DataRowView rowNext = dvNext.Cast<DataRowView>().FirstOrDefault(row => Conv.ToStr(row["PRCS_ID"]) == strPrcsTo) ?? (dvNext.Count > 0 ? dvNext[0] : null);
            if (rowNext == null)
            {
                strPrcsMessage = _stringLocalizer["this_is_the_last_step"];
                return;
            }
            intPrcsTo = Conv.ToInt(rowNext["PRCS_ID"]);
            strSelectFlowPrcs = Conv.ToStr(rowNext["PRCS_NAME"]);
            // Only a TOP_DEFAULT that Conv.ToInt turns into 1 sets isTopDefault; any other value
            // leaves the user list without a preselection.
            isTopDefault = Conv.ToInt(rowNext["TOP_DEFAULT"]) == 1;
            // Candidates are narrowed by the signed-in user's department as well as by the flow
            // and the chosen step.
            DataView dvUser = FlowRun.StepUsers(Conv.ToInt(dvStep[0]["FLOW_ID"]), intPrcsTo, User.GetDeptId());
            listHostUserId = dvUser.GetSelectListItem("USER_ID", "USER_NAME");
            if (isTopDefault && dvUser.Count > 0)
            {
                strPrcsUserId = Conv.ToStr(dvUser[0]["USER_ID"]);
            }
        }
        public void OnPost()
        {
            OnGet();
            // The && short-circuits: when intPrcsTo is 0, because there is no current step or the
            // current one is the last, Forward is never called and the page reports failure.
            bool isDone = intPrcsTo > 0
                && FlowRun.Forward(longRunId, User.GetUserId(), intPrcsTo, strToUserId, strHostUserId, isNotification, isWorkflowNoticeCreateUser, isWorkflowNoticeAllUser, _stringLocalizer["forwarded"]);
            // The second OnGet reloads the step after Forward has moved the run; without it the
            // page would show the state from before the forward.
            OnGet();
            strMessage = _stringLocalizer[isDone ? "operation_success" : "execution_failed"];
        }
    }
}
