using System.Collections.Generic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using FenraNia.Code;

namespace FenraNia.Pages.flow.type
{
    /// <summary>
    /// Requests without an authenticated user are challenged before any handler runs.
    /// </summary>
    [Authorize]
    public class step_editable_fieldsModel : PageModel
    {
        private readonly IStringLocalizer<step_editable_fieldsModel> _stringLocalizer;

        private int shortcut_context_flowtype;
        private int shortcut_context_flowview;
        private string shortcut_context_appcode;

        public string strFlowName;
        public string strPrcsId;
        public string strPrcsName;

        private bool privEditPrcName;
        private bool privEditPrcLevel;
        private bool privEditPrcShowForm;
        private bool privEditAttach;
        private bool privEditForm;
        private bool privEditForm2;
        private bool privEditForm3;
        private bool privEditHidden;
        private bool privEditHidden2;
        private bool privEditHidden3;

        private List<SelectListItem> listForm;
        private List<SelectListItem> listForm2;
        private List<SelectListItem> listForm3;
        private List<SelectListItem> listHidden;
        private List<SelectListItem> listHidden2;
        private List<SelectListItem> listHidden3;

        private List<string> arrayFormItem;
        private List<string> arrayFormItem2;
        private List<string> arrayFormItem3;
        private List<string> arrayFormHidden;
        private List<string> arrayFormHidden2;
        private List<string> arrayFormHidden3;

        public string strFormName;
        public string strFormName2;
        public string strFormName3;
        public bool isWithESignature;

        public string strMessage;

        public step_editable_fieldsModel(IStringLocalizer<step_editable_fieldsModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// SupportsGet lets the "flow_id" query value bind on GET as well as POST; a missing or
        /// non-numeric value leaves 0.
        /// </summary>
        [BindProperty(Name = "flow_id", SupportsGet = true)]
        public int intFlowId { get; set; }

        [BindProperty(Name = "id", SupportsGet = true)]
        public int intProcessId { get; set; }

        /// <summary>
        /// Stays null when "graph" is absent from the request.
        /// </summary>
        [BindProperty(Name = "graph", SupportsGet = true)]
        public string strGraph { get; set; }

        /// <summary>
        /// The true default holds whenever the request carries no value for this field, so a
        /// checkbox that posts nothing reads as allowed; the other flags work the same way.
        /// </summary>
        [BindProperty]
        public bool isAttachPrivNew { get; set; } = true;

        [BindProperty]
        public bool isAttachPrivDelete { get; set; } = true;

        [BindProperty]
        public bool isForm { get; set; } = true;

        [BindProperty]
        public bool isForm2 { get; set; } = true;

        [BindProperty]
        public bool isForm3 { get; set; } = true;

        [BindProperty]
        public bool isSignature { get; set; } = true;

        [BindProperty]
        public bool isAttach { get; set; } = true;

        [BindProperty]
        public bool isComment { get; set; } = true;

        [BindProperty]
        public bool isDiagram { get; set; } = true;

        /// <summary>
        /// Not request-bound, so these lists must be filled again on each request that renders the
        /// page.
        /// </summary>
        public List<SelectListItem> listFormItem { get; set; }

        public List<SelectListItem> listFormItem2 { get; set; }

        public List<SelectListItem> listFormItem3 { get; set; }

        public List<SelectListItem> listFormHidden { get; set; }

        public List<SelectListItem> listFormHidden2 { get; set; }

        public List<SelectListItem> listFormHidden3 { get; set; }

        /// <summary>
        /// A multi-select posts each chosen value under the key "FormItem", and every value becomes
        /// one entry here.
        /// </summary>
        [BindProperty]
        public List<string> FormItem { get; set; }

        [BindProperty]
        public List<string> FormItem2 { get; set; }

        [BindProperty]
        public List<string> FormItem3 { get; set; }

        [BindProperty]
        public List<string> FormHidden { get; set; }

        [BindProperty]
        public List<string> FormHidden2 { get; set; }

        [BindProperty]
        public List<string> FormHidden3 { get; set; }

        public void OnGet()
        {
        }

        /// <summary>
        /// Runs only for POSTs that select handler "Save".
        /// </summary>
        public ActionResult OnPostSave()
        {
            return null;
        }
    }
}
