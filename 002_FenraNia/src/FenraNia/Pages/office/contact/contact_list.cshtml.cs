/*
 * Holds the group id and public flag that the contact list page reads from the query string; OnGet
 * does no work, so the view sees only these bound values.
 */
using Brasator.FenraNia.Office;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace FenraNia.Pages.office.contact
{
    [Authorize]
    public class contact_listModel : PageModel
    {
        [BindProperty(Name = "group_id", SupportsGet = true)]
        public int intGroupId { get; set; } = 0;

        [BindProperty(Name = "is_public", SupportsGet = true)]
        public bool isPublic { get; set; } = true;
        
        public void OnGet()
        {

        }
    }
}
