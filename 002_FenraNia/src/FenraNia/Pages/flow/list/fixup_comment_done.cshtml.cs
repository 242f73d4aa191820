/*
 * Marks a run's pending step rows as done on POST. When TFlowService.IsRunExecutePriv allows it,
 * every step row of the run with PRCS_FLAG '12' is set to '4', and the number of changed rows
 * decides the message.
 */
using FenraNia.Const;
using FenraNia.Data;
using FenraNia.Flow;
using FenraNia.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.flow.list;

[Authorize]
[ValidateAntiForgeryToken]
public class fixup_comment_doneModel : PageModel
{
    private readonly IStringLocalizer<fixup_comment_doneModel> _stringLocalizer;

    public fixup_comment_doneModel(IStringLocalizer<fixup_comment_doneModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    [BindProperty(Name = "run_id", SupportsGet = true)]
    public long longRunId { get; set; }

    public string strMessage { get; set; } = null!;

    public void OnPost()
    {
        string strSql;
        var TFlowService = new TFlowService(0);
        var executePriv = TFlowService.IsRunExecutePriv(User.GetUserId(), longRunId);
        if (executePriv)
        {
            strSql = $"UPDATE flow_run_process SET PRCS_FLAG = '4' WHERE RUN_ID = {longRunId} AND PRCS_FLAG = '12'";
            strSql = _entitySqlBuilder.ParseQuerySql(strSql);
            var num = SystemConfig.DBA!.ExecuteNonQuery(strSql);
            // Success needs at least one changed row, so a run with no '12' rows reports
            // "execution failed".
            if (num >= 1)
            {
                strMessage = _stringLocalizer["operation_success"]!;
            }
            else
            {
                strMessage = _stringLocalizer["execution_failed"]!;
            }
        }
        else
        {
            // Without the execute right nothing is changed.
            strMessage = _stringLocalizer["you_do_not_have_rights_to_manage_this_workflow"];
        }
    }
}
