/*
 * Produces the JavaScript statements that fill the listSelectDept options with the departments the
 * user may view. OnGet checks the function permission and picks the department id list from
 * UserPurview, depending on whether the item text names the mail field. If that list is empty it
 * writes an alert-and-back script instead. It then emits each root department followed by its
 * direct children from ChildDepartment. The index field numbers the options across both methods,
 * so ChildDepartment must run after OnGet has incremented index for the parent.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using System.Text;
using System.Text.Encodings.Web;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.HttpOverrides;

namespace FenraNia.Pages.flow.list;



[Authorize]

public class org_dept_selectModel : PageModel
{
    private readonly IStringLocalizer<org_dept_selectModel> _stringLocalizer;

    public org_dept_selectModel(IStringLocalizer<org_dept_selectModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    #region 接收数据
    [BindProperty(Name = "item", SupportsGet = true)]
    public string strItem { get; set; }
    #endregion

    #region 声明
    string strItemList;
    #endregion

    int index;
    string strTemp, strClassName;
    public string strDeptList;
    public StringBuilder sbDept;
    public string strDeptText;

    public void OnGet()
    {
        if ((UserPurview.FunctionPurview(this.HttpContext, "95,100", -2) == false))
        {
            Response.Redirect("/login");
            return;
        };

        sbDept = new StringBuilder();
        string strItemList;
        Int32 deptKindId;

        deptKindId = 0;

        ViewData["strItem"] = strItem;

        if (strItem != null)
        {
            // The item is wrapped as "|item," but only a plain substring test for
            // listedtMailUserItemNames is made on it.
            strItemList = $"|{strItem},";
            if (strItemList.Contains("listedtMailUserItemNames"))
            {
                strDeptList = UserPurview.DeptPrivArrangeInList(this.HttpContext, 20);
                if (strDeptList.Length == 0)
                {
                    // The script goes straight into the response, and returning stops the option
                    // list from being built.
                    Response.Write(Responses.ScriptStart + "alert('" + _stringLocalizer["msg_no_dept_purview_mail_query"] + "');history.back();" + Responses.ScriptStop);
                    return;
                }
            }
            else
            {
                strDeptList = UserPurview.DeptPrivArrangeInList(this.HttpContext, 0);
                if (strDeptList.Length == 0)
                {
                    Response.Write(Responses.ScriptStart + "alert('" + _stringLocalizer["msg_no_dept_purview_org_query"] + "');history.back();" + Responses.ScriptStop);
                    return;
                }
            }

            // Reads the department names for the allowed ids, falling back to the label_org text.
            strDeptText = SystemValue.DataBase.ExecuteScalar("DEPARTMENT", "DEPT_NAME", "DEPT_ID in (" + strDeptList + ")", "", _stringLocalizer["label_org"]);

            sbDept = new StringBuilder();
            SystemValue.DataBase.ReadData("DEPARTMENT", "DEPT_ID, DEPT_NAME", "DEPT_ID in (" + strDeptList + ") AND DEPT_PARENT = 0", " ORDER BY ORDER_NO", out DataTable dtbDept);
            index = 0;
            for (int i = 0; i < dtbDept.Rows.Count; i++)
            {
                sbDept.Append($"listSelectDept.options[{index}] = new Option('{ GeneralTool.convertHTML(dtbDept.Rows[i]["DEPT_NAME"])}','{dtbDept.Rows[i]["DEPT_ID"]}');");
                index++;
                // deptKindId is always 0 here, so children always get the second, shorter prefix.
                ChildDepartment(ref this.sbDept, GeneralTool.StrToInt(Convert.ToString(dtbDept.Rows[i]["DEPT_ID"])), deptKindId == 1 ? "┆　　" : "　");
            }
        }

        return;
    }

    private void ChildDepartment(ref StringBuilder sbDept, int deptId, string strTemp)
    {
        string strSql;
        string strClassNo;

        // Reads the parent's own CLASS_NO first, so children can be matched by CLASS_NO prefix.
        // This assumes the department row exists; with no row, Rows[0] throws.
        strSql = "SELECT DEPT_PARENT, " + SystemValue.DataBase.ToField("CLASS_NO") + $" AS CLASS_NO FROM T_DEPARTMENT WHERE DEPT_ID = '{deptId}'";
        SystemValue.DataBase.ReadData(strSql, out DataTable dtbDeptChild);
        strClassNo = GeneralTool.htmlFilter(Convert.ToString(dtbDeptChild.Rows[0]["CLASS_NO"]));

        // Only one level of children is added, and only those whose ids are in strDeptList. There
        // is no recursion below them.
        SystemValue.DataBase.ReadData("DEPARTMENT", "DEPT_ID, DEPT_NAME", $"CLASS_NO LIKE '{strClassNo}%' AND DEPT_PARENT = {deptId} AND DEPT_ID IN ({strDeptList})", $" ORDER BY ORDER_NO", out DataTable dtbDept);
        for (int i = 0; i < dtbDept.Rows.Count; i++)
        {
            // Child names are JavaScript-encoded and prefixed with strTemp for indentation,
            // whereas root names go through convertHTML.
            sbDept.Append($"listSelectDept.options[{index}] = new Option('{strTemp}{JavaScriptEncoder.Default.Encode(Convert.ToString(dtbDept.Rows[i]["DEPT_NAME"]))}','{dtbDept.Rows[i]["DEPT_ID"]}');");
            index++;
        }
    }
}
