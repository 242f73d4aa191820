/*
 * Takes one image from the content editor, stores it under the album form's temp guid with
 * "_content" appended, and answers JSON with the image URL. The class attributes cap the request
 * and its multipart body at 20971520 bytes. The upload is stored under category 5 in storage
 * "cms", the same as the album's attachments in newModel.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Dynamic;
using Microsoft.VisualBasic.FileIO;
using FenraNia.Code;
using Microsoft.Extensions.Configuration.UserSecrets;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Localization;
using FenraNia.Component;
using FenraNia.Storage;

namespace FenraNia.Pages.office.mgmt.cms.gallery
{
    [Authorize]
    [IgnoreAntiforgeryToken]
	[RequestFormLimits(MultipartBodyLengthLimit = 20971520)]
	[RequestSizeLimit(20971520)]
    public class upload_imageModel : PageModel
    {
        private readonly IStringLocalizer<upload_imageModel> _stringLocalizer;

        public upload_imageModel(IStringLocalizer<upload_imageModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        /// <summary>Keeps the editor's image (storage "cms", category 5) until its album is saved; answers its URL.</summary>
        public ActionResult OnPost(IFormFile upload)
        {
			clsUserInfo objUserInfo = new();
			string strUserIdSession = objUserInfo.GetUserId(User);
			string strStorageCategory = "cms";
			// The guid comes from the form field strTempGuid that newModel issued. The suffix
			// keeps editor images in their own folder, apart from the attachments newModel stores
			// under the plain guid.
			string strStorageGuid = Request.Form["strTempGuid"] + "_content";
			string strMission = new clsStorageService(HttpContext.RequestServices).MkDir(strStorageCategory, strStorageGuid);
			string strAttachId = clsAttachmentService.Upload(_stringLocalizer, 5, 0, strStorageCategory + strStorageGuid, 0, strStorageCategory, strStorageGuid, strUserIdSession, "",
				strUserIdSession, objUserInfo.GetUserGroupId(User), objUserInfo.GetUserLanguage(User), strMission, out string strAttachMaxSize, out string strStorageError, upload);
			// Upload returns "0" when nothing was stored. The URL is then empty, and the JSON sets
			// uploaded to 0 with strStorageError as the message.
			string strPictureUrl = strAttachId == "0" ? "" : clsAttachmentService.GetUrl(Convert.ToInt64(strAttachId), strStorageCategory + "/" + upload.FileName);
			return new JsonResult(new { url = strPictureUrl, uploaded = strAttachId == "0" ? 0 : 1, error = new { message = strStorageError } });
		}
    }//End of public class upload_imageModel : PageModel
}//End of namespace FenraNia.Pages.office.mgmt.cms.gallery
