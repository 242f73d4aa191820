/*
 * Mobile page for entrusting a free-process run to another user. GET and POST set the flow menu,
 * hand the request to flow.monitor's free_entrustModel through MyBase.Desktop, and then build the
 * department directory from department 0 into strDeptText. ToId is a plain [BindProperty], so only
 * a POST fills it, while run_id is also read from the query string on GET.
 */
using System.Data;
using FenraNia.Code;
using FenraNia.Base;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;

namespace FenraNia.Pages.mobile.web.flow.list
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class free_entrustModel : PageModel
    {
        private readonly IStringLocalizer<free_entrustModel> _stringLocalizer;
        private long longFlowId;
        private string strUserId;

        public free_entrustModel(IStringLocalizer<free_entrustModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }

        [BindProperty]
        public string ToId { get; set; }

        public string strRunName;
        public DataView dvwPassed;

        public string strCurrentPrcsId;

        public string strMenu;

        public string strMessage;

        private System.Text.StringBuilder sbDept;//部门通讯录
        public string strDeptText;

        public void OnGet()
        {
            strMenu = MyBase.FlowMenu;
            MyBase.Desktop<FenraNia.Pages.flow.monitor.free_entrustModel>(this, desktop => desktop.OnGet());
            // A fresh builder on each request keeps the directory text to a single copy.
            // ChildDepartment fills it through MyBase.ChildDepartment.
            sbDept = new System.Text.StringBuilder();
            ChildDepartment(ref sbDept, 0);
            strDeptText = sbDept.ToString();
        }

        public void OnPost()
        {
            strMenu = MyBase.FlowMenu;
            MyBase.Desktop<FenraNia.Pages.flow.monitor.free_entrustModel>(this, desktop => desktop.OnPost());
            // Rebuilt after the delegated POST handler so the re-rendered page still lists
            // departments.
            sbDept = new System.Text.StringBuilder();
            ChildDepartment(ref sbDept, 0);
            strDeptText = sbDept.ToString();
        }

        private void ChildDepartment(ref System.Text.StringBuilder sbDept, int deptId)
        {
            MyBase.ChildDepartment(sbDept, deptId);
        }

        /// <summary>
        /// Passes the department id straight to MyBase.GetUserNames and returns its result.
        /// </summary>
        private string GetUserNames(int deptId)
        {
            return MyBase.GetUserNames(deptId);
        }

    }
}
