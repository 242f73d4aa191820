using FenraNia.Base;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Configuration;

namespace FenraNia.Pages.mobile.web.office.ancmt
{
    /// <summary>
    /// Only signed-in users can open an announcement.
    /// </summary>
    [Authorize]
    public class readModel : PageModel
    {
        private readonly IStringLocalizer<readModel> _stringLocalizer;
        private int intUserId;

        public readModel(IStringLocalizer<readModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        /// <summary>
        /// Bound from the "id" query value on GET; a missing or non-numeric id leaves 0.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public int intAnnouncementId { get; set; }
        public string strSubject;
        public string strUserName;
        public string strSendTime;
        public string strAnnouncementAttach;
        public string strAnnouncementContent;

        public string strMenu;
        public string strMessage;

        public void OnGet()
        {
        }
    }
}
