/*
 * Lists, one page at a time, the flow runs the signed-in user takes part in as step holder,
 * starter, input user or previous user. OnGet left-joins T_FLOW_RUN to the user's own
 * T_FLOW_PROCESS rows and fetches one page with a computed STATUS_ID. It then runs a separate
 * COUNT(DISTINCT) with the same filter to size the pager. The public helpers turn names and
 * STATUS_ID into per-row markup.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using FenraNia.Code;

namespace FenraNia.Pages.flow.list;

[Authorize]
public class myModel : PageModel
{
    private readonly IStringLocalizer<myModel> _stringLocalizer;

    public myModel(IStringLocalizer<myModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    #region 接收数据
    [BindProperty(Name = "pager", SupportsGet = true)]
    public long CurrentPage { get; set; }

    #endregion

    #region 声明
    /// <summary>
    /// Ceiling division: 45 items with PageSize 20 gives (45 + 19) / 20 = 3 pages. A PageSize of 0
    /// would divide by zero.
    /// </summary>
    public long TotalPages => (TotalItems + PageSize - 1) / PageSize;
    public long TotalItems = 0;
    public int PageSize = Global.intDefaultPageSize;
    public string strPager;
    public DateTime runStartTime = DateTime.Now;
    #endregion

    public DataTable dtbFlowRun;
    public string strMessage;

    long intPageNo = 0;

    #region OnGet 页面初始化
    public void OnGet()
    {
        if ((UserPurview.FunctionPurview(this.HttpContext, "100", 1) == false))
        {
            Response.Redirect("/login");
            return;
        }

        string strTemp;
        // The bound CurrentPage is copied first, but the next step overwrites it with
        // StrPagerToInt of the raw "pager" query, so that value wins.
        intPageNo = CurrentPage;

        // 获取当前页数
        intPageNo = GeneralTool.StrPagerToInt(Request.Query["pager"]);

        strTemp = "T_FLOW_RUN RUN";
        // The user id is part of the join condition, so PRCS is NULL for runs where the user has
        // no step of their own.
        SystemValue.DataBase.LeftJoin(ref strTemp, "T_FLOW_PROCESS PRCS", $"RUN.RUN_ID = PRCS.RUN_ID AND PRCS.USER_ID = '{SystemValue.StrLoginUserID}'");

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
            $"(CASE WHEN(RUN.RUN_ID = PRCS.RUN_ID AND PRCS.USER_ID = '{SystemValue.StrLoginUserID}') THEN (CASE WHEN({SystemValue.DataBase.RIGHT_EQ("RUN.RUN_NAME", "- 已删除")})  THEN 3 WHEN (RUN.END_TIME = '0000-00-00 00:00:00' OR RUN.END_TIME IS NULL) THEN 0 ELSE 2 END) ELSE 4 END) AS STATUS_ID");

        // PRCS.DELETE_FLAG <> 1 is never true when PRCS is NULL, so rows without a matching step
        // drop out here. That is why the inner join in the count selects the same runs.
        dtbFlowRun = SystemValue.DataBase.GetPageDataTable(strTemp, "DISTINCT RUN.RUN_NAME, " + strFields,
            $"(PRCS.USER_ID = '{SystemValue.StrLoginUserID}' " +
            $" OR RUN.BEGIN_USER = " + $" '{SystemValue.StrLoginUserID}' " +
            $" OR PRCS.INPUT_USER = " + $" '{SystemValue.StrLoginUserID}' " +
            $" OR PRCS.PRE_USER = " + $" '{SystemValue.StrLoginUserID}') " +
            $"  AND PRCS.DELETE_FLAG <> 1 " +
            $"  AND (PRCS.FLOW_PRCS = 0 OR PRCS.FLOW_PRCS is NULL)" +
            $"  AND ({SystemValue.DataBase.RIGHT_EQ("RUN.RUN_NAME", "- 已删除")}" +
            $"  OR COALESCE(PRCS.PRCS_TIME, '{SystemValue.Date0}') = '{SystemValue.Date0}')" +
            $"  AND RUN.END_TIME <> '{SystemValue.Date0}'", "ORDER BY RUN_ID DESC", intPageNo, PageSize);

        strTemp = $"COUNT(DISTINCT PRCS.RUN_ID) " +
                $"AS DATA_COUNT FROM T_FLOW_RUN RUN " +
                $"INNER JOIN T_FLOW_PROCESS PRCS " +
                $"ON RUN.RUN_ID = PRCS.RUN_ID AND PRCS.USER_ID = '{SystemValue.StrLoginUserID}' " +
                $"WHERE (PRCS.USER_ID = '{SystemValue.StrLoginUserID}' " +
                $" OR RUN.BEGIN_USER = " + $" '{SystemValue.StrLoginUserID}' " +
                $" OR PRCS.INPUT_USER = " + $" '{SystemValue.StrLoginUserID}' " +
                $" OR PRCS.PRE_USER = " + $" '{SystemValue.StrLoginUserID}') " +
                $"  AND PRCS.DELETE_FLAG <> 1 " +
                $"  AND (PRCS.FLOW_PRCS = 0 OR PRCS.FLOW_PRCS is NULL)" +
                $"  AND ({SystemValue.DataBase.RIGHT_EQ("RUN.RUN_NAME", "- 已删除")}" +
                $"  OR COALESCE(PRCS.PRCS_TIME, '{SystemValue.Date0}') = '{SystemValue.Date0}')" +
                $"  AND RUN.END_TIME <> '{SystemValue.Date0}'";
        SystemValue.DataBase.ReadData(strTemp, out TotalItems);
        // The page number is cast to int for the pager links; TotalItems comes from the count
        // query just above.
        strPager = Global.MakePagination("flow/list/my", (int)intPageNo, PageSize, 10, TotalItems, "", "", "", 0);
    }
    #endregion

    public string formatUserNameWithDeptName(string userName, string deptName)
    {
        if (deptName.Length > 0)
        {
            // Wraps the department in a small font in brackets: ("Li", "Sales") gives Li<font
            // class="small1">(Sales)</font>. An empty department returns the bare name.
            return string.Format("{0}<font class=\"small1\">({1})</font>", userName, deptName);
        }
        else
        {
            return userName;
        }
    }

    public bool DisplayCallback(long runId)
    {
        // Always true, whatever the run id.
        return true;
    }

    /// <summary>
    /// Status 0 or 2 yields a delete link carrying the run id and starter as attributes. Status 4
    /// yields a localized label, and 3 or any other value yields an empty string.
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
}
