/*
 * Reads one step row from flow_process for a flow, lists which items of three form slots that step
 * can edit or keeps hidden, and shows nine on/off settings; a save posts them back. OnGet loads
 * the row matched by the bound flow_id and id and turns comma-separated item columns into
 * pre-selected lists. OnPostSave joins the posted lists back into comma strings and updates the
 * same row. It then calls OnGet to rebuild the page state, because the lists are not posted back.
 */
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
    [Authorize]
    public class step_editable_fieldsModel : PageModel
    {
        private readonly IStringLocalizer<step_editable_fieldsModel> _stringLocalizer;

        private int shortcut_context_flowtype;
        private int shortcut_context_flowview;
        private string shortcut_context_appcode;

        /// <summary>
        /// Public fields the view reads; only OnGet sets them, so they stay null when the step is
        /// missing.
        /// </summary>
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

        /// <summary>
        /// Display names of form slots 0, 1 and 2, in that order.
        /// </summary>
        public string strFormName;
        public string strFormName2;
        public string strFormName3;
        public bool isWithESignature;

        /// <summary>
        /// Stays null unless the step is missing or a save has run.
        /// </summary>
        public string strMessage;

        public step_editable_fieldsModel(IStringLocalizer<step_editable_fieldsModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Bound on GET and POST alike; with id it picks the row that both the query and the UPDATE
        /// use.
        /// </summary>
        [BindProperty(Name = "flow_id", SupportsGet = true)]
        public int intFlowId { get; set; }

        [BindProperty(Name = "id", SupportsGet = true)]
        public int intProcessId { get; set; }

        [BindProperty(Name = "graph", SupportsGet = true)]
        public string strGraph { get; set; }

        /// <summary>
        /// The true defaults only last until OnGet reads the row. On POST, a flag that binding does
        /// not set is saved as true.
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
        /// Built in OnGet; an item is Selected when its value appears in the step's matching
        /// column.
        /// </summary>
        public List<SelectListItem> listFormItem { get; set; }

        public List<SelectListItem> listFormItem2 { get; set; }

        public List<SelectListItem> listFormItem3 { get; set; }

        public List<SelectListItem> listFormHidden { get; set; }

        public List<SelectListItem> listFormHidden2 { get; set; }

        public List<SelectListItem> listFormHidden3 { get; set; }

        /// <summary>
        /// Values posted from the select lists; OnPostSave joins each list with commas into one
        /// column.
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
            strFlowName = new ClsFlowType { FlowId = intFlowId }.GetFlowName();
            // The `run_id IS NULL` filter matches the UPDATE's WHERE clause, so reading and saving
            // touch the same row.
            System.Data.DataTable dtb = SqlDb.Query("SELECT * FROM flow_process WHERE FLOW_ID = @0 AND PRCS_ID = @1 AND run_id IS NULL", intFlowId, intProcessId);
            // Returns before the lists are built, so they stay null and the flags keep their
            // defaults.
            if (dtb.Rows.Count == 0)
            {
                strMessage = _stringLocalizer["no such step"];
                return;
            }
            // If several rows match, only the first is shown.
            System.Data.DataRow row = dtb.Rows[0];
            strPrcsId = row["PRCS_ID"].ToString();
            strPrcsName = row["PRCS_NAME"].ToString();
            isWithESignature = new ClsConfig().IsWithESignature();
            // The items of a form slot, those in the step's column chosen.
            List<SelectListItem> Items(int slot, string column) =>
                new ClsFormPriv { FlowId = intFlowId, FlowType = slot }.GetItemList()
                    .Select(i => new SelectListItem(i.Text, i.Value, row[column].ToString().Split(',').Contains(i.Value))).ToList();
            // The slot numbers 0, 1 and 2 line up with the FormItem/FormHidden suffixes none, 2
            // and 3.
            strFormName = new ClsFormPriv { FlowId = intFlowId, FlowType = 0 }.GetFormName();
            strFormName2 = new ClsFormPriv { FlowId = intFlowId, FlowType = 1 }.GetFormName();
            strFormName3 = new ClsFormPriv { FlowId = intFlowId, FlowType = 2 }.GetFormName();
            // Example: PRCS_ITEM "3,7" selects items whose Value is exactly "3" or "7"; an item
            // "37" stays unselected.
            listFormItem = Items(0, "PRCS_ITEM");
            listFormItem2 = Items(1, "PRCS_ITEM2");
            listFormItem3 = Items(2, "PRCS_ITEM3");
            listFormHidden = Items(0, "HIDDEN_ITEM");
            listFormHidden2 = Items(1, "HIDDEN_ITEM2");
            listFormHidden3 = Items(2, "HIDDEN_ITEM3");
            // Only the value 1 counts as on; 0 or 2 are off.
            bool Flag(string column) => Convert.ToInt32(row[column]) == 1;
            isAttachPrivNew = Flag("ATTACH_PRIV_NEW");
            isAttachPrivDelete = Flag("ATTACH_PRIV_DELETE");
            isForm = Flag("IS_FORM");
            isForm2 = Flag("IS_FORM2");
            isForm3 = Flag("IS_FORM3");
            isSignature = Flag("IS_SIGNATURE");
            isAttach = Flag("IS_ATTACH");
            isComment = Flag("IS_COMMENT");
            isDiagram = Flag("IS_DIAGRAM");
        }

        public ActionResult OnPostSave()
        {
            // A list that was not posted becomes "", which clears that column; ["3","7"] becomes
            // "3,7".
            string Join(List<string> items) => string.Join(",", items ?? new List<string>());
            // The arguments fill @0 to @16 by position, so the column list and the argument order
            // must change together.
            int count = SqlDb.Execute("UPDATE flow_process SET PRCS_ITEM = @0, PRCS_ITEM2 = @1, PRCS_ITEM3 = @2, HIDDEN_ITEM = @3, HIDDEN_ITEM2 = @4, HIDDEN_ITEM3 = @5, "
                + "ATTACH_PRIV_NEW = @6, ATTACH_PRIV_DELETE = @7, IS_FORM = @8, IS_FORM2 = @9, IS_FORM3 = @10, IS_SIGNATURE = @11, IS_ATTACH = @12, IS_COMMENT = @13, "
                + "IS_DIAGRAM = @14 WHERE FLOW_ID = @15 AND PRCS_ID = @16 AND run_id IS NULL",
                Join(FormItem), Join(FormItem2), Join(FormItem3), Join(FormHidden), Join(FormHidden2), Join(FormHidden3), isAttachPrivNew, isAttachPrivDelete,
                isForm, isForm2, isForm3, isSignature, isAttach, isComment, isDiagram, intFlowId, intProcessId);
            // Re-reads the row so the page shows what was stored and the lists are rebuilt. Any
            // "no such step" message it sets is replaced on the next line.
            OnGet();
            // Zero matched rows and more than one matched row both report not saved, even though
            // several rows may have been updated.
            strMessage = _stringLocalizer[count == 1 ? "step saved" : "step not saved"];
            return Page();
        }
    }
}
