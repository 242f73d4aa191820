/*
 * Emits JavaScript that builds one array per department (deptList1, deptList2 and so on), each
 * holding a select-all option and the department's users who may log in. It also builds a
 * deptListUsers map from the indented department name to that array. OnGet walks the root
 * departments, and ChildDepartment recurses through the whole tree depth-first. The field k
 * numbers the arrays and GetUserNames writes into deptList{k}, so k must be incremented before
 * each GetUserNames call.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using System.Text;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Http.Features;

namespace FenraNia.Pages.flow.list;

[Authorize]
public class org_user_selectModel : PageModel
{
    private readonly IStringLocalizer<org_user_selectModel> _stringLocalizer;

    public org_user_selectModel(IStringLocalizer<org_user_selectModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    #region 接收数据
    [BindProperty(Name = "item", SupportsGet = true)]
    public string strItem { get; set; }
    #endregion

    #region 声明
    private string strItemList;
    #endregion

    public string strDeptUser;
    public StringBuilder sbDept;
    public string strTemp;
    public Int32 k;

    public void OnGet()
    {
        if ((UserPurview.FunctionPurview(this.HttpContext, "95,100", -2) == false))
        {
            Response.Redirect("/login");
            return;
        }

        ViewData["strItem"] = strItem;
        if (strItem != null)
        {
            strItemList = "|" + strItem + ",";
            SystemValue.DataBase.ReadData("DEPARTMENT", "DEPT_ID, DEPT_NAME", "DEPT_PARENT = 0", " ORDER BY ORDER_NO", out DataTable dtbDept);
            // deptList0 is written while k is still 0 and holds only the "clear selection" option.
            strDeptUser = $"\ndeptList{this.k} = new Array();\ndeptList{this.k}[0] = new Option('{_stringLocalizer["label_dept_selected_clear"]}','');\n";
            sbDept = new StringBuilder();
            for (Int32 i = 0; i < dtbDept.Rows.Count; i++)
            {
                this.k = this.k + 1;
                strDeptUser += $"deptList{k} = new Array();\n";
                // Slot 0 of each department array is the "all of this department" option, with the
                // department id as its value.
                strDeptUser += $"deptList{k}[0] = new Option('{_stringLocalizer["label_dept_selected_all"]}','" + dtbDept.Rows[i]["DEPT_ID"] + "');\n";
                // Root department names are used as map keys without any indentation.
                sbDept.Append($"deptListUsers['{GeneralTool.convertHTML(dtbDept.Rows[i]["DEPT_NAME"])}']=deptList{k};");

                strDeptUser += GetUserNames(
                    GeneralTool.StrToInt(Convert.ToString(dtbDept.Rows[i]["DEPT_ID"])));

                // Example: root A gets k = 1, its child A1 gets k = 2 with one prefix step, and
                // A1's own child gets k = 3 with two steps.
                ChildDepartment(
                    GeneralTool.StrToInt(Convert.ToString(dtbDept.Rows[i]["DEPT_ID"])),
                    "┆　　");
            }
        }

        return;
    }

    private void ChildDepartment(int deptId, string strTemp)
    {
        string strClassNo;
        string strSql;

        strSql = $"SELECT DEPT_PARENT, {SystemValue.DataBase.ToField("CLASS_NO")} as CLASS_NO FROM T_DEPARTMENT where DEPT_ID='{deptId}'";

        SystemValue.DataBase.ReadData(strSql, out DataTable dtbDeptChild);
        // This assumes the department row exists; with no row, Rows[0] throws.
        strClassNo = GeneralTool.htmlFilter(Convert.ToString(dtbDeptChild.Rows[0]["CLASS_NO"]));
        SystemValue.DataBase.ReadData
            ("DEPARTMENT",
            "DEPT_ID, DEPT_NAME",
            $"CLASS_NO LIKE '{strClassNo}%' AND DEPT_PARENT = {deptId}",
            " ORDER BY ORDER_NO", out DataTable dtbDept);
        for (Int32 i = 0; i < dtbDept.Rows.Count; i++)
        {
            this.k = k + 1;
            strDeptUser += $"\ndeptList{k} = new Array(); \ndeptList{k}[0] = new Option('{_stringLocalizer["label_dept_selected_all"].Value}','{dtbDept.Rows[i]["DEPT_ID"]}');";

            strDeptUser += GetUserNames(
                GeneralTool.StrToInt(Convert.ToString(dtbDept.Rows[i]["DEPT_ID"])));

            sbDept.Append($"deptListUsers['{strTemp}{GeneralTool.convertHTML(dtbDept.Rows[i]["DEPT_NAME"])}']=deptList{k};");

            ChildDepartment(
                GeneralTool.StrToInt(Convert.ToString(dtbDept.Rows[i]["DEPT_ID"])),
                strTemp + "┆　　");
        }
    }

    private string GetUserNames(int deptId)
    {
        string strUser = "";
        Int32 index;

        // Only users with NOT_LOGIN other than 1 are listed, ordered by USER_NO and then name.
        SystemValue.DataBase.ReadData(
            "USER",
            "USER_ID, USER_NAME",
            "DEPT_ID =" + deptId + " AND NOT_LOGIN <> 1",
            " ORDER BY USER_NO, USER_NAME", out DataTable dtbDeptUser);
        for (Int32 i = 0; i < dtbDeptUser.Rows.Count; i++)
        {
            // Users start at slot 1, because slot 0 of deptList{k} already holds the select-all
            // option.
            index = i + 1;
            strUser += $"deptList{this.k}[{index}] = new Option('{GeneralTool.convertHTML(dtbDeptUser.Rows[i]["USER_NAME"])}','{GeneralTool.convertHTML(dtbDeptUser.Rows[i]["USER_ID"])}');";
        }

        return strUser;
    }
}
