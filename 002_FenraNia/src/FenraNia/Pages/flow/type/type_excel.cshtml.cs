/*
 * Lets the user choose which items of each of a flow's three forms (slots 0, 1, 2) go into the
 * query export. OnGet reads the flow name and, for each slot, the form name and its item list,
 * then preselects every item. OnPost passes the posted selections to ClsFormPriv and clears the
 * form cache for all three slots. It then re-marks the bound item lists so the view shows what was
 * submitted.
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
    [Authorize]
    public class type_excelModel : PageModel
    {
        private readonly IStringLocalizer<type_excelModel> _stringLocalizer;

        public type_excelModel(IStringLocalizer<type_excelModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "flow_id", SupportsGet = true)]
        public int intFlowId { get; set; }

        /// <summary>
        /// Display-only names, not bound, so they are empty after a post.
        /// </summary>
        public string strFlowName;
        public string strFormName;
        public string strFormName2;
        public string strFormName3;
        [BindProperty]
        public List<SelectListItem> listQueryItem { get; set; }
        [BindProperty]
        public List<SelectListItem> listQueryItem2 { get; set; }
        [BindProperty]
        public List<SelectListItem> listQueryItem3 { get; set; }
        /// <summary>
        /// Selected item values, one list per slot, posted under the same names that OnPost also
        /// reads from Request.Form.
        /// </summary>
        [BindProperty]
        public List<string> QueryItem { get; set; }
        [BindProperty]
        public List<string> QueryItem2 { get; set; }
        [BindProperty]
        public List<string> QueryItem3 { get; set; }
        public string strMessage;
        public void OnGet()
        {
            ClsFlowType clsFlowType = new();

            clsFlowType.DomainName = User.FindFirst("DomainName").Value;
            clsFlowType.FlowId = intFlowId;
            this.strFlowName = clsFlowType.GetFlowName();

            // One ClsFormPriv serves all three slots; only FlowType changes between lookups, while
            // FlowId stays as set here.
            ClsFormPriv clsFormPriv = new();

            clsFormPriv.DomainName = User.FindFirst("DomainName").Value;
            clsFormPriv.FlowId = intFlowId;
            clsFormPriv.FlowType = 0;
            this.strFormName = clsFormPriv.GetFormName();
            this.listQueryItem = clsFormPriv.GetItemList();

            // Every item value is added, so all items start selected; a null item list leaves the
            // selection empty.
            this.QueryItem = new List<string>();
            if (this.listQueryItem != null)
            {
                foreach (var item in listQueryItem)
                {
                    this.QueryItem.Add(item.Value);
                }
            }

            clsFormPriv.DomainName = User.FindFirst("DomainName").Value;
            clsFormPriv.FlowType = 1;
            this.strFormName2 = clsFormPriv.GetFormName();
            this.listQueryItem2 = clsFormPriv.GetItemList();

            this.QueryItem2 = new List<string>();
            if (this.listQueryItem2 != null)
            {
                foreach (var item in listQueryItem2)
                {
                    this.QueryItem2.Add(item.Value);
                }
            }

            clsFormPriv.DomainName = User.FindFirst("DomainName").Value;
            clsFormPriv.FlowType = 2;
            this.strFormName3 = clsFormPriv.GetFormName();
            this.listQueryItem3 = clsFormPriv.GetItemList();

            this.QueryItem3 = new List<string>();
            if (this.listQueryItem3 != null)
            {
                foreach (var item in listQueryItem3)
                {
                    this.QueryItem3.Add(item.Value);
                }
            }
        }

        public void OnPost()
        {
            ClsFormPriv clsFormPriv = new();

            clsFormPriv.DomainName = User.FindFirst("DomainName").Value;
            clsFormPriv.FlowId = intFlowId;
            // The raw posted values for each slot are passed unchanged.
            clsFormPriv.QueryItem = Request.Form["QueryItem"];
            clsFormPriv.QueryItem2 = Request.Form["QueryItem2"];
            clsFormPriv.QueryItem3 = Request.Form["QueryItem3"];

            string posting_result;

            posting_result = ClsFormPriv.PostingResult();

            if (posting_result == "")
                this.strMessage = _stringLocalizer["setting successful"];
            else
                this.strMessage = _stringLocalizer["setting failed"] + "," + posting_result;

            // The cache is cleared for all three slots regardless of the outcome.
            ClsFlowCache.ClearFormCache(intFlowId, 0);
            ClsFlowCache.ClearFormCache(intFlowId, 1);
            ClsFlowCache.ClearFormCache(intFlowId, 2);

            // An item is marked selected only if its value appears among the posted values: with
            // items a, b, c and posted [b], only b stays selected. Because OnPost does not call
            // OnGet, these lists come from model binding.
            for (int i = 0; i < listQueryItem.Count; i++)
            {
                listQueryItem[i].Selected = false;
                foreach (var item in QueryItem)
                {
                    if (item == listQueryItem[i].Value)
                        listQueryItem[i].Selected = true;
                }
            }

            for (int i = 0; i < listQueryItem2.Count; i++)
            {
                listQueryItem2[i].Selected = false;
                foreach (var item in QueryItem2)
                {
                    if (item == listQueryItem2[i].Value)
                        listQueryItem2[i].Selected = true;
                }
            }

            for (int i = 0; i < listQueryItem3.Count; i++)
            {
                listQueryItem3[i].Selected = false;
                foreach (var item in QueryItem3)
                {
                    if (item == listQueryItem3[i].Value)
                        listQueryItem3[i].Selected = true;
                }
            }
        }
    }
}
