/*
 * Serves the mobile page for handing a fixed-process workflow run on to a later step. GET and POST
 * each set the flow menu first, then hand the request to flow.monitor's fixup_forwardModel through
 * MyBase.Desktop, passing this page as the argument. Last, they rebuild the department directory,
 * starting at department 0, into strDeptText. The bound properties carry the posted step, user and
 * notice choices, and the public fields are what the page's markup reads.
 */
using System.Data;
using System.Collections.Generic;
using FenraNia.Code;
using FenraNia.Base;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace FenraNia.Pages.mobile.web.flow.list
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class fixup_forwardModel : PageModel
    {

        private readonly IStringLocalizer<fixup_forwardModel> _stringLocalizer;
        private long longFlowId;
        private string strUserId;
        private string strUserName;

        public fixup_forwardModel(IStringLocalizer<fixup_forwardModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// run_id is bound from the query string on GET as well as from the form on POST. The other
        /// [BindProperty] members have no SupportsGet, so ASP.NET Core fills them only on POST, and
        /// on a GET they keep their defaults.
        /// </summary>
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }

        /// <summary>
        /// strPrcsTo likewise takes the prcs_to query value on GET, not only on POST.
        /// </summary>
        [BindProperty(Name = "prcs_to", SupportsGet = true)]
        public string strPrcsTo { get; set; }
        [BindProperty]
        public string strRealPrcsTo { get; set; }//交办用
        [BindProperty]
        public List<SelectListItem> listFlowPrcs { get; set; }
        [BindProperty]
        public bool isFirstGetDoIt { get; set; }

        [BindProperty]
        public string strToUserId { get; set; }
        [BindProperty]
        public string strHostUserId { get; set; }
        [BindProperty]
        public List<SelectListItem> listHostUserId { get; set; }
        [BindProperty]
        public string strPrcsUserId { get; set; }
        [BindProperty]
        public string strPrcsUserName { get; set; }

        [BindProperty]
        public bool isNotification { get; set; }
        [BindProperty]
        public bool isWorkflowNoticeCreateUser { get; set; }
        [BindProperty]
        public bool isWorkflowNoticeAllUser { get; set; }

        public string strMessage
        {
            get; set;
        }

        public int intPrcsTo;
        public int intUserFilter;
        public int intAutoType;

        public int intUserLock;
        public bool isTopDefault;
        public DataView dvwPassed;

        public string strCurrentPrcsId;
        public string strCurrentPrcsName;
        public string strCurrentUserName;
        public string strSelectFlowPrcs;//选择转交哪个步骤名称
        public string strPrcsMessage;


        private List<SelectListItem> listToUser;//实际转交对象人员
        private bool bolISetToDefaultFirst;
        private string strGoalUserId;
        private string strGoalUser;//实际转交对象人员姓名
        private List<SelectListItem> listHostUser;
        private string strGoalHostUserId;
        private string strGoalHostUserName;
        private bool bolNotification;
        private bool bolNoticeCreateUser;
        private bool bolNoticeAllUser;

        public string strRunName;
        public string strUserPrompt;

        public bool isUserVisible;
        public bool isNotificationVisible;
        public string strLitButton;//当没有权限选人时，提交确认用语

        public string strScript;

        public string strMenu;
        private string strProperty;

        private System.Text.StringBuilder sbDept;//部门通讯录
        public string strDeptText;

        public void OnGet()
        {
            strMenu = MyBase.FlowMenu;
            MyBase.Desktop<FenraNia.Pages.flow.monitor.fixup_forwardModel>(this, desktop => desktop.OnGet());
            // A new builder is made on each request, so strDeptText holds exactly one pass of the
            // directory built from department 0.
            sbDept = new System.Text.StringBuilder();
            ChildDepartment(ref sbDept, 0);
            strDeptText = sbDept.ToString();
        }

        public void OnPost()
        {
            strMenu = MyBase.FlowMenu;
            MyBase.Desktop<FenraNia.Pages.flow.monitor.fixup_forwardModel>(this, desktop => desktop.OnPost());
            // The POST path rebuilds the directory after the delegated handler, so a re-rendered
            // page still has it.
            sbDept = new System.Text.StringBuilder();
            ChildDepartment(ref sbDept, 0);
            strDeptText = sbDept.ToString();
        }

        /// <summary>
        /// Thin wrapper over MyBase.ChildDepartment. The builder is passed by ref, but only its
        /// contents change here and the reference is never reassigned.
        /// </summary>
        private void ChildDepartment(ref System.Text.StringBuilder sbDept, int deptId)
        {
            MyBase.ChildDepartment(sbDept, deptId);
        }

        /// <summary>
        /// Returns MyBase.GetUserNames for the department id unchanged.
        /// </summary>
        private string GetUserNames(int deptId)
        {
            return MyBase.GetUserNames(deptId);
        }

    }
}
