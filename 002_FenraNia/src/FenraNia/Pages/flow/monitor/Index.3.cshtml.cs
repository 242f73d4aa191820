using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Collections.Generic;
using System.Data;

namespace FenraNia.Pages.flow.monitor
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class fixup_forwardModel : PageModel
    {
        private readonly IStringLocalizer<fixup_forwardModel> _stringLocalizer;

        public fixup_forwardModel(IStringLocalizer<fixup_forwardModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }
        /// <summary>
        /// The same prcs_to key is bound here as text and as an int on the user-select page.
        /// </summary>
        [BindProperty(Name = "prcs_to", SupportsGet = true)]
        public string strPrcsTo { get; set; }
        /// <summary>
        /// Bound only on POST, unlike prcs_to, so it cannot be preset from the query string.
        /// </summary>
        [BindProperty] public string strRealPrcsTo { get; set; }
        [BindProperty] public List<SelectListItem> listFlowPrcs { get; set; }
        /// <summary>
        /// Bound only on POST. A post without this field keeps the default true, as do the three
        /// notification flags below.
        /// </summary>
        [BindProperty] public bool isFirstGetDoIt { get; set; } = true;
        [BindProperty] public string strToUserId { get; set; }
        [BindProperty] public string strHostUserId { get; set; }
        [BindProperty] public List<SelectListItem> listHostUserId { get; set; }
        [BindProperty] public string strPrcsUserId { get; set; }
        [BindProperty] public string strPrcsUserName { get; set; }
        [BindProperty] public bool isNotification { get; set; } = true;
        [BindProperty] public bool isWorkflowNoticeCreateUser { get; set; } = true;
        [BindProperty] public bool isWorkflowNoticeAllUser { get; set; } = true;
        /// <summary>
        /// Not model-bound. These fields hold state the page computes for rendering, and it is lost
        /// between requests.
        /// </summary>
        public int intPrcsTo;
        public int intUserFilter;
        public int intAutoType;
        public int intUserLock;
        public bool isTopDefault;
        public DataView dvwPassed;
        public string strCurrentPrcsId;
        public string strCurrentPrcsName;
        public string strCurrentUserName;
        public string strSelectFlowPrcs;
        public string strRunName;
        public string strUserPrompt;
        public bool isUserVisible;
        public string strPrcsMessage;
        public bool isNotificationVisible;
        public string strLitButton;
        public string strScript;
        public string strMessage { get; set; }
        public void OnGet()
        {
        }
        public void OnPost()
        {
        }
    }
}
