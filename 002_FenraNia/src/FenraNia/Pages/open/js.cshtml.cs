/*
 * Public, rate-limited page that loads the text of the file called name plus .js from the file
 * record given by id, for the page markup to output as strHtmlText.
 */
using CoreNet.Service;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace FenraNia.Pages.open
{
    using Microsoft.AspNetCore.RateLimiting;
    [EnableRateLimiting("openEndpoints")]
    public class jsModel : PageModel
    {
        [BindProperty(Name = "id", SupportsGet = true)]
        public string strId { get; set; }
        [BindProperty(Name = "name", SupportsGet = true)]
        public string strName { get; set; }
        public string strHtmlText;
        public void OnGetAsync()
        {
            strHtmlText = new LibCommon(HttpContext).LoadFileText("325", strId, strName + ".js");
        }
    }
}
