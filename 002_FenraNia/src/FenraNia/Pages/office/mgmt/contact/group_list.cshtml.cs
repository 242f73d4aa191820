/*
 * Page model for the contact group list page; it loads nothing on GET.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace FenraNia.Pages.office.mgmt.contact
{
    [Authorize]
    public class group_listModel : PageModel
    {
        public void OnGet()
        {

        }
    }
}
