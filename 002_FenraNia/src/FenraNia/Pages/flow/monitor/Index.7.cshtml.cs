using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;

namespace FenraNia.Pages.flow.monitor
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class free_forwardModel : PageModel
    {
        private readonly IStringLocalizer<free_forwardModel> _stringLocalizer;

        public free_forwardModel(IStringLocalizer<free_forwardModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }
        /// <summary>
        /// Bound only on POST and kept as text. An empty form field binds as null, not as an error.
        /// </summary>
        [BindProperty] public string ToId { get; set; }
        /// <summary>
        /// Fields are not model-bound, so each request must reload them for the view.
        /// </summary>
        public string strRunName;
        public DataView dvwPassed;
        public string strCurrentPrcsId;
        public string strCurrentUserName;
        public string strNextPrcsId;
        public string strMessage;
        public void OnGet()
        {
        }
        public void OnPost()
        {
        }
    }
}
