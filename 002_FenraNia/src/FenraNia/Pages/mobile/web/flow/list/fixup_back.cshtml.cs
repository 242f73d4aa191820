/*
 * Mobile counterpart of the desktop flow list fixup_back page. Both OnGet and OnPost set the flow
 * menu, then hand this page to MyBase.Desktop with a callback to the matching handler of the
 * desktop fixup_back page model. Nothing shown here fills listPrcsId, strRunName or strMessage;
 * the page only holds them for the view.
 */
using FenraNia.Base;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Configuration;

namespace FenraNia.Pages.mobile.web.flow.list
{
    /// <summary>
    /// Every POST to this page must carry a valid antiforgery token, or it is rejected before
    /// OnPost runs.
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class fixup_backModel : PageModel
    {
        private readonly IStringLocalizer<fixup_backModel> _stringLocalizer;
        private long longUserId;

        public fixup_backModel(IStringLocalizer<fixup_backModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }

        /// <summary>
        /// Without SupportsGet these two bind only on POST, while run_id binds on GET as well.
        /// </summary>
        [BindProperty]
        public List<SelectListItem> listPrcsId { get; set; }
        [BindProperty]
        public string strPrcsId { get; set; }
        public string strRunName;
        public string strMenu;
        public string strMessage;

        public void OnGet()
        {
            strMenu = MyBase.FlowMenu;
            MyBase.Desktop<FenraNia.Pages.flow.list.fixup_backModel>(this, desktop => desktop.OnGet());
        }

        public void OnPost()
        {
            strMenu = MyBase.FlowMenu;
            MyBase.Desktop<FenraNia.Pages.flow.list.fixup_backModel>(this, desktop => desktop.OnPost());
        }
    }
}
