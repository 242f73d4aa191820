/*
 * Mobile page model that binds the request's "id" value to strSignId, GET requests included. Its
 * OnGet is empty, so the view renders with only that bound id.
 */
using FenraNia.Base;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.mobile.web.flow.list
{
    [Authorize]
    public class esign_buttonsModel : PageModel
    {
        [BindProperty(Name = "id", SupportsGet = true)]
        public string strSignId { get; set; }
        private string strUserId;
        public void OnGet()
        {
        }

    }
}
