/*
 * Public, rate-limited page that loads the text of the file named id plus .css from the file
 * record with that id, for the page markup to output as strHtmlText.
 */
using CoreNet.Service;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace FenraNia.Pages.open
{
    using Microsoft.AspNetCore.RateLimiting;
    [EnableRateLimiting("openEndpoints")]
    public class cssModel : PageModel
    {
        [BindProperty(Name = "id", SupportsGet = true)]
        public string strId { get; set; }
        public string strHtmlText;
        public void OnGet()
        {
            strHtmlText = new LibCommon(HttpContext).LoadFileText("325", strId, strId + ".css");
        }
    }
}
