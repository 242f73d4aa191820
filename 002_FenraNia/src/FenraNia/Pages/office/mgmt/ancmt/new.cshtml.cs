/*
 * Publishes an announcement. OnGet issues a temporary id and the upload limits the form shows.
 * OnPostAsync validates the subject and dates, stores the posted files under that id and inserts
 * the announcement row that refers to them. strTempGuid must survive the round trip from GET to
 * POST, because it is the key that ties the row to its attachments.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.DependencyInjection;

namespace FenraNia.Pages.office.mgmt.ancmt
{
	[Authorize]
	[ValidateAntiForgeryToken]
	public class newModel : PageModel
	{
		private readonly IStringLocalizer<newModel> _stringLocalizer;

		private string _userId;

		[BindProperty]
		public string ToId
		{
			get;
			set;
		}

		[BindProperty]
		public string ToUser
		{
			get;
			set;
		}

		[BindProperty]
		public bool isImportant
		{
			get;
			set;
		}

		[BindProperty]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string strSubject
		{
			get;
			set;
		}

		[BindProperty]
		public string strBeginDate
		{
			get;
			set;
		}

		[BindProperty]
		public string strEndDate
		{
			get;
			set;
		}

		[BindProperty]
		public string strAnnouncementContent
		{
			get;
			set;
		}

		private string _deptId;

		private bool _isAdmin;

		private string _userName;

		private string _attachmentIds;

		private string _attachmentNames;

		private string _storageType;

		private string _uploadPath;

		public long intMaxFileSize;

		public string strAttachMaxSize;

		/// <summary>
		/// Made on GET; round-trips with the form.
		/// </summary>
		[BindProperty]
		public string strTempGuid
		{
			get;
			set;
		}

		public bool isPost;

		public string strMessage;

		public string strStorageError;

		public newModel(IStringLocalizer<newModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}

		public void OnGet()
		{
			strTempGuid = Guid.NewGuid().ToString("N");
			// The limit in bytes is digFileSize times int1024 twice, while strAttachMaxSize keeps
			// the bare digFileSize figure for display.
			intMaxFileSize = Global.digFileSize * Global.int1024 * Global.int1024;
			strAttachMaxSize = Global.digFileSize.ToString();
			strStorageError = Global.strStorageApiError;
		}

		/// <summary>Publishes the announcement, with the files posted beside it as its attachment strTempGuid.</summary>
		public async Task OnPostAsync()
		{
			// Set first so the view knows a post happened even when validation stops it.
			isPost = true;
			// A non-null message means the input failed and nothing is written. On success the
			// parsed dates come back through the out parameters.
			strMessage = editModel.CheckAnnouncement(strBeginDate, strEndDate, strSubject, out DateTime dtmBeginDate, out DateTime dtmEndDate);
			if (strMessage != null)
				return;
			try
			{
				_userId = Global.strLoginUserId;
				_deptId = Global.strLoginDeptId;
				// The length limit passed is int.MaxValue, so content length is not capped here.
				string strContent = new TextChecker().CheckText(strAnnouncementContent, true, int.MaxValue, "");
				await FenraNia.Common.SaveAttachmentsFromFormAsync(Request.Form.Files, strTempGuid);
				// @6 fills both Richtext and Content with the same checked text. ToId falls back
				// to an empty string when no addressee was chosen.
				FenraNia.Code.SqlDb.Execute("INSERT INTO announcements (ToId, ToTypeCode, Important, Subject, BeginDate, EndDate, Richtext, Content, DepartmentId, Attachment, PublisherId, CreateTime) VALUES (@0, @1, @2, @3, @4, @5, @6, @6, @7, @8, @9, NOW())",
					ToId ?? "", ToUser, isImportant, strSubject, dtmBeginDate, dtmEndDate, strContent, _deptId, strTempGuid, _userId);
				strMessage = _stringLocalizer["Announcement published."];
			}
			catch (Exception ex)
			{
				strMessage = Global.CompriseLoadErrorMessage(_stringLocalizer, ex);
			}
		}
	}
}
