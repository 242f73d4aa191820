/*
 * Shows a single announcement on mobile by calling the shared Read method of the office management
 * read page. It passes a fresh HRM database context, the bound id and the signed-in user's id. The
 * returned record's subject, publisher name, creation date, attachment display and rich text fill
 * the view fields. A null record yields a not-exists message, and any exception yields a load
 * error.
 */
using FenraNia.Base;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Configuration;

namespace FenraNia.Pages.mobile.web.office.ancmt
{
    [Authorize]
    public class readModel : PageModel
    {
        private readonly IStringLocalizer<readModel> _stringLocalizer;
        private int intUserId;

        public readModel(IStringLocalizer<readModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "id", SupportsGet = true)]
        public int intAnnouncementId { get; set; }
        public string strSubject;
        public string strUserName;
        public string strSendTime;
        public string strAnnouncementAttach;
        public string strAnnouncementContent;

        public string strMenu;
        public string strMessage;

        /// <summary>Shows the announcement; the user is now among its readers.</summary>
        public void OnGet()
        {
            strMessage = "";
            strMenu = _stringLocalizer["Announcements"];
            try
            {
                // A login id that does not parse as an Int32 throws here and ends in the load
                // error message.
                intUserId = Convert.ToInt32(Global.strLoginUserId);
                // The user id goes to Read as a string, converted back from the parsed int.
                var clsAnnouncement = FenraNia.Pages.office.mgmt.ancmt.readModel.Read(new Brasator.FenraNia.Data.HRMDbContext(SQLConn.HRMDbContext()), intAnnouncementId, intUserId.ToString());
                if (clsAnnouncement == null)
                {
                    strMessage = _stringLocalizer["notexists"];
                    // Returning early leaves every display field null, so the view shows only the
                    // message.
                    return;
                }
                strSubject = clsAnnouncement.Subject;
                // The publisher id is turned into a display name in the signed-in user's language.
                strUserName = FenraNia.User.GetUserName(clsAnnouncement.PublisherId, Global.strLoginLanguageId);
                strSendTime = Global.GetShortDateString(clsAnnouncement.CreateTime);
                strAnnouncementAttach = FenraNia.Common.DisplayAttachment(clsAnnouncement.Attachment);
                // Richtext is assigned unchanged for the view to render.
                strAnnouncementContent = clsAnnouncement.Richtext;
            }
            catch (Exception ex)
            {
                strMessage = Global.CompriseLoadErrorMessage(_stringLocalizer, ex);
            }
        }
    }
}
