/*
 * Shows the open runs of one workflow, at their current steps. OnGet fills the grouped flow
 * picker, reads the reload interval, and picks a flow when none was given. It then builds the flow
 * list's HTML rows from TDeptPrivMent.OwnFlows ("ALL" or a comma list of flow ids) and per-flow
 * TDeptPriv checks. OnGetList loads the run rows for the chosen flow. The public helpers format a
 * row's handler and times; CostTime queries the run's steps again on each call.
 */
using System.Data;
using System.Text;
using FenraNia;
using FenraNia.Const;
using FenraNia.Data;
using FenraNia.Flow;
using FenraNia.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.flow.monitor;

/// <summary>
/// 流程管理 流程监控
/// </summary>
[Authorize]
public class indexModel : PageModel
{
    private readonly IStringLocalizer<indexModel> _stringLocalizer;

    public indexModel(IStringLocalizer<indexModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    /// <summary>
    /// 0, when the value is absent or cannot be parsed, makes OnGet default to the first flow the
    /// user owns.
    /// </summary>
    [BindProperty(Name = "flow_id", SupportsGet = true)]
    public int intFlowId { get; set; } = 0;

    [BindProperty]
    public string strFlowId { get; set; } = null!;

    [BindProperty]
    public List<SelectListItem> listFlowId { get; set; } = null!;

    /// <summary>
    /// ajax.js 使用
    /// </summary>
    public int ajaxInterval;

    public int TotalItems;

    /// <summary>
    /// Raw HTML table rows for the flow list; left empty when the user has no rights to the
    /// requested flow.
    /// </summary>
    public string strListText = null!;

    public string strMessage = null!;

    /// <summary>
    /// The open runs of the flow at their current steps (OnGetList)
    /// </summary>
    public DataView dvwRun = null!;

    /// <summary>
    /// 获取信息，返回页面
    /// </summary>
    public void OnGet()
    {
        string strSql;
        // Category 0 lists every category, limited to OwnFlows.
        listFlowId = getFlowSortTree(0);
        ajaxInterval = Conv.ToInt(SystemConfig.DBA!.GetScalar("SELECT PARA_VALUE FROM T_PARAMETER WHERE PARA_NAME = 'AJAX_LIST_RELOAD_INTERVAL'"));

        //未选择任何流程时  默认选择第一个
        if (intFlowId == 0)
        {
            strSql = " SELECT FLOW_ID FROM flow_type WHERE 1=1 ";
            // An empty OwnFlows becomes IN(''), which matches no flow, rather than an invalid
            // empty IN().
            if (TDeptPrivMent.OwnFlows != "ALL")
                strSql += " AND FLOW_ID in(" + (TDeptPrivMent.OwnFlows != ""
                        ? TDeptPrivMent.OwnFlows
                        : "''")
                            + ")";
            // Folders are skipped, so only real flows can become the default.
            strSql += "  AND COALESCE(IS_FOLDER, '0') = '0' ";
            strSql += " order by row_index";
            strSql = _entitySqlBuilder.ParseQuerySql(strSql);
            object objFlowId = SystemConfig.DBA!.GetScalar(strSql);
            // With no matching flow, intFlowId stays 0, and the list branch below is used instead.
            if (objFlowId != null)
            {
                intFlowId = Conv.ToInt(objFlowId);
            }
        }

        //查看是否有流程列表查看所有流程的权限，如果没有只能查看本人有权限的流程
        var scopeMonitor = TDeptPrivMent.ScopeMonitor(User.GetUserId());

        strSql = " SELECT FLOW_SORT,FLOW_ID FROM flow_type WHERE 1=1 ";
        // Only monitoring scope 4 narrows the list to the user's own flows; other scopes see every
        // non-folder flow.
        if (scopeMonitor == 4 && TDeptPrivMent.OwnFlows != "ALL")
            strSql += " AND FLOW_ID in(" + (TDeptPrivMent.OwnFlows != "" ? TDeptPrivMent.OwnFlows : "''") + ") ";
        strSql += " AND COALESCE(IS_FOLDER, '0') = '0' ";
        strSql += " ORDER BY ROW_INDEX ";
        strSql = _entitySqlBuilder.ParseQuerySql(strSql);
        DataView dv = SystemConfig.DBA!.GetDataView(strSql);

        if (dv.Count > 0)
        {
            TDeptPriv TDeptPriv = new(0, User.GetUserId(), User.GetDeptId(), User.GetUserRoleId(), SystemConfig.DBA!);
            if (intFlowId != 0)
            {
                // A requested flow the user may not watch is replaced by the first listed flow,
                // with a notice.
                if (TDeptPriv.HasFlowPriv(intFlowId.ToString()))
                {
                    StringBuilder sb = new();
                    for (int i = 0; i < dv.Count; i++)
                    {
                        // Only the chosen flow's row is written, so the list shows a single entry.
                        if (dv[i]["FLOW_ID"].ToString() == intFlowId.ToString())
                        {
                            sb.Append($@"<tr height='25' class='TableLine1' onMouseOver=""this.className='TableControl'""
							onMouseOut=""this.className='TableLine1'"">
							<td colspan='2' width='100%' nowrap " + @$"style='cursor: pointer; color:red' onclick=""location='/flow/monitor?flow_id={dv[i][TDeptPrivMent.fields.FLOW_ID].ToString()}'"">
							<img src='/admin/images/wft.gif' align='absmiddle'> <b>{dv[i][TDeptPrivMent.fields.FLOW_SORT].ToString()}</b></td></tr>");
                        }
                    }
                    strListText = sb.ToString();
                    strMessage = "";
                }
                else
                {
                    // dv's first row is safe to read here because dv.Count > 0 was checked.
                    intFlowId = Conv.ToInt(dv[0][TDeptPrivMent.fields.FLOW_ID]);
                    strListText = "";
                    strMessage = _stringLocalizer["the_flow_type_will_be_defaulted_because_there_is_no_permission_for_the_current_flow_type"];
                }
            }
            else
            {
                // No flow is chosen: list every flow the user has rights to, each row linking to
                // that flow's monitor view.
                StringBuilder sb = new();
                for (int i = 0; i < dv.Count; i++)
                {
                    if (TDeptPriv.HasFlowPriv(dv[i][TDeptPrivMent.fields.FLOW_ID].ToString()))
                    {
                        sb.Append($@"<tr height='25' class='TableLine1' onMouseOver=""this.className='TableControl'""
						onMouseOut=""this.className='TableLine1'"">
						<td colspan='2' width='100%' nowrap " + @$"style='cursor: pointer; color:red' onclick=""location='/flow/monitor?flow_id={dv[i][TDeptPrivMent.fields.FLOW_ID].ToString()}'"">
						<img src='/admin/images/wft.gif' align='absmiddle'> <b>{dv[i][TDeptPrivMent.fields.FLOW_SORT].ToString()}</b></td></tr>");
                    }
                }
                strListText = sb.ToString();
            }
        }
    }

    /// <summary>
    /// The flows the user may watch, under their categories (intFlowSort 0: all categories)
    /// </summary>
    private List<SelectListItem> getFlowSortTree(int intFlowSort)
    {
        List<SelectListItem> list = new();
        // @0 = 0 turns off the category filter. @1 'ALL' turns off the id filter; otherwise
        // FIND_IN_SET keeps only ids in the comma list.
        DataView dv = SystemConfig.DBA!.GetDataView("SELECT T.FLOW_TYPE_NAME, F.FLOW_ID, F.FLOW_NAME FROM T_FLOW_TYPE T JOIN flow_type F ON F.FLOW_SORT = T.FLOW_TYPE_ID" +
            " WHERE COALESCE(F.IS_FOLDER, 0) = 0 AND (@0 = 0 OR T.FLOW_TYPE_ID = @0) AND (@1 = 'ALL' OR FIND_IN_SET(F.FLOW_ID, @1)) ORDER BY T.ORDER_NO, F.ROW_INDEX",
            intFlowSort, TDeptPrivMent.OwnFlows);
        // Rows are sorted by category order, so a category's flows are consecutive. For example,
        // rows (A,1), (A,2), (B,3) give one group A holding flows 1 and 2, then a new group B for
        // flow 3.
        foreach (DataRowView row in dv)
        {
            // The previous item's group is reused while the category name is unchanged; the first
            // row finds no item and gets a new group.
            SelectListGroup group = list.LastOrDefault()?.Group;
            if (group?.Name != Conv.ToStr(row["FLOW_TYPE_NAME"]))
                group = new SelectListGroup { Name = Conv.ToStr(row["FLOW_TYPE_NAME"]) };
            list.Add(new SelectListItem(Conv.ToStr(row["FLOW_NAME"]), Conv.ToStr(row["FLOW_ID"])) { Group = group });
        }
        return list;
    }

    /// <summary>
    /// The rows of the chosen flow's open runs, for the page to reload every ajaxInterval seconds
    /// </summary>
    public IActionResult OnGetList()
    {
        TDeptPriv TDeptPriv = new(0, User.GetUserId(), User.GetDeptId(), User.GetUserRoleId(), SystemConfig.DBA!);
        // Each open run is joined to its current step only (P.PRCS_ID = R.PRCS_ID). END_TIME equal
        // to SystemValue.Date0 means the run has not ended. @2 is 1 only when the user has rights
        // to the flow; without rights the query returns no rows. LEFT JOINs keep runs whose step
        // name, user or department is missing.
        dvwRun = SystemConfig.DBA!.GetDataView("SELECT R.RUN_ID, R.RUN_NAME, R.FLOW_MODEL, P.PRCS_ID, P.PRCS_FLAG, P.TIMEOUT, P.CREATE_TIME, S.PRCS_NAME, U.Name AS USER_NAME, D.Name AS DEPT_NAME" +
            " FROM flow_run R JOIN flow_run_process P ON P.RUN_ID = R.RUN_ID AND P.PRCS_ID = R.PRCS_ID LEFT JOIN flow_process S ON S.FLOW_ID = P.FLOW_ID AND S.PRCS_ID = P.FLOW_PRCS" +
            " LEFT JOIN users U ON U.UserId = P.USER_ID LEFT JOIN departments D ON D.DepartmentId = U.DepartmentId" +
            " WHERE R.FLOW_ID = @0 AND R.END_TIME = @1 AND COALESCE(R.DELETE_FLAG, 0) = 0 AND @2 = 1 ORDER BY R.RUN_ID, P.OP_FLAG",
            intFlowId, SystemValue.Date0, TDeptPriv.HasFlowPriv(intFlowId.ToString()) ? 1 : 0);
        // Returns the page itself, so the refreshed run table is rendered.
        return Page();
    }

    public string TimeoutCss(long runId, int prcsId, int timeout, string strCssClassName)
    {
        string strTimer = CostTime(runId, prcsId, timeout);
        // Plain weight only when CostTime's text equals the localized "normal" string; any other
        // text, "" included, gets bold plus the given class.
        if (strTimer == _stringLocalizer["normal"])
            return "font-weight:normal";
        else
            return "font-weight:bold;" + strCssClassName;
    }

    /// <summary>
    /// The department is added in brackets when present: ("u", "d") gives "u[d]", while ("u", "")
    /// gives "u".
    /// </summary>
    public string formatUserNameWithDeptName(string userName, string deptName)
    {
        return userName + (string.IsNullOrEmpty(deptName) ? "" : "[" + deptName + "]");
    }

    /// <summary>
    /// Gives the time spent (finished step) or elapsed (open step) of step prcsId, with an exceeded
    /// note past the limit. Timeout 1 allows 8 hours; 2 or more allows that many days. Gives ""
    /// when no row matches, the step has no create time, or the timeout is negative, or when the
    /// step is open with timeout 0.
    /// </summary>
    public string CostTime(long runId, int prcsId, int timeout)
    {
        string strSql;
        // Steps with PRCS_FLAG 5 are left out; the highest step numbers come first.
        strSql = @$"SELECT 
						PRCS_ID, 
						CREATE_TIME, 
						END_TIME ,
						TIMEOUT 
						FROM flow_run_process 
						WHERE RUN_ID = '{runId}' 
						 AND COALESCE(PRCS_FLAG, '') <> '5'  
						ORDER BY PRCS_ID DESC ";
        strSql = _entitySqlBuilder.ParseQuerySql(strSql);
        DataView dv = SystemConfig.DBA!.GetDataView(strSql);
        if (dv.Count > 0)
        {
            for (int i = 0; i < dv.Count; i++)
            {
                var PRCS_ID = Conv.ToInt(dv[i]["PRCS_ID"]);
                var TIMEOUT = Conv.ToInt(dv[i]["TIMEOUT"]);
                var CREATE_TIME = Conv.ToDateTime(dv[i]["CREATE_TIME"]);
                var END_TIME = Conv.ToDateTime(dv[i]["END_TIME"]);
                // A step that was never started has no span to measure and is skipped.
                if (CREATE_TIME == DateTime.MinValue)
                    continue;
                if (PRCS_ID == prcsId)
                {
                    if (END_TIME != DateTime.MinValue)
                    {
                        TimeSpan ts = END_TIME.Subtract(CREATE_TIME);
                        string cost = FlowRun.TimeSpanFormat(ts, _stringLocalizer);

                        // Timeout 0 means no limit, so the spent time is returned without any
                        // check.
                        if (timeout == 0)
                            return cost;
                        // Example: a step that took 9 hours with timeout 1 exceeds 8 hours and is
                        // flagged.
                        if (timeout == 1)
                        {
                            if (ts.CompareTo(new TimeSpan(timeout * 8, 0, 0)) > 0)
                                return cost + "<br>(<span class='error'>" + _stringLocalizer["limited_time_exceeded"] + "</span>)";
                            else
                                return cost;
                        }
                        if (timeout == 2)
                        {
                            if (ts.CompareTo(new TimeSpan(timeout * 24, 0, 0)) > 0)
                                return cost + "<br>(<span class='error'>" + _stringLocalizer["limited_time_exceeded"] + "</span>)";
                            else
                                return cost;
                        }
                        if (timeout > 2)
                        {
                            // Example: timeout 3 allows 72 hours, so a step finished after 80
                            // hours is flagged.
                            if (ts.CompareTo(new TimeSpan(timeout * 24, 0, 0)) > 0)
                                return cost + "<br>(<span class='error'>" + _stringLocalizer["limited_time_exceeded"] + "</span>)";
                            else
                                return cost;
                        }
                    }
                    else
                    {
                        // An open step with timeout 0 or less returns nothing here, and the loop
                        // goes on.
                        if (timeout > 0)
                        {
                            var timeSpan = DateTime.Now.Subtract(CREATE_TIME);
                            // Elapsed time is shown as whole days plus two-digit hours; 50 hours
                            // gives 2, the day word, 02, the hour word.
                            string usetimeDays = timeSpan.Days + _stringLocalizer["day"] + timeSpan.Hours.ToString("00") + _stringLocalizer["hour"];

                            TimeSpan ts;

                            if (timeout == 1)
                                ts = new TimeSpan(timeout * 8, 0, 0);
                            else if (timeout == 2)
                                ts = new TimeSpan(timeout * 24, 0, 0);
                            else
                                ts = new TimeSpan(timeout * 24, 0, 0);

                            // Example: timeout 2 allows 48 hours, so a step open for 50 hours is
                            // marked exceeded.
                            if (TimeSpan.Compare(timeSpan, ts) > 0)
                                return usetimeDays + "<br>(<span class='error'>" + _stringLocalizer["limited_time_exceeded"].Value + "</span>)";
                            else
                                return usetimeDays;
                        }
                    }
                }
            }
            // Reached when no row returned a value.
            return "";
        }
        else
            return "";
    }

    /// <summary>
    /// Time from prcsTime until now, in FlowRun's format.
    /// </summary>
    public string TimePass(DateTime prcsTime)
    {
        return FlowRun.TimeSpanFormat(DateTime.Now.Subtract(prcsTime), _stringLocalizer);
    }
}
