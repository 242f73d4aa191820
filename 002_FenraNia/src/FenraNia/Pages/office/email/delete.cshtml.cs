/*
 * Deletes one email for the signed-in user on POST and leaves a message for the view. The posted
 * box type picks which EmailManager delete to call. On success the message is a localized text;
 * otherwise it is the manager's own message. The user and group ids are read from
 * BasePage.CurrentUser when the page model is built.
 */
using Brasator.FenraNia.Office;
using Brasator.FenraNia.Admin;
using Brasator.Framework;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.email
{
    [Authorize]
    public class deleteModel : PageModel
    {
        private readonly IStringLocalizer<deleteModel> _stringLocalizer;
        public deleteModel(IStringLocalizer<deleteModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        private long intUserId = BasePage.CurrentUser.UserId;
        private string strGroupId = BasePage.CurrentUser.GroupId;

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intEmailId { get; set; }
        [BindProperty(Name = "box_type", SupportsGet = true)]
        public string strBoxType { get; set; }
        public string strMessage;

        public void OnPost()
        {
            EmailManager emgr = new EmailManager();
            bool blnSuccess;

            // Box types "1", "2" and "3" go to the inbox, recycled inbox and outbox deletes. Any
            // other value, null included, counts as failure without a delete call, so the message
            // comes from a manager that did no work.
            switch (strBoxType)
            {
                case "1":
                    blnSuccess = emgr.DeleteInboxMail(strGroupId, intUserId, intEmailId);
                    break;
                case "2":
                    blnSuccess = emgr.DeleteRecycleInboxMail(strGroupId, intUserId, intEmailId);
                    break;
                case "3":
                    blnSuccess = emgr.DeleteOutboxMail(strGroupId, intUserId, intEmailId);
                    break;
                default:
                    blnSuccess = false;
                    break;
            }

            if (blnSuccess)
            {
                strMessage = _stringLocalizer["PageText0092"];
            }
            else
            {
                strMessage = emgr.Message;
            }

        }
    }
}
