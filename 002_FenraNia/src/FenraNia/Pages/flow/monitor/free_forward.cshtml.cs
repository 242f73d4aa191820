/*
 * Moves a flow run from its current step to the step whose number is one higher and hands it to
 * the single user in ToId. OnGet loads the user's current step and derives the next step number.
 * OnPost reruns OnGet to get that number, forwards with all notifications off, and runs OnGet
 * again so the page shows the new state.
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
    public class free_forwardModel : PageModel
    {
        private readonly IStringLocalizer<free_forwardModel> _stringLocalizer;

        public free_forwardModel(IStringLocalizer<free_forwardModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }
        /// <summary>
        /// Bound only on POST and kept as text. An empty form field binds as null, not as an error.
        /// </summary>
        [BindProperty] public string ToId { get; set; }
        /// <summary>
        /// Fields are not model-bound, so each request must reload them for the view.
        /// </summary>
        public string strRunName;
        public DataView dvwPassed;
        public string strCurrentPrcsId;
        public string strCurrentUserName;
        public string strNextPrcsId;
        public string strMessage;
        public void OnGet()
        {
            strMessage = FlowRun.OpenStep(longRunId, User.ToTUser(), out dvwPassed) is string strKey ? _stringLocalizer[strKey] : "";
            DataView dvStep = FlowRun.CurrentStep(longRunId, User.GetUserId());
            if (dvStep.Count > 0)
            {
                strRunName = Conv.ToStr(dvStep[0]["RUN_NAME"]);
                strCurrentPrcsId = Conv.ToStr(dvStep[0]["FLOW_PRCS"]);
                // The next step is plain arithmetic, not a lookup: FLOW_PRCS 4 gives "5", whether
                // or not a step 5 exists in the flow.
                strNextPrcsId = (Conv.ToInt(dvStep[0]["FLOW_PRCS"]) + 1).ToString();
                strCurrentUserName = global::FenraNia.User.GetUserName(User.GetUserId().ToString(), "");
            }
        }
        public void OnPost()
        {
            OnGet();
            // ToId is passed twice, as the receiving user and as the host user, and the three
            // notification flags are fixed to false.
            bool isDone = FlowRun.Forward(longRunId, User.GetUserId(), Conv.ToInt(strNextPrcsId), ToId, ToId, false, false, false, _stringLocalizer["forwarded"]);
            OnGet();
            strMessage = _stringLocalizer[isDone ? "operation_success" : "execution_failed"];
        }
    }
}
