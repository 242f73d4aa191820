using FenraNia.Code;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.flow.list;

[Authorize]
public class todo_idModel : PageModel
{

    #region 接收数据
    [BindProperty(Name = "flow_id", SupportsGet = true)]
    public int intFlowId { get; set; }

    #endregion

    #region 声明

    int intFlowTypeId;

    #endregion

    public ActionResult OnGetAsync()
    {
        // 获取当前用户权限

        if ((UserPurview.FunctionPurview(this.HttpContext, "100", 1) == false))
        {
            Response.Redirect("/login");
            // EmptyResult lets the queued redirect to /login stand as the whole response.
            return new EmptyResult();
        }

        intFlowId = GeneralTool.StrToInt(Request.Query["flow_id"]);

        ViewData["ListTodo"] = string.Empty;
        string strStructure = "TodoStructure";
        DataTable dtbTemp;
        SystemValue.DataBase.ReadData("T_USER", "USER_SORT", " USER_ID = " + UserPurview.GetLoginUserId(this.HttpContext), out dtbTemp);
        // This assumes the user's row exists; with no row, Rows[0] throws.
        if (Convert.ToString(dtbTemp.Rows[0]["USER_SORT"]) == "1")
        {
            strStructure = "TodoStructure2";
        }

        else
        {
            return RedirectToPage("./todo_list");
        }

        return RedirectToPage(strStructure);
    }
}
