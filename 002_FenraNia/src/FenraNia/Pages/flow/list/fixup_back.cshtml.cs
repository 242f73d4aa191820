/*
 * Rolls a finished workflow run back to an earlier step. OnGet refuses with a script alert that
 * closes the window when the run is missing, its PRCS_FLAG is not 3, or its host rows do not allow
 * a rollback. Otherwise OnGet fills listPrcsId with "0" for the first step plus "N(name)" options
 * taken from step rows and rollback log entries. OnPost takes the chosen option, trims the step
 * rows after it, reopens that step and points flow_run at it. It then writes an OP_FLAG 2 log row,
 * the same kind of row OnGet reads when it lists later choices.
 */
using System.Data;
using FenraNia;
using FenraNia.Const;
using FenraNia.Data;
using FenraNia.Email;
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
/// 回退工作模块
/// </summary>
[Authorize]
[ValidateAntiForgeryToken]
public class fixup_backModel : PageModel
{
    private readonly IStringLocalizer<fixup_backModel> _stringLocalizer;

    public fixup_backModel(IStringLocalizer<fixup_backModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    [BindProperty(Name = "run_id", SupportsGet = true)]
    public long longRunId { get; set; }

    /// <summary>
    /// 可回退的步骤
    /// </summary>
    [BindProperty]
    public List<SelectListItem> listPrcsId { get; set; } = null!;

    /// <summary>
    /// Receives the Value of the chosen listPrcsId option, either "0" or "N(name)".
    /// </summary>
    [BindProperty]
    public string strPrcsId { get; set; } = null!;

    /// <summary>
    /// 是否发送通知
    /// </summary>
    [BindProperty]
    public bool isNotification { get; set; } = true;

    public string strRunName = null!;

    public string strMessage = null!;

    public void OnGet()
    {
        string strSql;

        // Created first so that every early return below still leaves the page an empty list.
        listPrcsId = new List<SelectListItem>();

        // 获取流程详细信息
        strSql = @$"SELECT RUN.PRCS_FLAG,RUN.RUN_NAME,RUN.FLOW_TYPE,RUN.BEGIN_USER FROM
		                flow_run as RUN WHERE RUN.RUN_ID= '{longRunId}' ";
        strSql = _entitySqlBuilder.ParseQuerySql(strSql);
        DataView dvRun = SystemConfig.DBA!.GetDataView(strSql);
        // Each refusal writes an alert, a window close and a return script straight into the
        // response, then ends OnGet.
        if (dvRun.Count <= 0)
        {
            Response.Write(JSMin.Js.Alert("", _stringLocalizer["the_workflow_does_not_exist"]));
            Response.Write(JSMin.Js.Close());
            Response.Write(JSMin.Js.Return());
            return;
        }

        var PRCS_FLAG = Conv.ToInt(dvRun[0]["PRCS_FLAG"]);
        strRunName = Conv.ToStr(dvRun[0]["RUN_NAME"]);
        var FLOW_TYPE = Conv.ToInt(dvRun[0]["FLOW_TYPE"]);
        // Only runs whose PRCS_FLAG is 3 may be rolled back.
        if (PRCS_FLAG != 3)
        {
            Response.Write(JSMin.Js.Alert("", _stringLocalizer["the_work_has_not_been_approved_and_cannot_be_rolled_back"]));
            Response.Write(JSMin.Js.Close());
            Response.Write(JSMin.Js.Return());
            return;
        }

        //是否具备回退权限
        strSql = @$"SELECT PROCESS.RUN_ID AS RUN_ID,PROCESS.PRCS_FLAG,F.FORM_MULTI_AUTHORIZE FROM flow_run_process as PROCESS,flow_run as R
		LEFT JOIN flow_type_form_run_rel as RF ON R.FLOW_ID=RF.FLOW_ID AND R.FORM_ID=RF.FORM_DESIGN_ID
		LEFT JOIN form as F ON F.FORM_ID=RF.FORM_DESIGN_ID  where PROCESS.RUN_ID = '{longRunId}' AND PROCESS.OP_FLAG = '1' 
		AND PROCESS.RUN_ID = R.RUN_ID ";
        strSql = _entitySqlBuilder.ParseQuerySql(strSql);
        DataView dvRunProcess = SystemConfig.DBA.GetDataView(strSql);
        // With no host row, the refusal applies only to users whose GetUserPriv is not "1"; priv
        // "1" goes on.
        if (dvRunProcess.Count <= 0)
        {
            //无权回退此流程
            if (User.GetUserPriv() != "1")
            {
                Response.Write(JSMin.Js.Alert("", _stringLocalizer["you_do_not_have_sufficient_rights_to_rollback_this_workflow"]));
                Response.Write(JSMin.Js.Close());
                Response.Write(JSMin.Js.Return());
                return;
            }
        }
        else
        {
            //当前流程经办人没有会签 无权回退
            if (Conv.ToInt(dvRunProcess[0]["PRCS_FLAG"]) != 4)
            {
                var FORM_MULTI_AUTHORIZE = Conv.ToInt(dvRunProcess[0]["FORM_MULTI_AUTHORIZE"]);
                if (FORM_MULTI_AUTHORIZE != 1)
                {
                    Response.Write(JSMin.Js.Alert("", _stringLocalizer["you_do_not_have_rights_to_rollback_this_workflow_current_handlers_have_not_signed"]));
                    Response.Write(JSMin.Js.Close());
                    Response.Write(JSMin.Js.Return());
                    return;
                }
                else
                {
                    if (dvRunProcess.Count > 1)
                    {
                        for (int i = 0; i < dvRunProcess.Count; i++)
                        {
                            if (Conv.ToInt(dvRunProcess[i]["PRCS_FLAG"]) != 4)
                            {
                                Response.Write(JSMin.Js.Alert("", _stringLocalizer["you_do_not_have_rights_to_rollback_this_workflow_current_handlers_have_not_signed"]));
                                Response.Write(JSMin.Js.Close());
                                Response.Write(JSMin.Js.Return());
                                return;
                            }
                        }
                    }
                }
            }
        }

        // Value "0" is always offered, and OnPost maps it to step 1.
        listPrcsId.Add(new SelectListItem { Text = $@"{_stringLocalizer["rollback_to_the_first_step_with_the_main_handler_to_start"]}", Value = "0" });

        if (FLOW_TYPE == 1)
        {
            // 查询（OP已回到的）最上级
            strSql = $@"SELECT PARENT_PRCS
						FROM 
						(
						SELECT PARENT_PRCS FROM flow_process 
						WHERE FLOW_ID = ( SELECT FLOW_ID FROM flow_run WHERE RUN_ID = '{longRunId}' ) 
						AND PRCS_ID = '1' 
						UNION 
						SELECT FROM_PRCS as PARENT_PRCS FROM flow_run_log WHERE RUN_ID = '{longRunId}' AND OP_FLAG = '2' AND USER_ID = '{User.GetUserId()}' ) A
						ORDER BY 
						PARENT_PRCS DESC
						LIMIT 1";

            strSql = _entitySqlBuilder.ParseQuerySql(strSql);
            var intPrcsId = Conv.ToInt(SystemConfig.DBA.GetSingle(strSql));
            // Lists non-host, top-level step rows numbered above that floor. Example: with floor 2
            // and rows at steps 2, 3 and 4, the options are 3 and 4.
            strSql = @$"SELECT
						PROCESS.PRCS_ID,the_process.PRCS_NAME
						FROM 
						flow_run_process as PROCESS, flow_process as the_process
						WHERE 
						PROCESS.RUN_ID = '{longRunId}' 
						AND PROCESS.OP_FLAG <> '1' 
						AND PROCESS.FLOW_PRCS=the_process.PRCS_ID 
						AND PROCESS.FLOW_ID=the_process.FLOW_ID 
						AND PROCESS.PRCS_ID > '{intPrcsId}'
						AND (PROCESS.PARENT_ID IS NULL OR PROCESS.PARENT_ID ='0') 
						ORDER BY PROCESS.PRCS_ID ASC	";

            strSql = _entitySqlBuilder.ParseQuerySql(strSql);
            DataView dv = SystemConfig.DBA.GetDataView(strSql);
            if (dv.Count > 0)
            {
                for (int i = 0; i < dv.Count; i++)
                {
                    // Option text and value both carry "N(name)", e.g. "3(Review)", which OnPost
                    // cuts back to 3.
                    String strPrcsOption = dv[i][TFlowProcessService.fields.PRCS_ID] + "(" + dv[i][TFlowProcessService.fields.PRCS_NAME] + ")";
                    listPrcsId.Add(new SelectListItem { Text = $@"{_stringLocalizer["back_to_the_step_handled_by_the_main_handler_before_the_second_step"]}{strPrcsOption}", Value = strPrcsOption });
                }
            }
        }
        else
        {
            // Other flow types list steps where this user has a non-host row (OP_FLAG '2') and a
            // matching OP_FLAG 2 log entry from that flow step.
            strSql = @$"SELECT
						PROCESS.PRCS_ID,the_process.PRCS_NAME
						FROM 
						flow_run_process as PROCESS,flow_run_log as LOG,flow_process as the_process
						WHERE 
						PROCESS.RUN_ID = '{longRunId}' 
						AND PROCESS.RUN_ID=LOG.RUN_ID 
						AND PROCESS.FLOW_PRCS=the_process.PRCS_ID 
						AND PROCESS.FLOW_ID=the_process.FLOW_ID 
						AND PROCESS.FLOW_PRCS=LOG.FROM_PRCS
						AND PROCESS.OP_FLAG='2' 
						AND PROCESS.USER_ID='{User.GetUserId()}' 
						AND LOG.OP_FLAG='2' 
						AND LOG.FLOW_PRCS=the_process.PRCS_ID 
						AND LOG.FLOW_ID=the_process.FLOW_ID 
						AND LOG.USER_ID='{User.GetUserId()}' 
						ORDER BY PROCESS.PRCS_ID ASC";

            strSql = _entitySqlBuilder.ParseQuerySql(strSql);
            DataView dv = SystemConfig.DBA.GetDataView(strSql);
            if (dv.Count > 0)
            {
                for (int i = 0; i < dv.Count; i++)
                {
                    var strPrcsOption = dv[i][TFlowProcessService.fields.PRCS_ID] + "(" + dv[i][TFlowProcessService.fields.PRCS_NAME] + ")";
                    listPrcsId.Add(new SelectListItem { Text = $@"{_stringLocalizer["rollback_to_the_step"]}[<span class='big3'>{strPrcsOption}</span>]{_stringLocalizer["handled_by_the_main_handler"]}", Value = strPrcsOption });
                }
            }
        }
    }

    /// <summary>Rolls the run back to the step strPrcsId ("N(name)", "0" the first), as a retract does, logs it and, with isNotification, mails its handler.</summary>
    public void OnPost()
    {
        // Example: "3(Review)" is split at '(' into "3", giving 3; "0" becomes step 1.
        int intPrcsId = strPrcsId == "0" ? 1 : Conv.ToInt(strPrcsId.Split('(')[0]);
        // ORDER BY OP_FLAG with LIMIT 1 prefers the lowest OP_FLAG row at that step, so a host row
        // with OP_FLAG 1 wins over OP_FLAG 2. That row's user becomes the new TO_ID.
        DataView dvTo = SystemConfig.DBA!.GetDataView("SELECT P.USER_ID, P.FLOW_PRCS, R.FLOW_ID, R.PRCS_ID, R.RUN_NAME FROM flow_run_process P JOIN flow_run R ON R.RUN_ID = P.RUN_ID" +
            " WHERE P.RUN_ID = @0 AND P.PRCS_ID = @1 ORDER BY P.OP_FLAG LIMIT 1", longRunId, intPrcsId);
        // No row at the chosen step is reported as a missing workflow, and nothing is changed.
        if (dvTo.Count == 0)
        {
            strMessage = _stringLocalizer["the_workflow_does_not_exist"];
            return;
        }
        // Read before the delete because the run's current step row (R.PRCS_ID) may lie beyond the
        // target and be removed next. Its FLOW_PRCS is logged as FROM_PRCS.
        object objFromPrcs = SystemConfig.DBA.GetScalar("SELECT FLOW_PRCS FROM flow_run_process WHERE RUN_ID = @0 AND PRCS_ID = @1 ORDER BY OP_FLAG LIMIT 1", longRunId, dvTo[0]["PRCS_ID"]);
        // Deletes every step row after the target, then reopens all rows at the target with
        // OP_FLAG 1 and PRCS_FLAG 1.
        SystemConfig.DBA.ExecuteNonQuery("DELETE FROM flow_run_process WHERE RUN_ID = @0 AND PRCS_ID > @1", longRunId, intPrcsId);
        SystemConfig.DBA.ExecuteNonQuery($"UPDATE flow_run_process SET DELIVER_TIME = {SystemConfig.DBA.getDbEm().getDateEmpty}, OP_FLAG = 1, PRCS_FLAG = 1 WHERE RUN_ID = @0 AND PRCS_ID = @1",
            longRunId, intPrcsId);
        SystemConfig.DBA.ExecuteNonQuery($"UPDATE flow_run SET PRCS_ID = @1, PRCS_FLAG = 1, TO_ID = @2, END_TIME = {SystemConfig.DBA.getDbEm().getDateEmpty}, DELETE_FLAG = NULL WHERE RUN_ID = @0",
            longRunId, intPrcsId, dvTo[0]["USER_ID"]);
        // OP_FLAG 2 marks this log row as a rollback; OnGet's option queries read such rows for
        // the current user.
        SystemConfig.DBA.ExecuteNonQuery("INSERT INTO flow_run_log (RUN_ID, FLOW_ID, PRCS_ID, FROM_PRCS, FLOW_PRCS, OP_FLAG, USER_ID) VALUES (@0, @1, @2, @3, @4, 2, @5)",
            longRunId, dvTo[0]["FLOW_ID"], intPrcsId, Conv.ToInt(objFromPrcs), dvTo[0]["FLOW_PRCS"], User.GetUserId().ToString());
        if (isNotification)
        {
            string strText = $"{dvTo[0]["RUN_NAME"]}: {_stringLocalizer["rollback_to_the_step"]} {strPrcsId}";
            // Sends strText from the current user to the target step's user through
            // EmailManager.Insert.
            new global::Brasator.FenraNia.Office.EmailManager().Insert("", User.GetUserId(), Conv.ToStr(dvTo[0]["USER_ID"]), strText, strText, "", 0);
        }
        strMessage = _stringLocalizer["operation_success"];
    }
}
