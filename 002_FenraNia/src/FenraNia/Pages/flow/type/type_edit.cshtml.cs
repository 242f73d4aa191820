/*
 * Loads and saves one workflow type's settings within the user's domain. OnGet reads the
 * DomainName and AppPath claims and asks ClsConfig for edition and feature switches. It then fills
 * the page from the stored flow type, or with defaults for a new one, and loads three form slots
 * (FlowType 0, 1, 2) through separate ClsFormPriv instances. OnPost copies the bound fields and
 * raw form values into a ClsFlowType, then adds or updates it depending on IsUsed. It sends a
 * change notification and calls OnGet, so the page is rebuilt from storage while the outcome stays
 * in strMessage.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using FenraNia;
using Microsoft.Extensions.Primitives;

namespace FenraNia.Pages.flow.type
{
    /// <summary>
    /// Requires a signed-in user; the handlers read the DomainName and AppPath claims through
    /// FindFirst(...).Value and rely on those claims being present.
    /// </summary>
    [Authorize]
    public class type_editModel : PageModel
    {
        private readonly IStringLocalizer<type_editModel> _stringLocalizer;

        public type_editModel(IStringLocalizer<type_editModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// flow_id binds from the query string on GET as well as from the form on POST; OnPost
        /// replaces it with the id held by ClsFlowType before reloading.
        /// </summary>
        [BindProperty(Name = "flow_id", SupportsGet = true)]
        public int intFlowId { get; set; }

        [BindProperty]
        public string strFlowName { get; set; }
        [BindProperty]
        public string strSortId { get; set; }
        [BindProperty]
        public List<SelectListItem> listSortId { get; set; }
        /// <summary>
        /// True when the flow id already exists as a stored type; OnPost uses it to choose
        /// EditFlowType over AddFlowType.
        /// </summary>
        public bool isUsed;
        [BindProperty]
        public string strFlowNo { get; set; }
        /// <summary>
        /// These display strings are not bound, so on a post they stay empty until OnGet refills
        /// them.
        /// </summary>
        public string strTopNewPriv;
        public string strNewPriv;
        public string strManageUser;
        public string strQueryUser;
        [BindProperty]
        public string strFlowType { get; set; }
        [BindProperty]
        public List<SelectListItem> listFlowType { get; set; }
        [BindProperty]
        public string strFormId { get; set; }
        [BindProperty]
        public List<SelectListItem> listFormId { get; set; }
        public string strFormName;
        [BindProperty]
        public string strFormId2 { get; set; }
        [BindProperty]
        public List<SelectListItem> listFormId2 { get; set; }
        public string strFormName2;
        [BindProperty]
        public string strFormId3 { get; set; }
        [BindProperty]
        public List<SelectListItem> listFormId3 { get; set; }
        public string strFormName3;
        [BindProperty]
        public string strRuleOther { get; set; }
        [BindProperty]
        public string strFlowDoc { get; set; }
        [BindProperty]
        public string strFlowDesc { get; set; }
        /// <summary>
        /// The seven print and query switches map to ClsFlowType.Flags indexes 0 to 6, in the order
        /// declared here: isDocxSplitPrint at 0 through isQueryExcel at 6.
        /// </summary>
        [BindProperty]
        public bool isDocxSplitPrint { get; set; } = false;
        [BindProperty]
        public bool isPdfSplitPrint { get; set; } = false;
        [BindProperty]
        public bool isPrintTemplateSignature { get; set; } = false;
        [BindProperty]
        public bool isPrintTemplateAttach { get; set; } = false;
        [BindProperty]
        public bool isPrintTemplateComment { get; set; } = false;
        [BindProperty]
        public bool isPrintTemplateDiagram { get; set; } = false;
        public bool isWithESignature;
        public bool isEnterpriseEdition;
        [BindProperty]
        public bool isQueryExcel { get; set; } = false;
        public bool isPrintToPdfSupported;
        public bool isServerless;
        /// <summary>
        /// Text form of isServerless, either "true" or "false", for the view.
        /// </summary>
        public string strServerless;
        public string strMessage;
        [BindProperty]
        public string strAutoName { get; set; }
        [BindProperty]
        public string strAutoCounter { get; set; }   
        [BindProperty]
        public string strAutoLen { get; set; } 
        [BindProperty]
        public string strAutoEdit { get; set; } 
        public void OnGet()
        {
            ClsFlowType clsFlowType = new ClsFlowType();

            // Scopes every lookup below to the domain named in the user's DomainName claim.
            clsFlowType.DomainName = User.FindFirst("DomainName").Value;
            clsFlowType.FlowId = intFlowId;

            string strAppPath = User.FindFirst("AppPath").Value;

            ClsConfig Config = new ClsConfig();

            // The domain and app path are set on Config before any of the Is* feature queries are
            // asked.
            Config.SettingDomainGuid(strAppPath, clsFlowType.DomainName);
            Config.WebConfigFilePath = strAppPath;
            this.isWithESignature = Config.IsWithESignature();
            this.isServerless = Config.IsServerless();
            if (this.isServerless) this.strServerless = "true"; else this.strServerless = "false";
            this.isEnterpriseEdition = Config.IsEnterpriseEdition();
            this.isPrintToPdfSupported = Config.IsPrintToPdfSupported();

            ClsFlowType.UpdateColumnOrder();
            ClsFlowType.UpdateColumnRuleUsers();

            // Existing type: every stored value is copied into the page, including the seven flags
            // by position.
            if(clsFlowType.IsUsed())
            {
                clsFlowType.GetFlowType();
                this.isUsed = true;
                this.strFlowName = clsFlowType.FlowName;
                this.strFlowNo = clsFlowType.FlowNo;
                this.strFlowDoc = clsFlowType.FlowDoc;
                this.strFlowDesc = clsFlowType.FlowDesc;
                this.strAutoName = clsFlowType.AutoName;
                this.strAutoCounter = clsFlowType.AutoCounter;
                // AutoLen is numeric on ClsFlowType but kept as text here; OnPost parses it back.
                this.strAutoLen = clsFlowType.AutoLen.ToString();
                this.strAutoEdit = clsFlowType.AutoEdit;
                this.strFlowType = clsFlowType.FlowType;
                this.strRuleOther = clsFlowType.RuleOther;
                this.isDocxSplitPrint = clsFlowType.Flags[0];
                this.isPdfSplitPrint = clsFlowType.Flags[1];
                this.isPrintTemplateSignature = clsFlowType.Flags[2];
                this.isPrintTemplateAttach = clsFlowType.Flags[3];
                this.isPrintTemplateComment = clsFlowType.Flags[4];
                this.isPrintTemplateDiagram = clsFlowType.Flags[5];
                this.isQueryExcel = clsFlowType.Flags[6];
            }
            else
            {
                // New type: blank fields, the next number from GetMaxFlowNo, and an auto-number
                // length of "6".
                this.isUsed = false;
                this.strFlowName = "";
                clsFlowType.GetMaxFlowNo();
                this.strFlowNo = clsFlowType.FlowNo;
                this.strFlowDoc = "";
                this.strFlowDesc = "";
                this.strAutoName = "";
                this.strAutoCounter = "";
                this.strAutoLen = "6";
                this.strAutoEdit = "";
                this.strFlowType = "";
            }

            // When IsUsedByOthers is true, the type selection is blanked, whichever branch ran
            // above.
            if(clsFlowType.IsUsedByOthers())
                this.strFlowType = "";

            this.listFlowType = clsFlowType.GetTypeList();            

            // Form slot 0 also supplies the manager, query and new-entry permissions; clsFlowType
            // turns the stored user ids into names.
            ClsFormPriv clsFormPriv = new ClsFormPriv();

            clsFormPriv.DomainName = User.FindFirst("DomainName").Value;
            clsFormPriv.FlowId = intFlowId;
            clsFormPriv.FlowType = 0;
            this.strFormName = clsFormPriv.GetFormName();
            this.strTopNewPriv = clsFormPriv.GetTopNew();
            this.strNewPriv = clsFormPriv.GetNewPriv();
            this.strManageUser = clsFlowType.GetUserNames(clsFormPriv.GetManageUser());
            this.strQueryUser = clsFlowType.GetUserNames(clsFormPriv.GetQueryUser());
            this.listSortId = clsFlowType.GetSortList();
            this.listFormId = clsFormPriv.GetFormList();
            // A form id is looked up only when a form name was found; otherwise the slot shows as
            // empty.
            if (this.strFormName != "")
                this.strFormId = clsFormPriv.GetFormId();
            else
                strFormId = "";
            // Slots 1 and 2 repeat the lookup with FlowType 1 and 2 but carry no permission data.
            ClsFormPriv clsFormPriv2 = new ClsFormPriv();
            clsFormPriv2.DomainName = User.FindFirst("DomainName").Value;
            clsFormPriv2.FlowId = intFlowId;
            clsFormPriv2.FlowType = 1;
            this.strFormName2 = clsFormPriv2.GetFormName();
            this.listFormId2 = clsFormPriv2.GetFormList();
            if (this.strFormName2 != "")
                this.strFormId2 = clsFormPriv2.GetFormId();
            else
                strFormId2 = "";
            ClsFormPriv clsFormPriv3 = new ClsFormPriv();
            clsFormPriv3.DomainName = User.FindFirst("DomainName").Value;
            clsFormPriv3.FlowId = intFlowId;
            clsFormPriv3.FlowType = 2;
            this.strFormName3 = clsFormPriv3.GetFormName();
            this.listFormId3 = clsFormPriv3.GetFormList();
            if (this.strFormName3 != "")
                this.strFormId3 = clsFormPriv3.GetFormId();
            else
                strFormId3 = "";
        }

        /// <summary>
        /// Saves the posted settings, reports the outcome in strMessage, sends a notification and
        /// reloads the page through OnGet.
        /// </summary>
        public void OnPost()
        {
            ClsFlowType clsFlowType = new ClsFlowType();

            clsFlowType.DomainName = User.FindFirst("DomainName").Value;
            clsFlowType.FlowId = intFlowId;
            clsFlowType.FlowName = strFlowName;
            clsFlowType.FlowNo = strFlowNo;
            clsFlowType.FlowDoc = strFlowDoc;
            clsFlowType.FlowDesc = strFlowDesc;
            clsFlowType.AutoName = strAutoName;
            clsFlowType.AutoCounter = strAutoCounter;

            // A non-numeric strAutoLen such as "abc" leaves clsFlowType.AutoLen unset, while "8"
            // sets it to 8.
            if (!int.TryParse(strAutoLen, out int autolen))
                autolen = 0;
            else
                clsFlowType.AutoLen = autolen;

            clsFlowType.AutoEdit = strAutoEdit;
            clsFlowType.FlowType = strFlowType;
            // FlowTypeName gets an empty string in place of null; FlowType itself keeps the bound
            // value as it was.
            if (strFlowType is null)
                strFlowType = "";
            clsFlowType.FlowTypeName = strFlowType;
            clsFlowType.SortId = strSortId;

            // Checked before saving, so an id that already exists is updated and any other id is
            // added.
            this.isUsed = clsFlowType.IsUsed();

            // An empty PostingResult counts as success; any other text is appended to the
            // localized failure message.
            string posting_result = ClsFlowType.PostingResult();

            // The seven flag setters run whether or not PostingResult was empty.
            ClsFlowType.SetDocxSplitPrint(isDocxSplitPrint);
            ClsFlowType.SetPdfSplitPrint(isPdfSplitPrint);
            ClsFlowType.SetPrintTemplateSignature(isPrintTemplateSignature);
            ClsFlowType.SetPrintTemplateAttach(isPrintTemplateAttach);
            ClsFlowType.SetPrintTemplateComment(isPrintTemplateComment);
            ClsFlowType.SetPrintTemplateDiagram(isPrintTemplateDiagram);
            ClsFlowType.SetQueryExcel(isQueryExcel);

            if (posting_result == "")
            {
                // Permission lists come straight from form fields that are not bound to
                // properties.
                clsFlowType.TopNewPriv = Request.Form["top_new_priv"];
                clsFlowType.NewPriv = Request.Form["new_priv"];
                clsFlowType.NewPrivDept = Request.Form["new_priv_dept"];
                clsFlowType.NewPrivRole = Request.Form["new_priv_role"];
                clsFlowType.ManagePriv = Request.Form["manager_user"];
                clsFlowType.QueryPriv = Request.Form["query_user"];

                // Convert.ToInt32 turns a null id into 0 and throws FormatException on non-numeric
                // text, so each form select must post a number or nothing.
                clsFlowType.FormId = Convert.ToInt32(strFormId);
                clsFlowType.FormId2 = Convert.ToInt32(strFormId2);
                clsFlowType.FormId3 = Convert.ToInt32(strFormId3);

                clsFlowType.RuleOther = strRuleOther;

                if (this.isUsed)
                {
                    if(clsFlowType.EditFlowType())
                    {
                        this.strMessage = _stringLocalizer["successfully updated workflow type"];
                    }
                    else
                    {
                        this.strMessage = _stringLocalizer["failed to update workflow type"];
                    }
                }
                else
                {
                    if(clsFlowType.AddFlowType())
                    {
                        this.strMessage = _stringLocalizer["successfully added workflow type"];
                    }
                    else
                    {
                        this.strMessage = _stringLocalizer["failed to add workflow type"];
                    }
                }

                // The display values are rebuilt from the posted data here, and the OnGet call at
                // the end reads them again from storage.
                this.strNewPriv = clsFlowType.GetNewPriv(Request.Form["new_priv_user"], Request.Form["new_priv_dept"], Request.Form["new_priv_role"]);
                this.strManageUser = GetUserNames(clsFlowType.ManagePriv);
                this.strQueryUser = GetUserNames(clsFlowType.QueryPriv);
                this.strTopNewPriv = Request.Form["top_new_priv"];

                this.strFormName = new ClsFormPriv().GetFormName(Convert.ToInt32(this.strFormId));
                this.strFormName2 = new ClsFormPriv().GetFormName(Convert.ToInt32(this.strFormId2));
                isUsed = true;
            }
            else
                this.strMessage = _stringLocalizer["launch settings fail"] + "-" + posting_result;

            // Runs after either outcome: SetNow stamps the time, then Notify is sent with the
            // configured WorkflowTypePath.
            ClsConfig ClsConfig = new ClsConfig();

            ClsConfig.SettingDomainGuid(User.FindFirst("AppPath").Value, User.FindFirst("DomainName").Value);
            ClsNotify.SetNow();
            ClsNotify.Notify(ClsConfig.GetValue("WorkflowTypePath"), "");
            // The reload uses the id held by clsFlowType, so OnGet shows the stored record; OnGet
            // never touches strMessage, so the message survives.
            intFlowId = clsFlowType.FlowId;
            OnGet();
        }

        /// <summary>
        /// Builds the new-entry permission text from user, department and role lists through a
        /// ClsFlowType with FlowId 0, independent of the page's current flow.
        /// </summary>
        public string GetNewPriv(string strNewUser, string strNewDept, string strNewRole)
        {
            ClsFlowType clsFlowType = new()
            {
                FlowId = 0
            };

            return clsFlowType.GetNewPriv(strNewUser, strNewDept, strNewRole);
        }

        /// <summary>
        /// Resolves a list of user ids to names using a ClsFlowType tied to the current intFlowId.
        /// </summary>
        public string GetUserNames(string userIds)
        {
            ClsFlowType clsFlowType = new();

            clsFlowType.FlowId = intFlowId;

            return clsFlowType.GetUserNames(userIds);
        }

        /// <summary>
        /// Replaces deptName with the department's full path, parents first, joined by "/". Each
        /// call climbs one level: it finds the row whose DEPT_ID equals the parent id, takes its
        /// dept_name and recurses. Example: dept 7 "Sales" under dept 3 "East", where East has no
        /// parent, gives "East/Sales".
        /// </summary>
        public void ParentDeptName(int deptId, ref string deptName, System.Data.DataTable dtbDepartment)
        {
            string deptParent;

            ClsDept clsDepartment1 = new()
            {
                DeptId = deptId,
                DeptName = deptName
            };

            // GetDeptName supplies DeptParent, which decides whether to climb further; a value of
            // 0 or less ends the recursion.
            clsDepartment1.GetDeptName();

            if (clsDepartment1.DeptParent > 0)
            {
                for (int j = 1; j <= dtbDepartment.Rows.Count - 1; j++)
                {
                    if (Convert.ToInt32(dtbDepartment.Rows[j]["DEPT_ID"]) == clsDepartment1.DeptParent)
                    {
                        deptParent = (string?)dtbDepartment.Rows[j]["dept_name"];
                        ParentDeptName(clsDepartment1.DeptParent, ref deptParent, dtbDepartment);
                        deptName = deptParent + "/" + clsDepartment1.DeptName;
                        // Stops at the first matching row; if no row matches, deptName is left
                        // unchanged.
                        break;
                    }
                }
            }
            else
            {
                deptName = clsDepartment1.DeptName;
                return;
            }
        }
    }
}
