/*
 * Hands a run over to another user. OnGet fills listToUserId with users, with "all users" (value
 * "0") first, and calls FlowRun.CheckFlowRun to decide whether the run may be delegated. Only a
 * run that exists, is in state 0, passes the draft-step and free-step checks and has a passed-step
 * row for this user gets the submit button and its current step filled in. OnPost calls
 * FlowRun.Entrust with the run, the current user and the chosen strToUserId, and reports the
 * boolean result.
 */
using System.Data;
using FenraNia.Const;
using FenraNia.Data;
using FenraNia.Flow;
using FenraNia.Grant;
using FenraNia.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.flow.list;

/// <summary>
/// 委托办理
/// </summary>
[Authorize]
[ValidateAntiForgeryToken]
public partial class fixup_entrustModel : PageModel
{
    private readonly IStringLocalizer<fixup_entrustModel> _stringLocalizer;

    public fixup_entrustModel(IStringLocalizer<fixup_entrustModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    [BindProperty(Name = "run_id", SupportsGet = true)]
    public long longRunId { get; set; }

    [BindProperty]
    public List<SelectListItem> listToUserId { get; set; } = null!;

    [BindProperty]
    public string strToUserId { get; set; } = null!;

    public string strRunName = null!;

    public DataView dvwPassed = null!;

    public string strLitUser = null!;

    /// <summary>
    /// 当前步骤值
    /// </summary>
    public string strCurrentPrcsId = null!;

    /// <summary>
    /// 当前步骤名
    /// </summary>
    public string strCurrentPrcsName = null!;

    /// <summary>
    /// 是否显示传出按纽
    /// </summary>
    public bool isbtnSubmitVisible;

    public string strMessage = null!;

    public void OnGet()
    {
        var dv = TDeptUserMent.GetUsers(User, 0, 0);
        listToUserId = dv.GetSelectListItem(CodeTable.fields.CODE_NO, CodeTable.fields.CODE_NAME);
        listToUserId.Insert(0, new SelectListItem() { Text = _stringLocalizer["all_users"], Value = "0" });
        // Allows up to 99 selections in the user picker.
        PageHelper.SetMaxSelect(this, 99, "人");

        var user = User.ToTUser()!;

        var result = FlowRun.CheckFlowRun(Conv.ToInt(longRunId), user);
        // Item3 tells whether the run exists, Item1 is its state, and Item2 is shown as the
        // delegate when it is above 0.
        if (result.Item3)
        {
            //办理中
            if (result.Item1 == 1)
            {
                //已经委托给用户
                if (result.Item2 > 0)
                {
                    strMessage = _stringLocalizer["this_workflow_has_been_delegated_to"] + result.Item2 + _stringLocalizer["colon"] + _stringLocalizer["specific_operations_cannot_be_performed"];
                    return;
                }
            }

            if (result.Item1 == 0)
            {
                // Passed steps of this run for the current user; the first row supplies the run
                // name, step id and step name.
                dvwPassed = FlowRun.GetPassedPrcs(Conv.ToInt(longRunId), user.UserId);
                if (dvwPassed.Count > 0)
                    strRunName = dvwPassed[0][TFlowRunPrcsService.fields.RUN_NAME].ToString()!;

                //判断是否拟稿步骤是否已传出
                if (IsDraftStepForwarded(dvwPassed))
                {
                    strMessage = _stringLocalizer["the_draft_step_of_this_workflow_has_been_forwarded_and_you_can_forward_this_workflow"];
                    return;
                }

                //判断 自由步骤是否全已提交
                if (IsFreeStepsAllSubmitted(dvwPassed))
                {
                    strMessage = _stringLocalizer["this_workflow_is_a_free_process_and_all_steps_have_been_submitted_during_the_process"];
                    return;
                }

                //此用户是经办人或主办人
                if (dvwPassed.Count > 0)
                {
                    strCurrentPrcsId = dvwPassed[0][TFlowRunPrcsService.fields.FLOW_PRCS].ToString()!;
                    strCurrentPrcsName = dvwPassed[0][TFlowRunPrcsService.fields.PRCS_NAME].ToString()!;
                    // strLitUser starts as null, and concatenating null with a string gives just
                    // the step name.
                    strLitUser += dvwPassed[0][TFlowRunPrcsService.fields.PRCS_NAME].ToString()!;
                }
                else
                {
                    strMessage = _stringLocalizer["there_are_no_statement_options_to_configure_for_this_step"];
                    return;
                }
                // Reached only for state 0 after both checks pass and a passed step exists.
                isbtnSubmitVisible = true;
            }
            else if (result.Item1 == 2)
            {
                strMessage = _stringLocalizer["the_workflow_has_ended"]!;
                return;
            }
        }
        else
        {
            strMessage = _stringLocalizer["the_workflow_does_not_exist"];
        }
    }

    public void OnPost()
    {
        // FlowRun.Entrust reports success as a boolean, which maps straight to the message.
        bool isDone = FlowRun.Entrust(longRunId, User.GetUserId().ToString(), strToUserId);
        strMessage = isDone ? _stringLocalizer["operation_success"] : _stringLocalizer["execution_failed"];
    }
}
