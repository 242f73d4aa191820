/*
 * Backs the meeting room list page, which requires an authenticated user and does no server-side
 * work on GET.
 */
using System.Dynamic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using Code;

namespace FenraNia.Pages.office.mgmt.meeting
{
    [Authorize]
    public class room_listModel : PageModel
    {
        public void OnGet()
        {
        }
    }
}
