using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using FenraNia.Code;
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.flow.list;


[Authorize]
public class indexModel : PageModel
{
    private readonly IStringLocalizer<indexModel> _stringLocalizer;

    public indexModel(IStringLocalizer<indexModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    #region 接收数据
    /// <summary>
    /// Bound from the "flow_id" query value on GET; OnGet uses it only to mark the matching flow
    /// option as selected and to copy that id into strFlowId.
    /// </summary>
    [BindProperty(Name = "flow_id", SupportsGet = true)]
    public int intFlowId { get; set; }

    [BindProperty]
    public string strFlowId { get; set; }

    [BindProperty]
    public List<SelectListItem> listFlowId { get; set; }
    #endregion

    #region 声明
    public DateTime runStartTime = DateTime.Now;
    #endregion

    private int intUserId = 0;
    private string strUserDeptId = "";
    private List<SelectListItem> listFlowType = new();

    /// <summary>
    /// Filled by OnGet from the AJAX_LIST_RELOAD_INTERVAL parameter row.
    /// </summary>
    public int ajaxInterval;
    /// <summary>
    /// strRunIds, TotalItems and strListText are set only by OnGetList.
    /// </summary>
    public string strRunIds;
    public long TotalItems;
    public string strListText;

    #region OnGetAsync 请求一
    public void OnGet()
    {
        // 1. 权限检查
        if (!UserPurview.FunctionPurview(this.HttpContext, "100", 1))
        {
            Response.Redirect("/login");
            // Returning here skips the database queries once the redirect to /login has been
            // queued.
            return;
        }

        // 2. 设置列表下拉框
        this.listFlowId = new List<SelectListItem>();

        string strWhereFlow = "";
        string strWhereTypeId = "";

        // Users who are not super managers only see flow types from their own list. When SqlIn
        // yields a condition X, the text becomes " (X) AND" so it can lead each per-type clause;
        // an empty result adds no restriction at all.
        if (UserPurview.SuperManager(this.HttpContext) != 1)
        {
            strWhereTypeId = StringTool.SqlIn(UserPurview.FlowTypeId(this.HttpContext), "A.FLOW_TYPE");
            strWhereTypeId = strWhereTypeId.Length > 0 ? " (" + strWhereTypeId + ") AND" : "";
        }

        // Flow types are read in ORDER_NO order, and that order fixes the order of headings in the
        // list.
        DataTable dtbFlowType = SystemValue.DataBase.GetDataTable("T_FLOW_TYPE FLOW_TYPE", "FLOW_TYPE.FLOW_TYPE_ID,FLOW_TYPE.FLOW_TYPE_NAME", "ORDER BY FLOW_TYPE.ORDER_NO ASC");

        SelectListItem item;

        for (int i = 0; i < dtbFlowType.Rows.Count; i++)
        {
            // The heading has value "0" and is disabled, so it cannot be picked. Its text pads the
            // type id to two digits: type 3 gives "03 " followed by the type name.
            item = new SelectListItem()
            {
                Text = $"{GeneralTool.LeftPad(Convert.ToString(dtbFlowType.Rows[i]["FLOW_TYPE_ID"]), 2, '0')} {dtbFlowType.Rows[i]["FLOW_TYPE_NAME"]}",
                Value = "0",
                Disabled = true
            };
            listFlowId.Add(item);

            // The clause is rebuilt from strWhereTypeId on every pass, so conditions from one flow
            // type never carry over into the next type's query.
            strWhereFlow = strWhereTypeId;
            strWhereFlow += $" A.FLOW_TYPE = {dtbFlowType.Rows[i]["FLOW_TYPE_ID"]} AND";

            // A flow is shown either when it has no level limit, or when the user's level id
            // equals B.LEVEL_NO right-padded to the flow's LEVEL_LIMIT.
            strWhereFlow += " (A.LEVEL_LIMIT = 0";

            strWhereFlow += $" OR exists (SELECT rpad(LEVEL_NO, LEVEL_LIMIT, '0')" +
                            $" FROM T_USER U" +
                            $" WHERE U.USER_ID = {SystemValue.int_UserID}" +
                            $" AND U.USER_LEVEL_ID > 0" +
                            $" AND U.USER_LEVEL_ID = ("+ SystemValue.DataBase.ToField("rpad(B.LEVEL_NO, A.LEVEL_LIMIT)") + " )))";

            strWhereFlow += " AND (";

            // A flow with no managing user, dept or privilege is open to everyone. Otherwise the
            // user must be in MANAGE_USER_ID, hold a privilege in MANAGE_PRIV_ID, or belong to a
            // department in MANAGE_DEPT_ID.
            strWhereFlow += $" (A.MANAGE_USER_ID = '' AND A.MANAGE_DEPT_ID = '' AND A.MANAGE_PRIV_ID = 0)" +
                            $" OR (A.MANAGE_USER_ID <> '' AND find_in_set({SystemValue.int_UserID}, A.MANAGE_USER_ID))";

            strWhereFlow += $" OR exists (SELECT * FROM T_USER USER" +
                            $" WHERE USER.USER_ID = {SystemValue.int_UserID}" +
                            $" AND {SystemValue.DataBase.FindInSet("USER.USER_PRIV", "A.MANAGE_PRIV_ID")})";

            strWhereFlow += $" OR (A.MANAGE_DEPT_ID <> '' AND find_in_set({SystemValue.int_UserDeptID}, A.MANAGE_DEPT_ID))";

            strWhereFlow += ")";

            // T_USER B is limited to the current user, so B.LEVEL_NO in the level test is always
            // that user's level.
            DataTable dtbFlow = SystemValue.DataBase.GetDataTable("T_FLOW_TYPE FLOW_TYPE,T_FLOW A,T_USER B",
                                     "A.FLOW_ID,A.FLOW_NAME," +
                                     "A.FLOW_COUNTER," +
                                     "FLOW_TYPE.FLOW_TYPE_ID," +
                                     "FLOW_TYPE.FLOW_TYPE_NAME",
                                     "WHERE " +
                                     "B.USER_ID = " + SystemValue.int_UserID + " AND" +
                                     "  FLOW_TYPE.FLOW_TYPE_ID = A.FLOW_TYPE AND" +
                                     "  A.AUTO_NAME=''=1" + " AND" +
                                     strWhereFlow +
                                     " ORDER BY FLOW_TYPE.ORDER_NO,A.CLASS_ORDER");

            for (int j = 0; j < dtbFlow.Rows.Count; j++)
            {
                // Option text joins the two-digit type id and the four-digit counter: type 3 with
                // counter 12 gives "030012 " followed by the flow name.
                item = new SelectListItem()
                {
                    Text = $"{GeneralTool.LeftPad(Convert.ToString(dtbFlowType.Rows[i]["FLOW_TYPE_ID"]), 2, '0')}{GeneralTool.LeftPad(Convert.ToString(dtbFlow.Rows[j]["FLOW_COUNTER"]), 4, '0')} {dtbFlow.Rows[j]["FLOW_NAME"]}",
                    Value = Convert.ToString(dtbFlow.Rows[j]["FLOW_ID"]),
                };
                if (intFlowId == Convert.ToInt32(dtbFlow.Rows[j]["FLOW_ID"]))
                {
                    item.Selected = true;
                    strFlowId = Convert.ToString(dtbFlow.Rows[j]["FLOW_ID"]);
                }
                listFlowId.Add(item);

            }
        }

        // 3. 读取列表自动刷新间隔
        DataTable dtbTemp = SystemValue.DataBase.GetDataTable("T_PARAMETER PARAM", "PARAM.PARA_VALUE", "PARAM.PARA_NAME = 'AJAX_LIST_RELOAD_INTERVAL'");
        // This assumes the AJAX_LIST_RELOAD_INTERVAL row exists; with no row, Rows[0] throws.
        ajaxInterval = GeneralTool.StrToInt(Convert.ToString(dtbTemp.Rows[0]["PARA_VALUE"]));

    }
    #endregion

    #region OnGetList 请求子表格
    public ActionResult OnGetList()
    {
        string strTemp = "";

        // A missing or non-numeric flowid parses to 0, which means no flow filter is applied.
        int intFlowId = GeneralTool.StrToInt(Request.Query["flowid"]);
        int intStatusId = GeneralTool.StrToInt(Request.Query["status"]);
        // Negative status values are clamped to 0. Only case 0 builds a query, so any other status
        // leaves strTemp empty.
        if (intStatusId <= 0)
        {
            intStatusId = 0;
        }

        switch (intStatusId)
        {
            case 0:
                // The first branch covers top-level steps (FLOW_PRCS = 0) assigned to the user by
                // P.USER_ID, in runs whose END_TIME still equals Date0.
                strTemp = $"SELECT P.RUN_ID, P.PRCS_ID, P.BEGIN_USER, P.INPUT_USER, PRCS_USER FROM T_FLOW_PROCESS P, T_FLOW_RUN R WHERE P.USER_ID = '{SystemValue.StrLoginUserID}' AND P.FLOW_PRCS = 0 AND P.RUN_ID = R.RUN_ID AND R.END_TIME = '{SystemValue.Date0}'";
                if (intFlowId > 0)
                    strTemp += $" AND P.FLOW_ID={intFlowId}";
                // The second branch adds steps with PRCS_FLAG 1, 4, 5 or 6 whose PRCS_USER list
                // contains the user. The next two branches do the same for the user's department
                // (PRCS_DEPT) and privilege (PRCS_PRIV).
                strTemp +=
                    "  UNION " +
                    "  DISTINCT SELECT P.RUN_ID, P.PRCS_ID, P.BEGIN_USER, P.INPUT_USER, PRCS_USER " +
                    "  FROM T_FLOW_PROCESS P,T_USER U,T_FLOW_RUN R " +
                    "  WHERE P.FLOW_PRCS=0 AND P.RUN_ID = R.RUN_ID AND (P.PRCS_FLAG=1 or PRCS_FLAG=4 or P.PRCS_FLAG=5 or P.PRCS_FLAG=6) AND R.END_TIME='" + SystemValue.Date0 + "'" + " AND " + "P.PRCS_USER<>''" +
                    " AND " + SystemValue.DataBase.FindInSet("U.USER_ID", "P.PRCS_USER") + " AND " +
                    "U.USER_ID='" + SystemValue.StrLoginUserID + "' ";
                // Every UNION part has its own WHERE, so the flow filter has to be appended after
                // each part separately.
                if (intFlowId > 0)
                {
                    strTemp = strTemp + " AND P.FLOW_ID=" + intFlowId;
                }

                strTemp +=
                    "  UNION " +
                    "  DISTINCT SELECT P.RUN_ID, P.PRCS_ID, P.BEGIN_USER, P.INPUT_USER, PRCS_USER " +
                    "  FROM T_FLOW_PROCESS P,T_USER U,T_FLOW_RUN R " +
                    "  WHERE P.FLOW_PRCS=0 AND P.RUN_ID = R.RUN_ID AND (P.PRCS_FLAG=1 or PRCS_FLAG=4 or P.PRCS_FLAG=5 or P.PRCS_FLAG=6) AND R.END_TIME='" + SystemValue.Date0 + "'" + " AND " +
                    "P.PRCS_DEPT<>''" +
                    " AND " + SystemValue.DataBase.FindInSet("U.DEPT_ID", "P.PRCS_DEPT") + " AND " +
                    "U.USER_ID='" + SystemValue.StrLoginUserID + "' ";
                if (intFlowId > 0)
                {
                    strTemp = strTemp + " AND P.FLOW_ID=" + intFlowId;
                }

                strTemp +=
                    "  UNION " +
                    "  DISTINCT SELECT P.RUN_ID, P.PRCS_ID, P.BEGIN_USER, P.INPUT_USER, PRCS_USER " +
                    "  FROM T_FLOW_PROCESS P, T_USER U, T_FLOW_RUN R " +
                    "  WHERE P.FLOW_PRCS=0 AND P.RUN_ID = R.RUN_ID AND (P.PRCS_FLAG=1 or PRCS_FLAG=4 or P.PRCS_FLAG=5 or P.PRCS_FLAG=6) AND R.END_TIME='" + SystemValue.Date0 + "'" + " AND " +
                    "P.PRCS_PRIV<>''" +
                    " AND " + SystemValue.DataBase.FindInSet("U.USER_PRIV", "P.PRCS_PRIV") + " AND " +
                    "U.USER_ID='" + SystemValue.StrLoginUserID + "'";
                if (intFlowId > 0)
                {
                    strTemp = strTemp + " AND P.FLOW_ID=" + intFlowId;
                }

                // This ORDER BY applies to the result of the whole union, not only to its last
                // part.
                strTemp += " ORDER BY RUN_ID, PRCS_ID";

                break;
        }
        SystemValue.DataBase.ReadData(strTemp, out DataTable dtbRun);
        // Run ids are de-duplicated, but TotalItems counts rows. Rows for runs 5, 5 and 7 give
        // "5,7" with TotalItems 3.
        strRunIds = string.Join(",", dtbRun.Rows.Cast<DataRow>().Select(row => row["RUN_ID"]).Distinct());
        TotalItems = dtbRun.Rows.Count;
        // Each row becomes a <tr> holding the run id, the step id and the starter's name. The name
        // is looked up in the login language and HTML-converted.
        strListText = string.Concat(dtbRun.Rows.Cast<DataRow>().Select(row =>
            $"<tr><td>{row["RUN_ID"]}</td><td>{row["PRCS_ID"]}</td><td>{GeneralTool.convertHTML(FenraNia.User.GetUserName(Convert.ToString(row["BEGIN_USER"]), Global.strLoginLanguageId))}</td></tr>"));
        return Content(strListText, "text/html");
    }
    #endregion
}
