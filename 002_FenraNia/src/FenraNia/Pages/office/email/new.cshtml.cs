/*
 * Composes and sends a new email. OnGet creates a temporary upload folder whose id the form posts
 * back in strTempGuid. OnPost saves the uploaded files into that folder and measures the folder.
 * It then checks the group's storage allowance, and only after that inserts the email with the
 * folder id and total size.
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
    [ValidateAntiForgeryToken]
    public class newModel : PageModel
    {
        private readonly IStringLocalizer<newModel> _stringLocalizer;
        public newModel(IStringLocalizer<newModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        private string strGroupId = BasePage.CurrentUser.GroupId;
        private string strUserRole = BasePage.CurrentUser.RoleIdString;
        private string strClientId = BasePage.CurrentUser.ClientId;

        private string strAttach;

        public long intMaxFileSize;
        public string strAttachMaxSize;
        public bool isPost = false;
        [BindProperty]
        public string ToId { get; set; }
        [BindProperty]
        public string strSubject { get; set; }
        [BindProperty]
        public string strEmailContent { get; set; }
        [BindProperty]
        public string strTempGuid { get; set; }

        public string strMessage;
        public string strStorageError;
        public void OnGet()
        {
            TableManager tmgr = new TableManager("FenraNia", Request, Response);
            strTempGuid = tmgr.GenerateTempFile(strGroupId);
        }

        public void OnPost()
        {
            EmailManager emgr = new EmailManager();
            // Each upload is saved by waiting on the async save, so every file of this request is
            // on disk before the size is measured.
            foreach (IFormFile file in Request.Form.Files)
                FenraNia.Common.SaveFileAsync(file, FileManager.TempFolder(strTempGuid)).Wait();
            long lngTotalSize = FileManager.SizeInBytes(strGroupId, "office_email", strTempGuid);

            // A group with an allocated size of 0 cannot send at all. Otherwise a SizePercentage
            // result of 1 or more also blocks the insert, and each case shows its own localized
            // error.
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
                    // The sender id is read from BasePage.CurrentUser at post time. The recipient,
                    // subject, body and folder id come from the bound form fields.
                    bool blnSuccess = emgr.Insert(strGroupId, BasePage.CurrentUser.UserId, ToId, strSubject, strEmailContent, strTempGuid, lngTotalSize);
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
            // Set on every post, whether it failed or not, so the view can tell a submitted form
            // from a fresh one.
            isPost = true;
        }
    }
}
