/*
 * Only redirects to the word-pad index page; this page never renders a list itself.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Web;

namespace FenraNia.Pages.office.wordpad
{
    [Authorize]
    public class listModel : PageModel
    {
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }

        /* response content */

        long lngPage;
        public void OnGet()
        {
            //return  文書管理
            WebHelper.OaRedirect(HttpContext, "/office/wordpad");
        }

    }
}
