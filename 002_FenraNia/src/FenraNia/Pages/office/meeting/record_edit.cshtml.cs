/*
 * Edits the signed-in user's own minutes for a meeting. OnGet loads the meeting info as the add
 * page does and pre-fills the editor with this user's record. It also lists the attachment names
 * already stored for the meeting and creates a temp folder for new uploads. OnPost saves through
 * MeetingMinutesManager.Update, and OnPostDeleteFile removes a file from the temp folder.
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
    public class record_editModel : PageModel
    {
        private readonly IStringLocalizer<record_editModel> _stringLocalizer;
        public record_editModel(IStringLocalizer<record_editModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        private long intUserId = BasePage.CurrentUser.UserId;
        private string strGroupId = BasePage.CurrentUser.GroupId;

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intMeetingId { get; set; }
        public string strMeetingTitle;
        public string strDeptName;
        public string strUserName;
        public string strCreateTime;
        [BindProperty]
        public string strRecordContent { get; set; }

        [BindProperty]
        public string strTempGuid { get; set; }
        private string strAttachment;
        public string strAttach;
        public long intMaxFileSize;
        public string strAttachMaxSize;
        public string strStorageError;
        public bool isPosted = false;
        public string strMessage;

        public void OnGet()
        {
            mgmt.meeting.mgmt.infoModel info = infoModel.Load(this, intMeetingId);
            strMeetingTitle = info.strMeetingTitle;
            strDeptName = info.strDeptName;
            strUserName = info.strUserName;
            strCreateTime = info.strCreateTime;
            strTempGuid = new TableManager("FenraNia", Request, Response).GenerateTempFile(strGroupId);
            strAttachMaxSize = info.strAttachMaxSize;
            strStorageError = Global.getStorageError();
            // Records are matched on "U" plus the user id, so user 42 matches "U42", and the first
            // match wins. With no match the content stays null and the editor opens empty.
            strRecordContent = info.listRecord.FirstOrDefault(record => record.strFromUserId == "U" + intUserId)?.strContent;
            // GROUP_CONCAT joins the stored file names with ", " for display. It covers every
            // 'MeetingMinutes' attachment whose foreign_id is this meeting, not only this user's.
            strAttach = Convert.ToString(SqlDb.Scalar("SELECT GROUP_CONCAT(file_name SEPARATOR ', ') FROM tbm_meeting_mgmt_attach WHERE form_name = 'MeetingMinutes' AND foreign_id = @0", intMeetingId));
        }

        public void OnPost()
        {
            MeetingMinutesManager mmgr = new MeetingMinutesManager();

            // Update takes the same arguments as the add page's Insert, including the temp folder
            // id for any newly uploaded attachments.
            bool blnSuccess = mmgr.Update(strGroupId, intUserId, intMeetingId, strRecordContent, strTempGuid);

            if (blnSuccess)
            {
                strMessage = _stringLocalizer["PageText0092"];
                isPosted = true;
            }
            else
            {

                // "ERROR02" maps to its own localized text, as on the add page; any other code
                // shows the manager's message.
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

        /// <summary>
        /// Handler for a "DeleteFile" post; TableManager removes the file from the temp folder and
        /// builds the response.
        /// </summary>
        public ActionResult OnPostDeleteFile()
        {
            TableManager tmgr = new TableManager("FenraNia", Request, Response);
            return tmgr.DeleteTempFile();
        }
    }
}
