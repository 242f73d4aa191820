/*
 * Prepares a reply or forward of an existing email and sends it. For "reply" or "forward", OnGet
 * loads the source email by id and fills the subject plus a quoted body. That body is built from
 * localized labels and the decoded original content. Reply also fills the recipient, and forward
 * copies the original's attachments into a new temp folder. OnPost checks storage and inserts the
 * email like the compose page, using the folder id posted back in strTempGuid. OnPostDeleteFile
 * removes a file from that temp folder.
 */
using Brasator.FenraNia.Office;
using Brasator.FenraNia.Admin;
using Brasator.Framework;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.email
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class new2Model : PageModel
    {
        private readonly IStringLocalizer<new2Model> _stringLocalizer;
        public new2Model(IStringLocalizer<new2Model> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        private long intUserId = BasePage.CurrentUser.UserId;
        private string strGroupId = BasePage.CurrentUser.GroupId;
        /// <summary>
        /// The user id is kept as text at construction time so CurrentUser can be put back after
        /// the forward loop changes it.
        /// </summary>
        private string strUserId = BasePage.CurrentUser.UserId.ToString();
        private string strUserRole = BasePage.CurrentUser.RoleIdString;
        private string strClientId = BasePage.CurrentUser.ClientId;

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intEmailId { get; set; }

        [BindProperty(Name = "action", SupportsGet = true)]
        public string strAction { get; set; }

        public string strAttach;

        public long intMaxFileSize;
        public string strAttachMaxSize;
        public bool isPost = false;
        [BindProperty]
        public string ToId { get; set; }
        [BindProperty]
        public string ToName { get; set; }
        [BindProperty]
        public string strSubject { get; set; }
        [BindProperty]
        public string strEmailContent { get; set; }
        [BindProperty]
        public string strEmailContentTemplate { get; set; }
        [BindProperty]
        public string strTempGuid { get; set; }

        public string strTitle;
        public string strMessage;
        public string strStorageError;
        public void OnGet()
        {
            // A long always formats to a non-empty string, so this branch runs on every GET. The
            // action decides what gets filled, and any other action leaves every field unset.
            if (intEmailId.ToString() != "")
            {
                EmailManager emgr = new EmailManager();
                DataTable dtbEmail;
                string tmpEmailContent = "";
                switch (strAction)
                {
                    case "reply":
                        dtbEmail = emgr.New2GetItem(strGroupId, intUserId, intEmailId);
                        if (dtbEmail.Rows.Count > 0)
                        {
                            // A temp folder is created only when the source email exists, so a
                            // missing email leaves strTempGuid null.
                            TableManager tmgr = new TableManager("FenraNia", Request, Response);
                            strTempGuid = tmgr.GenerateTempFile(strGroupId);
                            tmpEmailContent = dtbEmail.Rows[0]["emailContent"].ToString();
                            tmpEmailContent = Brasator.Commons.SafeHtmlEncoder.HtmlDecode(tmpEmailContent);

                            // The reply goes to the original sender: ToId is its fromId, and
                            // ToName is looked up through GetUsername for that id.
                            ToId = dtbEmail.Rows[0]["fromId"].ToString();
                            ToName = emgr.GetUsername(intUserId, long.Parse(dtbEmail.Rows[0]["fromId"].ToString()));
                            strSubject = _stringLocalizer["PageText0354"] + ":" + Brasator.Commons.SafeHtmlEncoder.HtmlDecode(dtbEmail.Rows[0]["subject"].ToString());
                            // The quoted header lists sender, recipients, cc and the decoded
                            // subject, followed by the decoded original body.
                            // strEmailContentTemplate keeps the same starting body.
                            strEmailContent = "<hr/>" + _stringLocalizer["PageText0355"] + "<br/>"
                                    + _stringLocalizer["PageText0356"] + ":" + dtbEmail.Rows[0]["fromName"].ToString() + "<br/>"
                                    + _stringLocalizer["PageText0357"] + ":" + dtbEmail.Rows[0]["toName"].ToString() + "<br/>"
                                    + _stringLocalizer["PageText0358"] + ":" + dtbEmail.Rows[0]["cc"].ToString() + "<br/>"
                                    + _stringLocalizer["PageText0359"] + ":" + Brasator.Commons.SafeHtmlEncoder.HtmlDecode(dtbEmail.Rows[0]["subject"].ToString()) + "<br/><br/>"
                                    + tmpEmailContent;
                            strEmailContentTemplate = strEmailContent;
                        }
                        break;
                    case "forward":
                        dtbEmail = emgr.New2GetItem(strGroupId, intUserId, intEmailId);
                        if (dtbEmail.Rows.Count > 0)
                        {
                            TableManager tmgr = new TableManager("FenraNia", Request, Response);
                            strTempGuid = tmgr.GenerateTempFile(strGroupId);
                            tmpEmailContent = dtbEmail.Rows[0]["emailContent"].ToString();
                            tmpEmailContent = Brasator.Commons.SafeHtmlEncoder.HtmlDecode(tmpEmailContent);

                            sys_user_Manager umgr = new sys_user_Manager();
                            // The attachment column is a comma-separated list of ids, where "0",
                            // empty or null means none. Each non-empty id is added to the new temp
                            // folder under the group from the current user's cached server info.
                            string tmpAttachment = dtbEmail.Rows[0]["attachment"].ToString();
                            if (tmpAttachment != "0" && tmpAttachment != null && tmpAttachment != "")
                            {
                                SERVER_INFO_Manager smgr = new SERVER_INFO_Manager();
                                SERVER_INFO item;
                                item = smgr.GetItem_fromCache(smgr.GetId_fromCache(BasePage.CurrentUser.GroupId));
                                string[] aryAttachment = tmpAttachment.Split(',');
                                for (int i = 0; i < aryAttachment.Count(); i++)
                                {
                                    if (aryAttachment[i] != "" && aryAttachment[i] != null)
                                    {
                                        // CurrentUser is switched to each file's owner, taken from
                                        // fl_file.sys_user_id, before AddFile. After the loop it
                                        // is set back to the requesting user from strUserId. Code
                                        // after this point relies on that restore, so it must stay
                                        // after the loop.
                                        BasePage.CurrentUser = umgr.GetItem_fromCache(ORDB.ExecuteScalarForString("select sys_user_id from fl_file where attachmentId=@0", aryAttachment[i]));
                                        FileManager.AddFile(item.GroupId, "office_email", aryAttachment[i], strGroupId, strTempGuid);
                                    }
                                }
                                BasePage.CurrentUser = umgr.GetItem_fromCache(long.Parse(strUserId));
                            }

                            // Forward leaves ToId and ToName empty for the user to choose. The
                            // subject takes a different localized prefix, and the body is built
                            // exactly as for a reply.
                            strSubject = _stringLocalizer["PageText0360"] + ":" + Brasator.Commons.SafeHtmlEncoder.HtmlDecode(dtbEmail.Rows[0]["subject"].ToString());
                            strEmailContent = "<hr/>" + _stringLocalizer["PageText0355"] + "<br/>"
                                    + _stringLocalizer["PageText0356"] + ":" + dtbEmail.Rows[0]["fromName"].ToString() + "<br/>"
                                    + _stringLocalizer["PageText0357"] + ":" + dtbEmail.Rows[0]["toName"].ToString() + "<br/>"
                                    + _stringLocalizer["PageText0358"] + ":" + dtbEmail.Rows[0]["cc"].ToString() + "<br/>"
                                    + _stringLocalizer["PageText0359"] + ":" + Brasator.Commons.SafeHtmlEncoder.HtmlDecode(dtbEmail.Rows[0]["subject"].ToString()) + "<br/><br/>"
                                    + tmpEmailContent;
                            strEmailContentTemplate = strEmailContent;
                        }
                        break;
                }
            }
        }

        public void OnPost()
        {
            EmailManager emgr = new EmailManager();
            // This handler saves no posted files itself. The size covers whatever the temp folder
            // already holds, such as attachments copied in on forward.
            long lngTotalSize = FileManager.SizeInBytes(strGroupId, "office_email", strTempGuid);

            // These are the same checks as compose: a zero allocation, then a SizePercentage of 1
            // or more. Either one stops the insert with a localized error.
            if (emgr.AllocatedSize(strGroupId) == 0)
            {
                strStorageError = _stringLocalizer["PageText0045"];
            }
            else
            {
                if (emgr.SizePercentage(strGroupId, lngTotalSize) >= 1)
                {
                    strStorageError = _stringLocalizer["PageText0204"];
                }
                else
                {
                    bool blnSuccess = emgr.Insert(strGroupId, intUserId, ToId, strSubject, strEmailContent, strTempGuid, lngTotalSize);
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

            isPost = true;
        }

        /// <summary>
        /// Handler for a "DeleteFile" post; TableManager performs the deletion and builds the
        /// response.
        /// </summary>
        public ActionResult OnPostDeleteFile()
        {
            TableManager tmgr = new TableManager("FenraNia", Request, Response);
            return tmgr.DeleteTempFile();
        }
    }
}
