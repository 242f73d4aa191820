/*
 * Imports a flow type definition from an uploaded XML file into the flow given by flow_id. OnGet
 * only shows that flow's name. OnPost reads the whole upload and cuts out the text between the
 * first <FlowXml> and the next </FlowXml>. It passes that text to ClsFlowType.SetXml with isUserOn
 * and a sort id, and reports success or failure from PostingResult.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using FenraNia;
using Microsoft.Extensions.Primitives;

namespace FenraNia.Pages.flow.type
{
    [Authorize]
    public class type_import_xmlModel : PageModel
    {
        private readonly IStringLocalizer<type_import_xmlModel> _stringLocalizer;

        public type_import_xmlModel(IStringLocalizer<type_import_xmlModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "flow_id", SupportsGet = true)]
        public int intFlowId { get; set; }

        public string strFlowName;
        /// <summary>
        /// Has no BindProperty, so on a post it starts null and OnPost sets it to flow_category.
        /// </summary>
        public string strSortId { get; set; }
        [BindProperty]
        public IFormFile fileXml { get; set; }
        [BindProperty]
        public bool isUserOn { get; set; } = false;
        public string strMessage;
        public void OnGet()
        {
            ClsFlowType clsFlowType = new();

            clsFlowType.DomainName = User.FindFirst("DomainName").Value;
            clsFlowType.FlowId = intFlowId;

            this.strFlowName = clsFlowType.GetFlowName();
        }

        public void OnPost()
        {
            if (strSortId == null) strSortId = "flow_category";

            ClsFlowType clsFlowType1 = new();

            clsFlowType1.DomainName = User.FindFirst("DomainName").Value;
            clsFlowType1.FlowId = intFlowId;
            this.strFlowName = clsFlowType1.GetFlowName();

            string strInput = "";
            // With no upload the input stays empty, the tag search finds nothing, and the format
            // error is reported.
            if (fileXml != null)
                strInput = new StreamReader(fileXml.OpenReadStream()).ReadToEnd();
            string posting_result;

            string strData = strInput;
            int pos_start = strData.IndexOf("<FlowXml>");
            int pos_end = strData.IndexOf("</FlowXml>");

            // Both tags must be present; otherwise SetXml is never called.
            if(pos_start < 0 || pos_end < 0)
            {
                posting_result = "Incorrect file format!";
            }
            else
            {
                // 9 is the length of "<FlowXml>", so the cut starts just past the tag; a tag at
                // index 5 gives a start at 14. The end tag is searched again because the cut
                // shifts every index.
                strData = strData.Substring(pos_start + 9);
                pos_end = strData.IndexOf("</FlowXml>");
                strData = strData.Substring(0, pos_end);

                ClsFlowType.SetXml(intFlowId, strData, isUserOn, strSortId);

                posting_result = ClsFlowType.PostingResult();
            }

            // Only the localized outcome is shown; the PostingResult text is not added to the
            // message.
            if (posting_result == "")
            {
                this.strMessage = _stringLocalizer["import success"];
            }
            else
            {
                this.strMessage = _stringLocalizer["import failed"];
            }
        }
    }
}
