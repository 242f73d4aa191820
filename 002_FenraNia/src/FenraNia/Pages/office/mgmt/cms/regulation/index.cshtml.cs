using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Brasator.FenraNia.Office;
using System.Data;
using System.Text.Json.Nodes;
using System.Text.Json;
using System.Web;

namespace FenraNia.Pages.office.mgmt.cms.regulation
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }

        public long TotalItems;
        public int PageSize;
        /// <summary>
        /// Rounds up: 45 items at 10 per page give (45 + 9) / 10 = 5 pages. PageSize must be above
        /// zero first; at 0 this throws DivideByZeroException.
        /// </summary>
        public long TotalPages { get { return ((TotalItems + PageSize - 1) / PageSize); } }
        public string? strPager;
        public DataTable? dtbCmsPost;
        public string? strMessage;

        public void OnGet()
        {
        }
    }
}
