/*
 * Serves attachment images to signed-in users from a local attachments/images folder and fills
 * that folder from the configured storage on demand. OnGetAsync first looks for a file named
 * exactly as the id. If that is absent, it tries the id plus the repository's stored extension and
 * copies that file from storage through WebStorageTools when it is still missing. IsPathInFolder
 * checks both candidate paths so neither resolves outside the images folder. A path outside the
 * folder, a file still absent, or any logged exception all end in a null result.
 */
using Amazon.S3;
using Amazon.S3.Model;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

using Azure;
using Azure.Storage.Blobs;
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;

using FenraNia;
using FenraNia.Base;
using FenraNia.Code;

namespace FenraNia.Pages.flow.form
{
    [Authorize]
    public partial class imagesModel : PageModel
    {
        #region 屬性定義

        private readonly IStringLocalizer<imagesModel> _stringLocalizer;

        [BindProperty(Name = "id", SupportsGet = true)]
        public string attachmentId { get; set; }

        public string strMessage;

        #endregion

        #region 建構函式

        public imagesModel(IStringLocalizer<imagesModel> stringLocalizer)
        {
            this._stringLocalizer = stringLocalizer;
        }

        #endregion

        #region 方法定義

        /// <summary>
        /// Makes sure a local copy of the attachment image exists under attachments/images,
        /// fetching it from the configured storage when missing, and answers it.
        /// </summary>
        public async Task<ActionResult> OnGetAsync()
        {
            DataRow drwAttachment;

            try
            {
                WebPathTools wptTools = new WebPathTools(_fileProviderFactory);

                string strImagesPhysicalPath = string.Concat(wptTools.GetRootPath(), "attachments/images/");

                if (!Directory.Exists(strImagesPhysicalPath))
                    Directory.CreateDirectory(strImagesPhysicalPath);

                var fileExtension = string.Empty;

                if (attachmentId.LastIndexOf('.') >= 0)
                {
                    fileExtension = attachmentId.Substring(attachmentId.LastIndexOf('.'));
                }

                // Example: id "abc" first tries images/abc; if that is absent and the repository
                // has a row with extension "png", the second try is images/abc.png.
                string strImagesFilePath = strImagesPhysicalPath + attachmentId;

                // An id such as "../x" resolves outside the images folder, so the request ends
                // here with null.
                if (!IsPathInFolder(strImagesPhysicalPath, strImagesFilePath))
                    return null;

                if (!System.IO.File.Exists(strImagesFilePath))
                {

                    drwAttachment = this._commonService.AttachmentRepository.Get(attachmentId);

                    if (drwAttachment != null)
                    {
                        fileExtension = DataTypeTools.GetString(drwAttachment, "file_extension");

                        strImagesFilePath = string.Concat(strImagesFilePath, ".", fileExtension);

                        if (!IsPathInFolder(strImagesPhysicalPath, strImagesFilePath))
                            return null;

                        // The copy from storage is attempted only when the file with the extension
                        // is also absent locally.
                        if (!System.IO.File.Exists(strImagesFilePath))
                            await new WebStorageTools(_fileProviderFactory).CopyToLocalAsync(optAppSetting, drwAttachment, attachmentId, strImagesFilePath);
                    }
                }

                // GeneralTool.GetContentType picks the content type from the final path; if no
                // file exists after the steps above, control falls through to null.
                if (System.IO.File.Exists(strImagesFilePath))
                    return PhysicalFile(strImagesFilePath, GeneralTool.GetContentType(strImagesFilePath));
            }
            catch (Exception ex)
            {
                this.strMessage = ex.Message;

                Logging jsLogging = new Logging(this._fileProviderFactory);

                jsLogging.CreateLogging(ex.Message, ex.StackTrace);
            }

            return null;
        }

        private static bool IsPathInFolder(string folderPath, string filePath)
        {
            // Both paths are made absolute first, so segments like ".." are resolved before the
            // comparison.
            string strFolder = Path.GetFullPath(folderPath);

            // The trailing separator stops a sibling folder such as images2/ from matching images/
            // as a prefix; the ordinal comparison is case-sensitive.
            if (!Path.EndsInDirectorySeparator(strFolder))
                strFolder += Path.DirectorySeparatorChar;

            return Path.GetFullPath(filePath).StartsWith(strFolder, StringComparison.Ordinal);
        }

        #endregion
    }
}
