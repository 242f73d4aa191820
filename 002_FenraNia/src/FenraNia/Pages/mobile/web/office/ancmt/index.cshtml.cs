using System.Data;
using FenraNia.Base;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Configuration;
using System.Web;

namespace FenraNia.Pages.mobile.web.office.ancmt
{
    /// <summary>
    /// Only signed-in users reach this list.
    /// </summary>
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        private long longUserId;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        /// <summary>
        /// Bound from the "pager" query value, also on GET; when absent it stays 0.
        /// </summary>
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }
        public long TotalItems;
        /// <summary>
        /// Rounds up so a partial page counts: 45 items at 20 per page gives 3. A zero PageSize
        /// throws on read.
        /// </summary>
        public long TotalPages => (long)Math.Ceiling(Convert.ToDecimal(TotalItems) / Convert.ToDecimal(PageSize));
        public int PageSize;
        public string strPager;
        public DataTable dtbAnnouncement;

        public string strMenu;
        public string strMessage;

        public void OnGet()
        {
        }
    }
}
