/*
 * Renders its Razor page for signed-in users only; the GET handler loads nothing and sets no
 * state.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using FenraNia.Code;

namespace FenraNia.Pages.flow.type
{
    [Authorize]
    public class step_formsModel : PageModel
    {
        public void OnGet()
        {
        }
    }
}
