/*
 * Retracts a workflow run to its first step on POST. TFlowService.IsReBackPriv must allow it, the
 * run must exist, and only its starting user may go on. Step 1's handler is kept, later step rows
 * are removed, step 1 becomes the active host step again, and flow_run is pointed back at step 1.
 * The reply in strMessage shows the run's display number, built from the flow model and the run's
 * position among its flow's runs. Each refusal (no right, wrong user, no run) sets its own
 * localized message instead.
 */
using System.Data;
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
/// 撤回文本，返回页面
/// </summary>
[Authorize]
public class callbackModel : PageModel
{
    private readonly IStringLocalizer<callbackModel> _stringLocalizer;

    public callbackModel(IStringLocalizer<callbackModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    /// <summary>
    /// Bound from "run_id" on both GET and POST; every query in OnPost filters on this value.
    /// </summary>
    [BindProperty(Name = "run_id", SupportsGet = true)]
    public long longRunId { get; set; }

    public string strMessage { get; set; } = null!;

    public void OnPost()
    {
        string strSql;
        var TFlowService = new TFlowService(0);
        //是否可以撤回经办
        var reback = TFlowService.IsReBackPriv(User.GetUserId(), longRunId);
        if (reback)
        {
            //撤回
            strSql = @$"SELECT RUN_ID, RUN_NAME, FLOW_ID, BEGIN_USER, BEGIN_TIME, END_TIME, 
						PARENT, ATTACHMENT_ID, ATTACHMENT_NAME, FORM_ID, ROW_AUTHORITY, COL_AUTHORITY, 
						PRCS_AUTHORITY, FLOW_PRCS, FLOW_MODEL, PRCS_ID, OP_FLAG, PRINT_MODEL, 
						HISTORY_YEAR
						FROM flow_run WHERE RUN_ID = {longRunId}";
            strSql = _entitySqlBuilder.ParseQuerySql(strSql);
            System.Data.DataView dv = SystemConfig.DBA!.GetDataView(strSql);

            if (dv.Count > 0)
            {
                // FLOW_TYPE is read from the FLOW_MODEL column; it chooses the delete rule below
                // and becomes the prefix of the displayed number.
                var BEGIN_USER = Conv.ToInt(dv[0][TFlowService.fields.BEGIN_USER]);
                var FLOW_TYPE = Conv.ToInt(dv[0][TFlowService.fields.FLOW_MODEL]);
                if (BEGIN_USER == User.GetUserId())
                {
                    // 取得当前流程原办理人
                    string TO_ID = "0";
                    strSql = @$"SELECT USER_ID FROM flow_run_process WHERE RUN_ID = {longRunId} 
								AND PRCS_ID = '1'";
                    strSql = _entitySqlBuilder.ParseQuerySql(strSql);
                    object objPrcsUser = SystemConfig.DBA!.GetScalar(strSql);
                    if (objPrcsUser != null)
                        TO_ID = objPrcsUser.ToString()!;

                    //删除原经办人
                    if (FLOW_TYPE == 1)
                    {
                        strSql = @$"DELETE FROM flow_run_process WHERE RUN_ID = {longRunId} 
								AND (PRCS_ID <> '1' AND COALESCE(PARENT_ID, '0') = '0' )";
                        strSql = _entitySqlBuilder.ParseQuerySql(strSql);
                        SystemConfig.DBA!.ExecuteNonQuery(strSql);
                    }
                    else
                    {
                        strSql = @$"DELETE FROM flow_run_process WHERE RUN_ID = {longRunId} 
								AND (PRCS_ID <> '1')";
                        strSql = _entitySqlBuilder.ParseQuerySql(strSql);
                        SystemConfig.DBA!.ExecuteNonQuery(strSql);
                    }

                    //修改当前经办人,并且设置是主办人
                    strSql = $@"UPDATE flow_run_process SET 
						DELIVER_TIME = {SystemConfig.DBA!.getDbEm().getDateEmpty},OP_FLAG = '1',
						FLOW_PRCS = 1 WHERE  RUN_ID=  {longRunId} AND PRCS_ID = '1'";
                    strSql = _entitySqlBuilder.ParseQuerySql(strSql);
                    SystemConfig.DBA!.ExecuteNonQuery(strSql);

                    // The maximum PRCS_TIME is read after the deletes, so it covers only the rows
                    // that remain; it is then written as a quoted value into flow_run.
                    string timeSql = TFlowService.compareTime("max(PRCS_TIME)");
                    strSql = $"SELECT {timeSql} FROM flow_run_process WHERE RUN_ID = {longRunId}";
                    strSql = _entitySqlBuilder.ParseQuerySql(strSql);
                    object prcsTime = SystemConfig.DBA!.GetScalar(strSql);

                    //修改流程信息
                    string UPDATE_START_FLOW_RUN = $@"UPDATE flow_run SET PRCS_ID = '1',PRCS_FLAG = '1',
						TO_ID = '{TO_ID}',PRCS_TIME = '{prcsTime}',END_TIME =  {SystemConfig.DBA!.getDbEm().getDateEmpty},
						DELETE_FLAG=NULL WHERE RUN_ID=  {longRunId}";
                    UPDATE_START_FLOW_RUN = _entitySqlBuilder.ParseQuerySql(UPDATE_START_FLOW_RUN);
                    SystemConfig.DBA!.ExecuteNonQuery(UPDATE_START_FLOW_RUN);
                    // dv was already filtered to this RUN_ID, so ROW[0] is the same row loaded
                    // above.
                    DataRow[] ROW = dv.Table.Select($"RUN_ID = {longRunId}");
                    // Example: FLOW_MODEL is 2 and the flow's runs have ids 5, 9 and 12. For run 9
                    // GetNextRunId counts 2, so the message shows "2-2".
                    var run = FLOW_TYPE + "-" + GetNextRunId(ROW[0]["RUN_ID"].ToString()!, Conv.ToInt(ROW[0]["FLOW_ID"].ToString()));
                    strMessage = $"{_stringLocalizer["operation_success"]}！{_stringLocalizer["new_number_flow_number"]}：<span class='big3'>{run}</span></li>";
                }
                else
                {
                    strMessage = _stringLocalizer["only_the_user_who_created_the_workflow_can_retract_some_of_the_processes"]!;
                }
            }
            else
            {
                strMessage = _stringLocalizer["the_workflow_does_not_exist"]!;
            }
        }
        else
        {
            strMessage = _stringLocalizer["you_have_changed_the_data_so_you_cannot_revoke_the_operation"]!;
        }
    }

    /// <summary>The run's number among the runs of its flow.</summary>
    private long GetNextRunId(string runId, int flowId)
    {
        // Counts the runs of the same flow whose RUN_ID is at most runId, bound as @0 and @1. For
        // runs 5, 9 and 12 and runId 9 the count is 2.
        return Convert.ToInt64(SystemConfig.DBA!.GetScalar("SELECT COUNT(*) FROM flow_run WHERE FLOW_ID = @0 AND RUN_ID <= @1", flowId, runId));
    }
}
