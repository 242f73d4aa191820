/*
 * Mobile counterpart of the desktop flow list fixup_entrust page. OnGet and OnPost each set the
 * flow menu, then pass this page to MyBase.Desktop with a callback to the desktop page model's
 * handler of the same name. The user list, chosen user, run name, passed-steps view, current step
 * and submit-button flag are only held here for the view; no shown line sets them.
 */
using FenraNia.Base;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;

namespace FenraNia.Pages.mobile.web.flow.list
{
    /// <summary>
    /// POST requests must include a valid antiforgery token, or they are rejected before OnPost.
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class fixup_entrustModel : PageModel
    {
        private readonly IStringLocalizer<fixup_entrustModel> _stringLocalizer;
        private long longUserId;

        public fixup_entrustModel(IStringLocalizer<fixup_entrustModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }
        /// <summary>
        /// listToUserId and strToUserId bind from the request only on POST, because SupportsGet is
        /// not set; run_id binds on GET too.
        /// </summary>
        [BindProperty]
        public List<SelectListItem> listToUserId { get; set; }
        [BindProperty]
        public string strToUserId { get; set; }
        public string strRunName;
        public DataView dvwPassed;

        public string strLitUser;
        public string strCurrentPrcsId;
        public string strCurrentPrcsName;

        public bool isbtnSubmitVisible;

        public string strMenu;
        public string strMessage;

        public void OnGet()
        {
            strMenu = MyBase.FlowMenu;
            MyBase.Desktop<FenraNia.Pages.flow.list.fixup_entrustModel>(this, desktop => desktop.OnGet());
        }
        public void OnPost()
        {
            strMenu = MyBase.FlowMenu;
            MyBase.Desktop<FenraNia.Pages.flow.list.fixup_entrustModel>(this, desktop => desktop.OnPost());
        }
    }
}
