using CoreNet.Service;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Localization;
using System.Security.Claims;

namespace FenraNia.Pages.office.workreport
{
    [Authorize]
    public class deleteModel : PageModel
    {
        private readonly IStringLocalizer<deleteModel> _stringLocalizer;
        public deleteModel(IStringLocalizer<deleteModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intReportId { get; set; }
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }
        public void OnGet()
        {
        }
    }
}
