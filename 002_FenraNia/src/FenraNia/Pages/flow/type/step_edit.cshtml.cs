/*
 * Edits one step of a flow template, meaning a flow_process row whose run_id is null. OnGet loads
 * every template step of the flow, finds the one whose PRCS_ID equals the id value, copies its
 * columns into the bound properties and builds the pick lists: the other steps, split by whether
 * PRCS_TO names them, the approval forms of slots 0 to 2, their items and the forms list.
 * OnPostSave writes the posted values back in one UPDATE keyed by the old step number, then reruns
 * OnGet so the page shows what the database now holds. OnGetSelectFormItemList returns the items
 * of one approval slot as JSON.
 */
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

namespace FenraNia.Pages.flow.type
{
    /// <summary>
    /// Only authenticated users reach the handlers of this page.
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
        private List<SelectListItem> listFormsAttach = new List<SelectListItem>();
        private string strFormsAttachId;
        private string strFormsAttachFileName;
        private string strBeginPrcsId;
        private string strBeginPrcsName;
        private bool isFromChange = false;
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
            _configuration = cfg;
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Bound from flow_id on GET and POST alike, so every handler, the JSON one included, knows
        /// its flow.
        /// </summary>
        [BindProperty(Name = "flow_id", SupportsGet = true)]
        public int intFlowId { get; set; }

        /// <summary>
        /// The step number being edited; OnPostSave matches the row by this old number, which lets
        /// strPrcsId renumber the step.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public int intProcessId { get; set; }

        [BindProperty(Name = "graph", SupportsGet = true)]
        public string strGraph { get; set; }

        /// <summary>
        /// Posted step number; if it does not parse as an integer, OnPostSave keeps the current
        /// number.
        /// </summary>
        [BindProperty]
        public string strPrcsId { get; set; }

        [BindProperty]
        public string strPrcsName { get; set; }

        /// <summary>
        /// Comma-separated PRCS_ID values of the steps this step leads to, as stored in PRCS_TO.
        /// </summary>
        [BindProperty]
        public string dataPrcsTo { get; set; }

        /// <summary>
        /// Steps not named in PRCS_TO; listPrcsToRight holds those that are, and the edited step is
        /// in neither.
        /// </summary>
        [BindProperty]
        public List<ListboxItem> listPrcsToLeft { get; set; }

        [BindProperty]
        public List<ListboxItem> listPrcsToRight { get; set; }

        [BindProperty]
        public List<SelectListItem> listApprovalFormId { get; set; }

        /// <summary>
        /// Approval form slot, 0 to 2, as text; a value that does not parse leaves the item list
        /// empty.
        /// </summary>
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
        /// Starts true; OnGet replaces it with whether TOP_DEFAULT is 1.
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

