/*
 * Prepares the list of users who can handle a flow run at a chosen next step. OnGet opens the run,
 * then reads the caller's current step for it. If there is one, the flow id, the target step
 * prcs_to and the caller's department select the candidate users. The department list, the
 * comma-joined user ids and the page title are all built from those candidate rows and from the
 * flow's next steps.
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
    public class fixup_user_selectModel : PageModel
    {
        private readonly IStringLocalizer<fixup_user_selectModel> _stringLocalizer;

        public fixup_user_selectModel(IStringLocalizer<fixup_user_selectModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }
        [BindProperty(Name = "prcs_to", SupportsGet = true)]
        public int intPrcsTo { get; set; }
        public string strMessage { get; set; }
        public DataView dvwDept;
        public DataView dvwUser;
        public int intCurrentDeptId;
        public string strUserList;
        public string strTitle;
        public void OnGet()
        {
            strMessage = FlowRun.OpenStep(longRunId, User.ToTUser(), out _) is string strKey ? _stringLocalizer[strKey] : "";
            DataView dvStep = FlowRun.CurrentStep(longRunId, User.GetUserId());
            // When the caller has no current step on this run, the user and department views stay
            // null and the title stays unset.
            if (dvStep.Count == 0)
                return;
            intCurrentDeptId = User.GetDeptId();
            dvwUser = FlowRun.StepUsers(Conv.ToInt(dvStep[0]["FLOW_ID"]), intPrcsTo, intCurrentDeptId);
            // Keeps the distinct DEPT_ID and DEPT_NAME pairs, so three users spread over two
            // departments give two rows.
            dvwDept = dvwUser.ToTable(true, "DEPT_ID", "DEPT_NAME").DefaultView;
            // Users with ids 5 and 9 produce "5,9".
            strUserList = string.Join(",", dvwUser.Cast<DataRowView>().Select(row => row["USER_ID"]));
            // Takes the name of the next step whose PRCS_ID equals prcs_to; if no next step
            // matches, the title is null.
            strTitle = FlowRun.NextSteps(Conv.ToInt(dvStep[0]["FLOW_ID"]), Conv.ToInt(dvStep[0]["FLOW_PRCS"])).Cast<DataRowView>()
                .Where(row => Conv.ToInt(row["PRCS_ID"]) == intPrcsTo).Select(row => Conv.ToStr(row["PRCS_NAME"])).FirstOrDefault();
        }
    }
}
