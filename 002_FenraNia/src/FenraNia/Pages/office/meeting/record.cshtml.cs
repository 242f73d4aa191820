/*
 * Shows a meeting's details and existing minutes, and lets the signed-in user add minutes. OnGet
 * copies the title, department, author, creation time, size limit and records from infoModel.Load
 * for the given id, and creates a temp upload folder. OnPost inserts the posted content with that
 * folder's id through MeetingMinutesManager.
 */
using Brasator.FenraNia.Office;
using Brasator.FenraNia.Admin;
using Brasator.Framework;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.meeting
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class recordModel : PageModel
    {
        private readonly IStringLocalizer<recordModel> _stringLocalizer;
        public recordModel(IStringLocalizer<recordModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        private long intUserId = BasePage.CurrentUser.UserId;
        private string strGroupId = BasePage.CurrentUser.GroupId;

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intMeetingId { get; set; }
        public MeetingData meetingData;
        public List<MeetingMinutesData> listRecord;

        public string strMeetingTitle;
        public string strDeptName;
        public string strUserName;
        public string strCreateTime;
        [BindProperty]
        public string strRecordContent { get; set; }
        [BindProperty]
        public string strTempGuid { get; set; }

        private string strAttach;
        public long intMaxFileSize;
        public string strAttachMaxSize;
        public string strStorageError;
        public bool isPosted = false;
        public string strMessage;

        public void OnGet()
        {
            // Meeting data comes from the shared infoModel loader, given this page and the bound
            // meeting id.
            mgmt.meeting.mgmt.infoModel info = infoModel.Load(this, intMeetingId);
            strMeetingTitle = info.strMeetingTitle;
            strDeptName = info.strDeptName;
            strUserName = info.strUserName;
            strCreateTime = info.strCreateTime;
            // The temp folder id goes out with the form and comes back in strTempGuid on post, so
            // attachments uploaded there are tied to the new record.
            strTempGuid = new TableManager("FenraNia", Request, Response).GenerateTempFile(strGroupId);
            strAttachMaxSize = info.strAttachMaxSize;
            strStorageError = Global.getStorageError();
            listRecord = info.listRecord;
        }

        public void OnPost()
        {
            MeetingMinutesManager mmgr = new MeetingMinutesManager();

            bool blnSuccess = mmgr.Insert(strGroupId, intUserId, intMeetingId, strRecordContent, strTempGuid);
            if (blnSuccess)
            {
                strMessage = _stringLocalizer["PageText0092"];
                // isPosted is set only when the insert succeeds, so a failed post still shows the
                // form.
                isPosted = true;
            }
            else
            {

                // Result code "ERROR02" gets its own localized text; any other failure shows the
                // manager's message.
                switch (mmgr.ResultCode)
                {
                    case "ERROR02":
                        strMessage = _stringLocalizer["PageText0268"];
                        break;
                    default:
                        strMessage = mmgr.Message;
                        break;
                }
            }
        }
    }
}
