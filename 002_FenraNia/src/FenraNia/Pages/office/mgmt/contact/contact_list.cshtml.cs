/*
 * Razor page model for signed-in users only: it takes a group id from the request and leaves all
 * rendering to the page, since OnGet does no work of its own.
 */
using Microsoft.EntityFrameworkCore;
using Brasator.FenraNia.Code;
using Brasator.FenraNia.Office;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;

namespace FenraNia.Pages.office.mgmt.contact
{
    [Authorize]
    public class contact_listModel : PageModel
    {
        private int _groupId;

        /// <summary>
        /// SupportsGet lets the "group_id" query value bind on GET requests too; when the key is
        /// absent, intGroupId stays 0.
        /// </summary>
        [BindProperty(Name = "group_id", SupportsGet = true)]
        public int intGroupId
        {
            get { return this._groupId; }
            set { this._groupId = value; }
        }

        public void OnGet()
        {

        }
    }
}
