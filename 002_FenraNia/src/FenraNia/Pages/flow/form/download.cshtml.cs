/*
 * Serves a stored attachment to a signed-in user as a binary download. The id is checked against a
 * pattern and looked up in the attachment repository. On first request the file is copied from
 * storage into a local attachments/download folder; later requests stream it from there.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;


using FenraNia;
using FenraNia.Base;
using FenraNia.Code;

namespace FenraNia.Pages.flow.form
{
    [Authorize]
    public partial class downloadModel : PageModel
    {
        #region 屬性定義

        [BindProperty(Name = "attach_id", SupportsGet = true)]
        public string strAttachId { get; set; }

        #endregion

        #region 方法定義

        /// <summary>Sends the attachment, fetched from the storage into attachments/download/.</summary>
        public async Task<ActionResult> OnGetAsync()
        {
            // A null id becomes the empty string, which the pattern rejects, so both return 400
            // before any lookup.
            if (!ValidateAttachId(strAttachId ?? ""))
                return BadRequest();

            DataRow drwAttachment = this._commonService.AttachmentRepository.Get(strAttachId);

            if (drwAttachment == null)
                return NotFound();

            // The local name is the id plus the stored extension, e.g. id "a1" with extension
            // "pdf" gives "a1.pdf"; the browser saves it under this name too.
            string strFileName = strAttachId + "." + DataTypeTools.GetString(drwAttachment, "file_extension");
            string strFilePath = Path.Combine(new WebPathTools(_fileProviderFactory).GetRootPath(), "attachments/download", strFileName);

            // An existing local copy is reused as is, so the storage fetch runs only once per
            // name.
            if (!System.IO.File.Exists(strFilePath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(strFilePath));
                await new WebStorageTools(_fileProviderFactory).CopyToLocalAsync(optAppSetting, drwAttachment, strAttachId, strFilePath);
            }

            return PhysicalFile(strFilePath, "application/octet-stream", strFileName);
        }

        /// <summary>
        /// 驗證附件編號
        /// </summary>
        /// <param name="attachId"></param>
        /// <returns></returns>
        public bool ValidateAttachId(string attachId)
        {
            // Accepts alphanumeric runs joined by single dots: "ab.c1" passes, while "", ".a",
            // "a..b" and anything containing a slash fail.
            var patternAttachId = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z0-9]+(\.[a-zA-Z0-9]+)*$");

            return patternAttachId.IsMatch(attachId);
        }

        #endregion
    }
}
