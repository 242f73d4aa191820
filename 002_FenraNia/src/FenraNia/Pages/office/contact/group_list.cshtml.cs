/*
 * Binds the is_public query value, true when absent, for the group list view; OnGet does nothing
 * else.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace FenraNia.Pages.office.contact
{
    [Authorize]
    public class group_listModel : PageModel
    {
        [BindProperty(Name = "is_public", SupportsGet = true)]
        public bool isPublic { get; set; } = true;

        public void OnGet()
        {

        }
    }
}
