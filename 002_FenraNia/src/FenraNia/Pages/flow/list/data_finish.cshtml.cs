/*
 * Forces a workflow run to end on POST. TFlowService.IsFinishPriv must allow it and the run must
 * exist. One transaction then removes open step rows, marks the run finished with PRCS_ID '0' and
 * PRCS_FLAG '4', and closes the remaining step rows with the same end time. A failing statement
 * rolls back and reports the error. A failing commit also rolls back, with an "execution failed"
 * prefix.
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

/// <summary>
/// 强制办结代码段，返回页面
/// </summary>
[Authorize]
public class data_finishModel : PageModel
{
    private readonly IStringLocalizer<data_finishModel> _stringLocalizer;

    public data_finishModel(IStringLocalizer<data_finishModel> stringLocalizer)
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
        //是否拥有强制办结代码段权限
        var finishPriv = TFlowService.IsFinishPriv(User.GetUserId(), longRunId);
        if (finishPriv)
        {
            strSql = @$"SELECT RUN_ID, RUN_NAME, FLOW_ID, BEGIN_USER, BEGIN_TIME, END_TIME, 
						PARENT, ATTACHMENT_ID, ATTACHMENT_NAME, FORM_ID, ROW_AUTHORITY, COL_AUTHORITY, 
						PRCS_AUTHORITY, FLOW_PRCS, FLOW_MODEL, PRCS_ID, OP_FLAG, PRINT_MODEL, 
						HISTORY_YEAR FROM flow_run WHERE RUN_ID = '{longRunId}'";
            strSql = _entitySqlBuilder.ParseQuerySql(strSql);
            System.Data.DataView dv = SystemConfig.DBA!.GetDataView(strSql);
            if (dv.Count > 0)
            {
                // The three statements below run between BeginTransaction and Commit on the same
                // DBA object.
                var scope = SystemConfig.DBA!.BeginTransaction();
                try
                {
                    // Keeps only rows whose PRCS_FLAG is '3' or '4'; every other step row of the
                    // run is removed.
                    strSql = @$"DELETE FROM flow_run_process WHERE(RUN_ID = '{longRunId}') 
						AND ((PRCS_FLAG <> '3') AND (PRCS_FLAG <> '4')) ";
                    strSql = _entitySqlBuilder.ParseQuerySql(strSql);
                    SystemConfig.DBA.ExecuteNonQuery(strSql);

                    // The current UTC time converted to Configs.OrganizationTimeZone. The same
                    // value is bound as @0 for both END_TIME and DELIVER_TIME, so the run and its
                    // steps share one end time.
                    DateTime endTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, "UTC", Configs.OrganizationTimeZone);
                    strSql = @$"UPDATE flow_run SET PRCS_ID = '0',
						PRCS_FLAG = '4',TO_ID = NULL,END_TIME = @0,
						DELETE_FLAG = NULL WHERE RUN_ID=  '{longRunId}'";
                    strSql = _entitySqlBuilder.ParseQuerySql(strSql);
                    SystemConfig.DBA.ExecuteNonQuery(strSql, endTime);

                    // Rows left with PRCS_FLAG '3' keep it; the others are set to '4' and get the
                    // end time.
                    strSql = @$"UPDATE flow_run_process SET PRCS_FLAG = '4',
						DELIVER_TIME = @0,
						DELETE_FLAG = NULL WHERE RUN_ID='{longRunId}' AND PRCS_FLAG<>'3'";
                    strSql = _entitySqlBuilder.ParseQuerySql(strSql);
                    SystemConfig.DBA.ExecuteNonQuery(strSql, endTime);
                }
                catch (Exception ex)
                {
                    // The return happens before Commit, so the success message is never set after
                    // a statement fails.
                    scope.Rollback();
                    strMessage = Utility.GetTranError(ex);
                    return;
                }
                try
                {
                    scope.Commit();
                    strMessage = _stringLocalizer["the_workflow_was_forced_to_end"]!;
                }
                catch (Exception ex)
                {
                    scope.Rollback();
                    strMessage = _stringLocalizer["execution_failed"] + Utility.GetTranError(ex);
                }
            }
            else
            {
                strMessage = _stringLocalizer["the_workflow_does_not_exist"]!;
            }
        }
        else
        {
            strMessage = _stringLocalizer["you_do_not_have_permission_to_force_flows_to_end"]!;
        }
    }
}
