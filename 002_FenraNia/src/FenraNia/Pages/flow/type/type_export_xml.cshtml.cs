/*
 * Returns one flow type's stored definition as XML text for the user's domain, after a UTF-8 XML
 * declaration and a newline.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Primitives;
using FenraNia;

namespace FenraNia.Pages.flow.type
{
    [Authorize]
    public class type_export_xmlModel : PageModel
    {
        /// <summary>
        /// flow_id binds from the query string on GET.
        /// </summary>
        [BindProperty(Name = "flow_id", SupportsGet = true)]
        public int intFlowId { get; set; }

        public string strXml;
        public void OnGet()
        {
            ClsFlowType clsFlowType = new();

            clsFlowType.DomainName = User.FindFirst("DomainName").Value;
            clsFlowType.FlowId = intFlowId;

            this.strXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + "\n" + clsFlowType.GetXml();
        }
    }
}
