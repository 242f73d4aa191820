/*
 * Shows the signed-in user's unfinished runs together with the filter drop-down used by the flow
 * query pages. OnGet checks permission and builds a UNION of flow types and visible flows, using
 * the same visibility rules as the flow list page. It then sets ViewData from the system default
 * page, fills listIdOptions with the fixed entries 4, 5 and 6 and the flow rows, and records the
 * return URL in the session. Last, it loads the runs and their count. The Display helpers compute
 * per-row text: the current step name, the callback flag and the delete link.
 */
using FenraNia.Code;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.flow.list;

[Authorize]
public class recentModel : PageModel
{
    private readonly IStringLocalizer<recentModel> _stringLocalizer;

    public recentModel(IStringLocalizer<recentModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    #region 接收数据
    [BindProperty(Name = "id", SupportsGet = true)]
    public string strId { get; set; }

    [BindProperty]
    public List<SelectListItem> listIdOptions { get; set; } = [];

    #endregion

    #region 声明
    public DateTime runStartTime = DateTime.Now;
    #endregion

    public long TotalItems = 0;
    public DataTable dtbFlowRun;
    public string strMessage;

    /// <summary>
    /// Left empty for super managers. Otherwise it holds " (X) AND" for their flow types, inserted
    /// after the user test in strSqlTemp.
    /// </summary>
    private string strWhereTypeId = "";
    private List<SelectListItem> listFlowOptions;

    #region 请求一
    public void OnGet()
    {
        if ((UserPurview.FunctionPurview(this.HttpContext, "100", 1) == false))
        {
            Response.Redirect("/login");
            return;
        }

        string strTemp;
        string strSqlFlow, strSqlTemp;

        if (UserPurview.SuperManager(this.HttpContext) != 1)
        {
            strWhereTypeId = StringTool.SqlIn(UserPurview.FlowTypeId(this.HttpContext), "FLOW_TYPE_ID");
            strWhereTypeId = strWhereTypeId.Length > 0 ? " (" + strWhereTypeId + ") AND" : "";
        }

        // Flow types appear as rows whose FLOW_ID is the type id and whose CLASS_ORDER is 0.
        // Within one ORDER_NO, the type row therefore sorts before flows with a CLASS_ORDER above
        // 0.
        strSqlFlow = "SELECT FLOW_ID, FLOW_NAME FROM (SELECT " +
            "FLOW_TYPE_ID AS FLOW_ID, " +
            $"FLOW_TYPE_NAME AS FLOW_NAME, ORDER_NO, 0 AS CLASS_ORDER " +
            $"FROM T_FLOW_TYPE";

        // The flow half repeats the level-limit and manager tests of the flow list page, joined to
        // the current user as T_USER B.
        strSqlTemp = "SELECT " +
                "A.FLOW_ID," +
                $"A.FLOW_NAME, FLOW_TYPE.ORDER_NO, A.CLASS_ORDER " +
                "FROM T_FLOW A, T_FLOW_TYPE FLOW_TYPE, T_USER B " +
                $"WHERE B.USER_ID = {SystemValue.int_UserID} AND" + strWhereTypeId +
                " A.FLOW_TYPE=FLOW_TYPE.FLOW_TYPE_ID" +
                $" AND A.AUTO_NAME = ''" +
                $" AND (A.LEVEL_LIMIT = 0" +
                $" OR exists (SELECT rpad(LEVEL_NO, LEVEL_LIMIT, '0') FROM T_USER U WHERE U.USER_ID = {SystemValue.int_UserID} AND U.USER_LEVEL_ID > 0 AND U.USER_LEVEL_ID = (" + SystemValue.DataBase.ToField("rpad(B.LEVEL_NO, A.LEVEL_LIMIT)") + " )))" +
                " AND (" +
                $"    (A.MANAGE_USER_ID = '' AND A.MANAGE_DEPT_ID = '' AND A.MANAGE_PRIV_ID = 0)" +
                $" OR (A.MANAGE_USER_ID <> '' AND find_in_set({SystemValue.int_UserID}, A.MANAGE_USER_ID))" +
                $" OR exists (SELECT * FROM T_USER USER WHERE USER.USER_ID = {SystemValue.int_UserID}" +
                " AND " + SystemValue.DataBase.FindInSet("USER.USER_PRIV", "A.MANAGE_PRIV_ID") + ")" +
                $" OR (A.MANAGE_DEPT_ID <> '' AND find_in_set({UserPurview.GetUserDeptId(this.HttpContext)}, A.MANAGE_DEPT_ID))" +
                $" )";

        // This closes the derived table as FLOW, and the ORDER BY applies to both halves together.
        strSqlFlow += " UNION " + strSqlTemp + ") FLOW ORDER BY FLOW.ORDER_NO, FLOW.CLASS_ORDER";

        switch (SystemValue.int_DefaultPage)
        {
            case 1:
                ViewData["MyRun"] = _stringLocalizer["label_btn_flow_query_my_run"];
                ViewData["PageUrl"] = "my.html";
                break;
            case 2:
                ViewData["MyTask"] = _stringLocalizer["label_btn_flow_query_my_todo"];
                ViewData["PageUrl"] = "todo_id.html";
                break;
            case 3:
                ViewData["MyRun"] = _stringLocalizer["label_btn_flow_query_my_run"];
                ViewData["PageUrl"] = "my.html";
                break;
            case 4:
                ViewData["NewTask"] = _stringLocalizer["label_btn_flow_query_my_todo"];
                ViewData["PageUrl"] = "todo_id.html";
                break;
            default:
                ViewData["MyTask"] = _stringLocalizer["label_btn_flow_query_my_todo"];
                ViewData["PageUrl"] = "todo_id.html";
                break;
        }

        // The "all categories" entry is added only when the query has no id, and strId is reset to
        // "" so none of the later options match.
        if (string.IsNullOrEmpty(Request.Query["id"]))
        {
            listIdOptions.Add(new SelectListItem
            {
                Text = _stringLocalizer["label_btn_flow_query_all_categories"],
                Value = ""
            });
            strId = "";
        }

        // The fixed entries 4, 5 and 6 are pre-selected when strId holds that value.
        listIdOptions.Add(new SelectListItem
        {
            Text = _stringLocalizer["label_btn_flow_query_my_todo_recent"],
            Value = "4",
            Selected = strId == "4"
        });
        listIdOptions.Add(new SelectListItem
        {
            Text = _stringLocalizer["label_btn_flow_query_my_run_recent"],
            Value = "5",
            Selected = strId == "5"
        });
        listIdOptions.Add(new SelectListItem
        {
            Text = _stringLocalizer["label_btn_flow_query_my_auth"],
            Value = "6",
            Selected = strId == "6"
        });


        SystemValue.DataBase.ReadData(strSqlFlow, out DataTable dtbFlow);
        // Each flow or type row becomes an option, selected when its FLOW_ID text equals strId.
        for (int i = 0; i < dtbFlow.Rows.Count; i++)
        {
            listIdOptions.Add(new SelectListItem
            {
                Text = dtbFlow.Rows[i]["FLOW_NAME"].ToString(),
                Value = dtbFlow.Rows[i]["FLOW_ID"].ToString(),
                Selected = strId == dtbFlow.Rows[i]["FLOW_ID"].ToString()
            });
        }

        // This resets the timer just before the run queries begin.
        runStartTime = DateTime.Now;

        // 利用会话变量记录表格返回的页面
        HttpContext.Session.SetString("SYS_LIST_REFERER", GeneralTool.GetLastUrl(Request));
        strTemp = "T_FLOW_RUN RUN";
        SystemValue.DataBase.OuterJoin(ref strTemp, "T_FLOW_PROCESS PRCS", $"RUN.RUN_ID = PRCS.RUN_ID AND PRCS.USER_ID = '{SystemValue.StrLoginUserID}'");

        string strFields =
            DataBaseAccess.CombinString(", ",
            "RUN.FLOW_ID",
            "RUN.FLOW_NAME",
            "RUN.BEGIN_NAME",
            "RUN.BEGIN_TIME",
            "RUN.RUN_ID",
            "RUN.END_TIME",
            "RUN.CREATE_NAME",
            "RUN.BEGIN_USER",
            $"(CASE WHEN (RUN.RUN_ID = PRCS.RUN_ID AND PRCS.USER_ID = '{SystemValue.StrLoginUserID}') THEN " +
            $"(CASE WHEN ({SystemValue.DataBase.RIGHT_EQ("RUN.RUN_NAME", "- 已删除")}) " +
            $"THEN 3 " +
            $"WHEN (RUN.END_TIME = '0000-00-00 00:00:00' OR RUN.END_TIME IS NULL) THEN 0 ELSE 2 END) ELSE 4 END) AS STATUS_ID");

        // GetPageDataTable is called here without a page number or page size.
        dtbFlowRun = SystemValue.DataBase.GetPageDataTable(
            strTemp, "DISTINCT RUN.RUN_NAME, " + strFields,
            $"(PRCS.USER_ID = '{SystemValue.StrLoginUserID}' " +
            $" OR RUN.BEGIN_USER = " + $" '{UserPurview.GetLoginUserId(this.HttpContext)}' " +
            $" OR PRCS.INPUT_USER = " + $" '{UserPurview.GetLoginUserId(this.HttpContext)}' " +
            $" OR PRCS.PRE_USER = " + $" '{UserPurview.GetLoginUserId(this.HttpContext)}') " +
            $"  AND PRCS.DELETE_FLAG <> 1 " +
            $"  AND (PRCS.FLOW_PRCS = 0 OR PRCS.FLOW_PRCS is NULL)" +
            $"  AND ({SystemValue.DataBase.RIGHT_EQ("RUN.RUN_NAME", "- 已删除")}" +
            $"  OR COALESCE(PRCS.PRCS_TIME, '{SystemValue.Date0}') = '{SystemValue.Date0}')" +
            $"  AND RUN.END_TIME <> '{SystemValue.Date0}'", "ORDER BY RUN.RUN_ID DESC");

        strTemp = $"COUNT(DISTINCT PRCS.RUN_ID) " +
                            $"AS DATA_COUNT " +
                            $"FROM T_FLOW_RUN RUN " +
                            $"INNER JOIN T_FLOW_PROCESS PRCS " +
                            $"ON RUN.RUN_ID = PRCS.RUN_ID " +
                            $"AND PRCS.USER_ID = '{SystemValue.StrLoginUserID}' " +
                            $"WHERE (PRCS.USER_ID = '{SystemValue.StrLoginUserID}' " +
                            $"OR RUN.BEGIN_USER = " + $" '{UserPurview.GetLoginUserId(this.HttpContext)}' " +
                            $"OR PRCS.PRE_USER = " + $" '{UserPurview.GetLoginUserId(this.HttpContext)}') " +
                            $"  AND PRCS.DELETE_FLAG <> 1 " +
                            $"  AND (PRCS.FLOW_PRCS = 0 OR PRCS.FLOW_PRCS is NULL)" +
                            $"  AND ({SystemValue.DataBase.RIGHT_EQ("RUN.RUN_NAME", "- 已删除")}" +
                            $"  OR COALESCE(PRCS.PRCS_TIME, '{SystemValue.Date0}') = '{SystemValue.Date0}')" +
                            $"  AND RUN.END_TIME <> '{SystemValue.Date0}'";

        // The count is read into TotalItems as a single value.
        SystemValue.DataBase.ReadData(strTemp, out TotalItems);
    }
    #endregion

    #region 显示函数
    public string formatUserNameWithDeptName(string userName, string deptName)
    {
        if (deptName.Length > 0)
        {
            return string.Format("{0}<font class=\"small1\">({1})</font>", userName, deptName);
        }
        else
        {
            return userName;
        }
    }

    /// <summary>
    /// Returns the current step's name and handler for a run as "step&lt;BR&gt;user", with a NULL
    /// part shown as an empty string.
    /// </summary>
    public string DisplayNowPrcsName(long runId)
    {
        var dba = SystemValue.DataBase;
        string strString = "T_FLOW_PROCESS PRCS";
        string strInnerJoin = "T_USER USER";
        // NVL with unaliased tables is the default. DBType 1 and 4 switch to AS aliases with
        // IFNULL, and 2 switches to coalesce; any other type keeps the defaults.
        string strSQLString = "NVL";

        switch (SystemValue.DataBase.DBType)
        {
            case 1:
                strString = "T_FLOW_PROCESS AS PRCS ";
                strInnerJoin = "T_USER AS USER";
                strSQLString = "IFNULL";
                break;
            case 2:
                strString = "T_FLOW_PROCESS PRCS ";
                strInnerJoin = "T_USER USER";
                strSQLString = "coalesce";
                break;
            case 4:
                strString = "T_FLOW_PROCESS AS PRCS ";
                strInnerJoin = "T_USER AS USER";
                strSQLString = "IFNULL";
                break;
        }

        dba.InnerJoin(ref strString, strInnerJoin, "USER.USER_ID = PRCS.PRCS_USER");
        // Pieces are joined with ||, so a step "Approve" held by "Li" gives "Approve<BR>Li".
        string strTemp = $"{strSQLString}(PRCS.PRCS_NAME, '') || '<BR>' || {strSQLString}(PRCS.PRCS_USER_NAME, '') AS NOW_PRCS_NAME";

        // strSQLString is reused as the WHERE clause: only top-level steps of this run whose
        // PRCS_FLAG is not 3.
        strSQLString = $"PRCS.RUN_ID = {runId} AND (PRCS.FLOW_PRCS = 0 OR PRCS.FLOW_PRCS is NULL) AND PRCS.PRCS_FLAG != 3";

        dba.ReadData(strString, strTemp, strSQLString, out string nowPrcsName);
        return nowPrcsName;
    }

    public bool DisplayCallback(long runId)
    {
        DataTable dtbTemp;
        bool bolFather, bolChild;
        bolFather = false;
        bolChild = false;

        int intTemp;

        try
        {
            // Any failure to read or convert hidAutoFeedback becomes -1. That includes a request
            // carrying no form data, such as a GET, where reading Request.Form throws.
            intTemp = Convert.ToInt32(Request.Form["hidAutoFeedback"]);
        }
        catch
        {
            intTemp = -1;
        }
        // A negative value returns true without querying T_FLOW_TO_FLOW.
        if (intTemp < 0)
        {
            return true;
        }
        // The result is true only when the run appears both as a FATHER_RUN and as a CHILD_RUN;
        // either alone gives false.
        SystemValue.DataBase.ReadData("SELECT RUN_ID FROM T_FLOW_TO_FLOW WHERE FATHER_RUN = " + runId, out dtbTemp);
        if (dtbTemp.Rows.Count > 0)
        {
            bolFather = true;
        }
        SystemValue.DataBase.ReadData("SELECT RUN_ID FROM T_FLOW_TO_FLOW WHERE CHILD_RUN = " + runId, out dtbTemp);
        if (dtbTemp.Rows.Count > 0)
        {
            bolChild = true;
        }
        if (bolFather && bolChild)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Same mapping as on the my page: a delete link for status 0 or 2, a label for 4, and an empty
    /// string otherwise.
    /// </summary>
    public string DisplayDeleteWork(long runId, string beginUser, int status)
    {
        switch (status)
        {
            case 0:
            case 2:
                return "<a class=\"DeleteAction\" href=\"\" run_id=" + runId + " begin_user='" + beginUser + "'>" + _stringLocalizer["label_filter_status_delete"] + "</a>";
            case 4:
                return _stringLocalizer["label_transpond_mode_to_charge"];
            default:
                return string.Empty;
        }
    }
    #endregion
}
