/*
 * Mobile page for forwarding a free-process run to a next user. GET and POST set the flow menu,
 * pass the request to flow.monitor's free_forwardModel through MyBase.Desktop with this page as
 * the argument, and then build the department directory from department 0 into strDeptText. run_id
 * binds on both GET and POST.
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
    [Authorize]
    [ValidateAntiForgeryToken]
    public class free_forwardModel : PageModel
    {
        private readonly IStringLocalizer<free_forwardModel> _stringLocalizer;
        private long longFlowId;
        private string strUserId;

        public free_forwardModel(IStringLocalizer<free_forwardModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }

        /// <summary>
        /// ToId has no SupportsGet, so it is filled only from a posted form and stays null on GET.
        /// </summary>
        [BindProperty]
        public string ToId { get; set; }

        public string strRunName;
        public DataView dvwPassed;

        public string strCurrentPrcsId;
        public string strCurrentUserName;
        public string strNextPrcsId;

        public string strMenu;

        public string strMessage;

        private System.Text.StringBuilder sbDept;//部门通讯录
        public string strDeptText;

        public void OnGet()
        {
            strMenu = MyBase.FlowMenu;
            MyBase.Desktop<FenraNia.Pages.flow.monitor.free_forwardModel>(this, desktop => desktop.OnGet());
            // A new builder per request means the directory text is never appended twice within
            // one response.
            sbDept = new System.Text.StringBuilder();
            ChildDepartment(ref sbDept, 0);
            strDeptText = sbDept.ToString();
        }

        public void OnPost()
        {
            strMenu = MyBase.FlowMenu;
            MyBase.Desktop<FenraNia.Pages.flow.monitor.free_forwardModel>(this, desktop => desktop.OnPost());
            // Built after the delegated POST handler so the re-rendered page keeps its directory.
            sbDept = new System.Text.StringBuilder();
            ChildDepartment(ref sbDept, 0);
            strDeptText = sbDept.ToString();
        }

        private void ChildDepartment(ref System.Text.StringBuilder sbDept, int deptId)
        {
            MyBase.ChildDepartment(sbDept, deptId);
        }

        private string GetUserNames(int deptId)
        {
            return MyBase.GetUserNames(deptId);
        }

    }
}
