/*
 * Creates a gallery album for system managers and administrators. GET issues the temp guid that
 * names this form's upload storage and states the file size limit. POST stores the uploaded files
 * under that guid, creates the post row through procedure cmsPostNew, and resets the form for
 * another album. IsManager guards both handlers and redirects anyone else to the denied page.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.VisualBasic;
using System.Dynamic;
using Microsoft.VisualBasic.FileIO;
using FenraNia.Code;
using System.Reflection.Metadata;
using Microsoft.Extensions.Configuration.UserSecrets;
using static System.Net.Mime.MediaTypeNames;
using System.Reflection.Emit;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.AspNetCore.Localization.Routing;
using Microsoft.Extensions.Localization;
using System.Runtime.InteropServices.ObjectiveC;


using FenraNia.Movement;
using FenraNia.Component;
using FenraNia.Storage;


namespace FenraNia.Pages.office.mgmt.cms.gallery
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

        [BindProperty] public string ToId { get; set; }
        [BindProperty] public string ToUser { get; set; }
        [BindProperty] public string strPostTitle { get; set; }
		[BindProperty] public string strPostContent { get; set; }
		[BindProperty] public Boolean isPublished { get; set; } = true;
		[BindProperty] public Boolean isAllowComment { get; set; } = true;
		[BindProperty] public string strTempGuid { get; set; }
	    
		private string _toId;
		private string _toUser;
		private string _postTitle;
		private string _postContent;
		private Boolean _isPublished;
		private Boolean _isAllowComment;
		private string _tempGuid;
		public long intMaxFileSize;
		public string strAttachMaxSize;

		public Boolean isPost;
		public string strMessage;
		public string strStorageError;

		public void OnGet()
		{
			if (!IsManager())
				return;
			// The same guid, with "_content" appended, names the folder that upload_image stores
			// the editor's images in.
			strTempGuid = Guid.NewGuid().ToString();
			intMaxFileSize = new AppSettings().intMaxFileSizeKB * 1024;
			strAttachMaxSize = new AppSettings().intMaxFileSizeKB + " KB";
		}

		/// <summary>Creates the album (category 5) with the posted files and those uploaded for it (storage "cms").</summary>
		public void OnPost()
		{
			// Checked again on POST, since GET's check does not carry over between requests.
			if (!IsManager())
				return;
			clsUserInfo objUserInfo = new();
			string strUserIdSession = objUserInfo.GetUserId(User);
			string strUserGroupId = objUserInfo.GetUserGroupId(User);
			string strStorageCategory = "cms";
			// The storage folder named by category and guid is made before Upload writes to it,
			// and MkDir's result is handed to Upload as strMission.
			string strMission = new clsStorageService(HttpContext.RequestServices).MkDir(strStorageCategory, strTempGuid);
			// Upload also sets strAttachMaxSize and strStorageError for the view. The storage key
			// is the category and guid joined with no separator.
			clsAttachmentService.Upload(_stringLocalizer, 5, 0, strStorageCategory + strTempGuid, 0, strStorageCategory, strTempGuid, strUserIdSession,
				DateTime.Now.ToString("yyyyMMddHHmmssffff"), strUserIdSession, strUserGroupId, objUserInfo.GetUserLanguage(User), strMission, out strAttachMaxSize, out strStorageError);

			clsSQL objSQL = new();
			objSQL.strProcedureName = "cmsPostNew";
			// The published and comment flags come from the raw form values, so only "1" gives Y,
			// and an unchecked box or any other value gives N. The title is cleaned, then
			// shortened with a limit of 500.
			objSQL.ArrParameters.AddRange(new object[] { 5, 0, 0, strUserIdSession, strUserGroupId, clsSysSecurity.CleanString(ToId), clsSysSecurity.CleanString(ToUser),
				clsSysSecurity.ShrinkString(clsSysSecurity.CleanString(strPostTitle), 500), "", "", "N", Request.Form["isPublished"] == "1" ? "Y" : "N",
				Request.Form["isAllowComment"] == "1" ? "Y" : "N", clsSysSecurity.CleanString(strPostContent), 0, strUserIdSession, strUserGroupId });
			clsDataAccess.ExecuteNonQuery(objSQL.strProcedureName + " " + objSQL.SQLParameters1(), objSQL.ArrParameters, out Dictionary<string, object> outputParameters);

			// After saving, the fields are cleared and a new guid is issued, so the page returns
			// as an empty form with a fresh upload folder name.
			isPost = true;
			strMessage = _stringLocalizer["cms_gallery_create_success"];
			ToId = null;
			ToUser = null;
			strPostTitle = "";
			strPostContent = "";
			strTempGuid = Guid.NewGuid().ToString();
		}

		/// <summary>Only system managers and administrators make albums: others are sent to the denied page.</summary>
		bool IsManager()
		{
			clsUserInfo objUserInfo = new();
			if (objUserInfo.GetIsSysMgmt(User) || objUserInfo.GetIsAdmin(User))
				return true;
			// Redirect only sets the response, so each caller must return at once, as both
			// handlers do.
			Response.Redirect(ConfigSettings.ApplicationPath + "denied");
			return false;
		}

    }//End of public class newModel : PageModel
}//End of namespace FenraNia.Pages.office.mgmt.cms.gallery