        /// <summary>
        /// Comma-separated form ids; each entry of listFormsId is selected when its value appears
        /// in this list.
        /// </summary>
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
            // Read before the step lookup, so the flow name is set even when the step is missing.
            strFlowName = new ClsFlowType { FlowId = intFlowId }.GetFlowName();
            // Only template steps of this flow; the same table also feeds the target lists below,
            // in PRCS_ID order.
            System.Data.DataTable dtbSteps = FenraNia.Code.SqlDb.Query("SELECT * FROM flow_process WHERE FLOW_ID = @0 AND run_id IS NULL ORDER BY PRCS_ID", intFlowId);
            // DataTable.Select filters in memory; intProcessId is an int, so the filter text is
            // always a plain number, and with duplicate numbers the first row wins.
            System.Data.DataRow row = dtbSteps.Select("PRCS_ID = " + intProcessId).FirstOrDefault();
            // With no matching row only the flow name and a message are set; the other properties
            // stay as bound.
            if (row == null)
            {
                strMessage = _stringLocalizer["no such step"];
                return;
            }
            // Every column is read as text; a DBNull value becomes an empty string.
            string Col(string name) => row[name].ToString();
            strPrcsId = Col("PRCS_ID");
            strPrcsName = Col("PRCS_NAME");
            dataPrcsTo = Col("PRCS_TO");
            // An empty PRCS_TO splits to one empty entry, which matches no step id, so every other
            // step lands on the left.
            string[] prcsTo = dataPrcsTo.Split(',');
            listPrcsToLeft = new List<ListboxItem>();
            listPrcsToRight = new List<ListboxItem>();
            // Example: with steps 1, 2 and 3, editing 1 with PRCS_TO "3" gives left [2] and right
            // [3]; the edited row itself is skipped by reference.
            foreach (System.Data.DataRow step in dtbSteps.Rows)
                if (step != row)
                    (prcsTo.Contains(step["PRCS_ID"].ToString()) ? listPrcsToRight : listPrcsToLeft).Add(new ListboxItem { Value = step["PRCS_ID"].ToString(), Text = step["PRCS_NAME"].ToString() });
            strApprovalFormId = Col("APPROVAL_FORM_ID");
            listApprovalFormId = new List<SelectListItem>();
            // A slot whose form name comes back empty is left out of the list.
            for (int slot = 0; slot < 3; slot++)
            {
                string strName = new ClsFormPriv { FlowId = intFlowId, FlowType = slot }.GetFormName();
                if (strName != "")
                    listApprovalFormId.Add(new SelectListItem(strName, slot.ToString(), strApprovalFormId == slot.ToString()));
            }
            strApprovalItemId = Col("APPROVAL_ITEM_ID");
            // Items come from the chosen slot, with the stored APPROVAL_ITEM_ID preselected.
            listApprovalItemId = int.TryParse(strApprovalFormId, out int approvalSlot)
                ? new ClsFormPriv { FlowId = intFlowId, FlowType = approvalSlot }.GetItemList().Select(i => new SelectListItem(i.Text, i.Value, i.Value == strApprovalItemId)).ToList()
                : new List<SelectListItem>();
            strUserFilter = Col("USER_FILTER");
            strAutoType = Col("AUTO_TYPE");
            strUserLock = Col("USER_LOCK");
            // Only the text "1" sets the flag; any other value, an empty column included, clears
            // it.
            isTopDefault = Col("TOP_DEFAULT") == "1";
            // One instance serves the three user-name lookups below.
            ClsFlowType clsFlowType = new ClsFlowType { FlowId = intFlowId };
            strAutoUserOp = Col("AUTO_USER_OP");
            strAutoUserOpName = clsFlowType.GetUserNames(strAutoUserOp);
            strAutoUser = Col("AUTO_USER");
            strAutoUserName = clsFlowType.GetUserNames(strAutoUser);
            strComment = Col("COMMENT_PRIV");
            strTurnPriv = Col("TURN_PRIV");
            strAllowBack = Col("ALLOW_BACK");
            strTimeout = Col("TIMEOUT");
            strFormsTitle = Col("FORMS_TITLE");
            strFormsId = Col("FORMS_ID");
            // strFormsId is split again for each form; an id is checked only as a whole entry, so
            // "1" does not match "12".
            listFormsId = new ClsFormPriv { FlowId = intFlowId }.GetFormList().Select(i => new SelectListItem(i.Text, i.Value, strFormsId.Split(',').Contains(i.Value))).ToList();
            strFormsVerifyType = Col("FORMS_VERIFY_TYPE");
            // Fixed two-entry list; a stored value other than 0 or 1 leaves neither entry
            // selected.
            listFormsVerifyType = new List<SelectListItem> { new SelectListItem("No check", "0", strFormsVerifyType == "0"), new SelectListItem("Check", "1", strFormsVerifyType == "1") };
            strFormsAttach = Col("FORMS_ATTACH");
            strFormsBeginUser = Col("FORMS_BEGIN_USER");
            strFormsBeginUserNames = clsFlowType.GetUserNames(strFormsBeginUser);
        }

        public ActionResult OnPostSave()
        {
            // The handler settings are numbers (flowmonitor.sql); one left empty is 0.
            int Number(string value) => int.TryParse(value, out int number) ? number : 0;
            // Example: posting "5" while editing step 3 moves the row to number 5; posting "x"
            // keeps 3.
            int prcsId = int.TryParse(strPrcsId, out int posted) ? posted : intProcessId;
            // The WHERE uses intProcessId, the old number, and run_id IS NULL, so only the
            // template row changes and rows with a run_id are left alone; null text fields are
            // stored as empty strings.
            int count = FenraNia.Code.SqlDb.Execute("UPDATE flow_process SET PRCS_ID = @0, PRCS_NAME = @1, PRCS_TO = @2, APPROVAL_FORM_ID = @3, APPROVAL_ITEM_ID = @4, "
                + "USER_FILTER = @5, AUTO_TYPE = @6, USER_LOCK = @7, TOP_DEFAULT = @8, AUTO_USER_OP = @9, AUTO_USER = @10, COMMENT_PRIV = @11, TURN_PRIV = @12, "
                + "ALLOW_BACK = @13, TIMEOUT = @14, FORMS_TITLE = @15, FORMS_ID = @16, FORMS_VERIFY_TYPE = @17, FORMS_ATTACH = @18, FORMS_BEGIN_USER = @19 "
                + "WHERE FLOW_ID = @20 AND PRCS_ID = @21 AND run_id IS NULL",
                prcsId, strPrcsName ?? "", dataPrcsTo ?? "", strApprovalFormId ?? "", strApprovalItemId ?? "",
                Number(strUserFilter), Number(strAutoType), Number(strUserLock), isTopDefault, strAutoUserOp ?? "", strAutoUser ?? "", strComment ?? "", strTurnPriv ?? "",
                strAllowBack ?? "", Number(strTimeout), strFormsTitle ?? "", strFormsId ?? "", strFormsVerifyType ?? "", strFormsAttach ?? "", strFormsBeginUser ?? "",
                intFlowId, intProcessId);
            // Follows a renumbered step so the reload below finds it under its new number; when
            // the update fails the old number is kept.
            if (count == 1)
                intProcessId = prcsId;
            // The reload overwrites the posted values with the stored ones, so after a failed
            // update the form shows the database state rather than the user's input.
            OnGet();
            // Set after OnGet so the save result replaces any message OnGet left.
            strMessage = _stringLocalizer[count == 1 ? "step saved" : "step not saved"];
            return Page();
        }

        public ActionResult OnGetSelectFormItemList()
        {
            // A missing or non-numeric form_id falls back to slot 0.
            int slot = int.TryParse(Request.Query["form_id"], out int id) ? id : 0;
            // Serialized as an array of objects with Value and Text, one per item of the slot.
            return new JsonResult(new ClsFormPriv { FlowId = intFlowId, FlowType = slot }.GetItemList().Select(i => new { i.Value, i.Text }));
        }
    }
}
