using System.Web;
using System.Security.Claims;
using System.Collections.Generic;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Brasator;
using Brasator.Textbox;
using Brasator.FenraNia;
using static Brasator.Task.Approval;

namespace FenraNia.Pages.flow.type
{
    /// <summary>
    /// Every handler on this page, including the named ones, needs an authenticated user; anonymous
    /// requests are challenged before any handler runs.
    /// </summary>
    [Authorize]
    public class step_editModel : PageModel
    {
        private readonly IConfiguration _configuration;
        private readonly IStringLocalizer<step_editModel> _stringLocalizer;
        private int intOldUserDuty;
        private int intOldFlowPriv;
        private string strOldGroupPriv;
        private string strOldDeptPriv;
        private string strOldRolePriv;
        private string strOldLevelPriv;
        private List<ListboxItem> listPrcsTo = new List<ListboxItem>();
        private List<ListboxItem> listPrcsFrom = new List<ListboxItem>();
        public string[] listBoxbarItems;
        private List<SelectListItem> listForms = new List<SelectListItem>();
        private string ttmp;
        private List<SelectListItem> listFormsAttach = new List<SelectListItem>();
        private string strFormsAttachId;
        private string strFormsAttachFileName;
        private string strBeginPrcsId;
        private string strBeginPrcsName;
        private bool isFromChange = false;
        private string ttmpfrom;
        private string strFormsPrintSetting;
        private string strFormsPrintControl;
        private string strFormsPrintControlCheck;
        private string strFormsSign1;
        private string strFormsSign2;
        private string strFormsSign3;
        private string strFormsSign4;
        private string strFormsSign5;
        private string strFormsSign6;
        private List<SelectListItem> listFormsVerifyTypePlus = new List<SelectListItem>();
        private List<SelectListItem> listFormsVerifyTypeMinus = new List<SelectListItem>();
        private string strFormsVerifyTypePlus;
        private string strFormsVerifyTypeMinus;
        private string strFormsVerifyTypePlusName;
        private string strFormsVerifyTypeMinusName;
        public string strFlowName;
        public string strMessage;
        public step_editModel(IConfiguration cfg, IStringLocalizer<step_editModel> stringLocalizer)
        {
        }

        /// <summary>
        /// SupportsGet lets flow_id, id and graph bind from the query string on GET as well, so
        /// links into this page depend on these exact key names, not the property names.
        /// </summary>
        [BindProperty(Name = "flow_id", SupportsGet = true)]
        public int intFlowId { get; set; }

        /// <summary>
        /// If the request carries no id, or one that is not a number, this stays 0.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public int intProcessId { get; set; }

        [BindProperty(Name = "graph", SupportsGet = true)]
        public string strGraph { get; set; }

        /// <summary>
        /// Members without SupportsGet bind only on POST, so during GET they stay at their defaults
        /// until code sets them.
        /// </summary>
        [BindProperty]
        public string strPrcsId { get; set; }

        [BindProperty]
        public string strPrcsName { get; set; }

        [BindProperty]
        public string dataPrcsTo { get; set; }

        /// <summary>
        /// A list binds from indexed keys such as listPrcsToLeft[0].x, so the page must post
        /// matching names.
        /// </summary>
        [BindProperty]
        public List<ListboxItem> listPrcsToLeft { get; set; }

        [BindProperty]
        public List<ListboxItem> listPrcsToRight { get; set; }

        [BindProperty]
        public List<SelectListItem> listApprovalFormId { get; set; }

        [BindProperty]
        public string strApprovalFormId { get; set; }

        [BindProperty]
        public List<SelectListItem> listApprovalItemId { get; set; }

        [BindProperty]
        public string strApprovalItemId { get; set; }

        [BindProperty]
        public string strUserFilter { get; set; }

        [BindProperty]
        public string strAutoType { get; set; }

        [BindProperty]
        public string strUserLock { get; set; }

        /// <summary>
        /// If the posted data has no value for this field, it keeps true rather than false.
        /// </summary>
        [BindProperty]
        public bool isTopDefault { get; set; } = true;

        [BindProperty]
        public string strAutoUserOp { get; set; }

        [BindProperty]
        public string strAutoUserOpName { get; set; }

        [BindProperty]
        public string strAutoUser { get; set; }

        [BindProperty]
        public string strAutoUserName { get; set; }

        [BindProperty]
        public string strComment { get; set; }

        [BindProperty]
        public string strTurnPriv { get; set; }

        [BindProperty]
        public string strAllowBack { get; set; }

        [BindProperty]
        public string strTimeout { get; set; }

        [BindProperty]
        public string strFormsTitle { get; set; }

        [BindProperty]
        public string strFormsId { get; set; }

        [BindProperty]
        public List<SelectListItem> listFormsId { get; set; }

        [BindProperty]
        public List<SelectListItem> listFormsVerifyType { get; set; }

        [BindProperty]
        public string strFormsVerifyType { get; set; }

        [BindProperty]
        public string strFormsAttach { get; set; }

        [BindProperty]
        public string strFormsBeginUser { get; set; }

        [BindProperty]
        public string strFormsBeginUserNames { get; set; }

        public void OnGet()
        {
        }

        /// <summary>
        /// Razor Pages routes a POST with handler=Save here.
        /// </summary>
        public ActionResult OnPostSave()
        {
            return null;
        }

        /// <summary>
        /// Razor Pages routes a GET with handler=SelectFormItemList here, and that GET also fills
        /// the SupportsGet members.
        /// </summary>
        public ActionResult OnGetSelectFormItemList()
        {
            return null;
        }
    }
}
