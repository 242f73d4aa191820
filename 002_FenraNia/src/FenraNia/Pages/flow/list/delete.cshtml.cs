/*
 * Deletes a workflow run and its records on POST. TFlowService.IsDeletePriv must allow it and the
 * run must exist. The run row and its step-1 row are then read together. Only when both carry
 * DELETE_FLAG 1 and step 1 has PRCS_FLAG 4 are the run, all its step rows and its feedback rows
 * removed. Every other case leaves the data as it is and puts a localized reason in strMessage.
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
/// 删除代码段，返回页面
/// </summary>
[Authorize]
public class deleteModel : PageModel
{
    private readonly IStringLocalizer<deleteModel> _stringLocalizer;

    public deleteModel(IStringLocalizer<deleteModel> stringLocalizer)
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
        var deletePriv = TFlowService.IsDeletePriv(User.GetUserId(), longRunId);
        if (deletePriv)
        {
            strSql = @$"SELECT RUN_ID, RUN_NAME, FLOW_ID, BEGIN_USER, BEGIN_TIME, END_TIME, 
						PARENT, ATTACHMENT_ID, ATTACHMENT_NAME, FORM_ID, ROW_AUTHORITY, COL_AUTHORITY, 
						PRCS_AUTHORITY, FLOW_PRCS, FLOW_MODEL, PRCS_ID, OP_FLAG, PRINT_MODEL, 
						HISTORY_YEAR FROM flow_run WHERE RUN_ID = {longRunId}";
            strSql = _entitySqlBuilder.ParseQuerySql(strSql);
            DataView dv = SystemConfig.DBA!.GetDataView(strSql);
            if (dv.Count > 0)
            {
                // 检查主办人转交回来是否已办结并删除
                strSql = @$"SELECT RUN.DELETE_FLAG AS A, PROCESS.DELETE_FLAG AS B, PROCESS.PRCS_FLAG FROM flow_run_process AS PROCESS,flow_run AS RUN 
						WHERE RUN.RUN_ID= {longRunId} AND PROCESS.RUN_ID=RUN.RUN_ID 
						AND PROCESS.PRCS_ID='1' ";
                strSql = _entitySqlBuilder.ParseQuerySql(strSql);
                DataView dvProcess = SystemConfig.DBA!.GetDataView(strSql);
                // A run with no step-1 row is reported the same way as a missing run.
                if (dvProcess.Count > 0)
                {
                    var A = Conv.ToInt(dvProcess[0]["A"]);
                    var B = Conv.ToInt(dvProcess[0]["B"]);
                    var PRCS_FLAG = Conv.ToInt(dvProcess[0]["PRCS_FLAG"]);
                    // Example: A 1, B 1 and PRCS_FLAG 4 deletes the run; the same flags with
                    // PRCS_FLAG 3 give the "status updated" message.
                    if (A == 1 && B == 1 && PRCS_FLAG == 4)
                    {
                        // Three separate statements in this order: the run row, then its step
                        // rows, then its feedback rows.
                        strSql = @$"DELETE FROM flow_run WHERE RUN_ID= {longRunId} ";
                        strSql = _entitySqlBuilder.ParseQuerySql(strSql);
                        SystemConfig.DBA!.ExecuteNonQuery(strSql);

                        strSql = @$"DELETE FROM flow_run_process WHERE RUN_ID= {longRunId} ";
                        strSql = _entitySqlBuilder.ParseQuerySql(strSql);
                        SystemConfig.DBA!.ExecuteNonQuery(strSql);

                        strSql = @$"DELETE FROM flow_run_feedback WHERE RUN_ID= {longRunId} ";
                        strSql = _entitySqlBuilder.ParseQuerySql(strSql);
                        SystemConfig.DBA!.ExecuteNonQuery(strSql);

                        strMessage = _stringLocalizer["operation_success"]!;
                    }
                    else
                    {
                        strMessage = _stringLocalizer["status_updated_cannot_be_deleted"]!;
                    }
                }
                else
                {
                    strMessage = _stringLocalizer["the_workflow_does_not_exist"]!;
                }
            }
            else
            {
                strMessage = _stringLocalizer["the_workflow_does_not_exist"]!;
            }
        }
        else
        {
            strMessage = _stringLocalizer["you_do_not_have_permission_to_delete_flows"]!;
        }
    }
}
