/*
 * Edits an existing events post for a department manager. GET fills the form from the post row and
 * lists the post's files with delete and home-picture links. POST saves the form and moves files
 * uploaded meanwhile from a per-form temp folder into the post's folder. Every handler first runs
 * NoPermission, which sets _strUserId and strMessage, so OnPost's temp path depends on LoadPost
 * having run before it. strTempGuid is issued on GET and comes back with the form to name that
 * temp folder, while DeleteFile and HomePicture take a file name from the query and check it
 * through AttachedFile.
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
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.Http.Features;
using System.Threading.Tasks.Dataflow;
using FenraNia.Movement;
using Brasator.FenraNia.Data;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.mgmt.cms.events
{
	[ValidateAntiForgeryToken]
    [Authorize]
    public class editModel : PageModel
    {
        private readonly IStringLocalizer<editModel> _stringLocalizer;

        public editModel(IStringLocalizer<editModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
		[BindProperty(Name = "id", SupportsGet = true)]
		public long intPostId { get; set; }
		[BindProperty(Name = "pager", SupportsGet = true)]
		public long intPage { get; set; }
		[BindProperty] public string ToId { get; set; }
		[BindProperty] public string ToName { get; set; }
		[BindProperty] public string ToUser { get; set; }
		[BindProperty] public string ToUserName { get; set; }
		[BindProperty] public string strPostTitle { get; set; }
		[BindProperty] public string strPostContent { get; set; }
		[BindProperty] public string strPostContentRichtext { get; set; }
		[BindProperty] public Boolean isPublished { get; set; } = true;
		[BindProperty] public Boolean isAllowComment { get; set; } = true;
		[BindProperty] public string strTempGuid { get; set; }

		private long _postId;
		private long _page;
		private string _toId;
		private string _toName;
		private string _toUser;
		private string _toUserName;
		private string _postTitle;
		private string _postContent;
		private string _postContentRichtext;
		private Boolean _isPublished;
		private Boolean _isAllowComment;
		private string _tempGuid;
		private string _strUserId;
		public string strAttach;
		public long intMaxFileSize;
		public string strAttachMaxSize;
		public Boolean isPost;
		public string strMessage;
		public string strStorageError;
		public void OnGet()
		{
			var dbContext = new HRMDbContext(FenraNia.Code.SQLConn.HRMDbContext());
			// On null, strMessage already says why (no permission or no such post) and the form
			// keeps its default values.
			var clsCmsPost = LoadPost(dbContext);
			if (clsCmsPost == null)
			{
				return;
			}

			_page = intPage;
			ToId = clsCmsPost.PostToId;
			ToUser = clsCmsPost.PostToType;
			// Both names come from the user whose id equals the post's target id. With no match,
			// both are null.
			ToName = ToUserName = dbContext.users.Where(x => x.UserId == ToId).ToList().FirstOrDefault()?.Name;
			strPostTitle = clsCmsPost.Subject;
			strPostContent = strPostContentRichtext = clsCmsPost.Content;
			isPublished = clsCmsPost.Published;
			isAllowComment = clsCmsPost.AllowComment;

			var fileService = new FileService(new AppSettings());
			strAttach = "";
			// Attachments holds comma-joined file names, and empty entries from doubled or
			// trailing commas are dropped, e.g. "a.jpg,,b.pdf" yields a.jpg and b.pdf.
			foreach (var f in dbContext.cmsAttachments.Where(x => x.CmsPostId == intPostId).ToList().SelectMany(x => x.Attachments.Split(',', StringSplitOptions.RemoveEmptyEntries)))
			{
				// The name is URI-escaped for the query and HTML-encoded for the link text, so a
				// name holding & or < keeps its meaning in both places.
				string strQuery = "id=" + intPostId + "&pager=" + _page + "&file=" + Uri.EscapeDataString(f);
				strAttach += "<a href='" + fileService.GetAttachUrl(intPostId, "cmsPosts", f) + "'>" + System.Net.WebUtility.HtmlEncode(f) + "</a> "
					+ "<button type='submit' formaction='edit?handler=DeleteFile&" + strQuery + "'>Delete</button> <a href='edit?handler=HomePicture&" + strQuery + "'>Home picture</a><br />";
			}

			// A fresh guid on each GET names the temp folder this form's uploads go to. OnPost
			// reads it back from the form.
			strTempGuid = Guid.NewGuid().ToString();
			// Limit in bytes for the page, e.g. a setting of 2048 KB gives 2097152.
			intMaxFileSize = new AppSettings().intMaxFileSizeKB * 1024;
			strAttachMaxSize = new AppSettings().intMaxFileSizeKB + " KB";
		}

		public void OnPost()
		{
			var dbContext = new HRMDbContext(FenraNia.Code.SQLConn.HRMDbContext());
			var clsCmsPost = LoadPost(dbContext);
			if (clsCmsPost == null)
			{
				return;
			}

			isPost = true;
			clsCmsPost.PostToId = ToId;
			clsCmsPost.Subject = strPostTitle;
			clsCmsPost.Content = strPostContent;
			clsCmsPost.Published = isPublished;
			clsCmsPost.AllowComment = isAllowComment;

			// The files uploaded to the temp folder meanwhile join the post's files, as new does.
			var fileService = new FileService(new AppSettings());
			// _strUserId was filled by NoPermission through LoadPost above, so the temp path is
			// built for the signed-in manager.
			var tempPath = fileService.GetTempPath(_strUserId, "cms/" + strTempGuid);
			// The posted value must parse as a guid before its folder is used. A missing folder
			// means nothing was uploaded, and only the post fields change.
			if (Guid.TryParse(strTempGuid, out _) && System.IO.Directory.Exists(tempPath))
			{
				var newPath = fileService.GetAttachPath(0, clsCmsPost.DepartmentId, "cmsPosts", intPostId);
				System.IO.Directory.CreateDirectory(newPath);
				var files = new System.IO.DirectoryInfo(tempPath).GetFiles();
				foreach (var f in files)
				{
					// The second argument overwrites a file of the same name already in the post's
					// folder.
					f.MoveTo(System.IO.Path.Combine(newPath, f.Name), true);
				}
				fileService.DeleteTempFolder(_strUserId, "cms/" + strTempGuid);

				var clsAttachment = dbContext.cmsAttachments.Where(x => x.CmsPostId == intPostId).ToList();
				if (clsAttachment.Count == 0)
				{
					dbContext.cmsAttachments.Add(new cmsAttachment() { CmsPostId = intPostId, CreateUserId = _strUserId, CreateDepartmentId = clsCmsPost.DepartmentId, Attachments = string.Join(",", files.Select(x => x.Name)) });
				}
				else
				{
					// Union keeps the existing order and adds only names not yet listed, so a
					// re-uploaded file appears once, e.g. "a.jpg,b.pdf" plus b.pdf and c.png gives
					// "a.jpg,b.pdf,c.png".
					clsAttachment[0].Attachments = string.Join(",", clsAttachment[0].Attachments.Split(',', StringSplitOptions.RemoveEmptyEntries).Union(files.Select(x => x.Name)));
				}
			}
			// One save writes the post fields and the attachment list together.
			dbContext.SaveChanges();

			Response.Redirect("index?pager=" + intPage);
		}

		public ActionResult OnPostDeleteFile()
		{
			var dbContext = new HRMDbContext(FenraNia.Code.SQLConn.HRMDbContext());
			var clsAttachment = dbContext.cmsAttachments.Where(x => x.CmsPostId == intPostId).ToList();
			string strFile = AttachedFile();
			if (strFile == null || clsAttachment.Count == 0)
			{
				// strMessage was set by AttachedFile when the file check failed. When the file
				// exists but the post has no attachment row, it is null.
				return StatusCode(500, new { error = new { message = strMessage } });
			}

			System.IO.File.Delete(strFile);
			// Drops each list entry equal to the deleted file's name, compared exactly, case
			// included.
			clsAttachment[0].Attachments = string.Join(",", clsAttachment[0].Attachments.Split(',').Where(x => x != System.IO.Path.GetFileName(strFile)));
			dbContext.SaveChanges();
			return new JsonResult(new { fileName = System.IO.Path.GetFileName(strFile) });
		}

		/// <summary>Events have no cover picture: this only checks that the post has the file.</summary>
		public ActionResult OnGetHomePicture()
        {
			string strFile = AttachedFile();
			if (strFile == null)
			{
				return StatusCode(500, new { error = new { message = strMessage } });
			}
			return new JsonResult(new { fileName = System.IO.Path.GetFileName(strFile) });
		}

		/// <summary>The post that id names, or null when there is none or the user may not manage it (strMessage says why).</summary>
		cmsPost LoadPost(HRMDbContext dbContext)
		{
			if (NoPermission())
			{
				return null;
			}
			var clsCmsPost = dbContext.cmsPosts.Where(x => x.CmsPostId == intPostId).ToList();
			if (clsCmsPost.Count == 0)
			{
				strMessage = _stringLocalizer["notexists"];
				return null;
			}
			return clsCmsPost[0];
		}

		/// <summary>The manager's user id goes to _strUserId; without one, strMessage says why.</summary>
		bool NoPermission()
		{
			var session = new FenraNia.Code.SessionService(this.HttpContext);
			_strUserId = session.GetString("strUserId") ?? "";
			if (_strUserId == "" || session.GetString("strUserIsDepartmentManager") != "Y")
			{
				strMessage = _stringLocalizer["msgNoPermission"];
				return true;
			}
			return false;
		}

		/// <summary>The path of the post's file that query "file" names, or null (strMessage says why).</summary>
		string AttachedFile()
		{
			if (NoPermission())
			{
				return null;
			}
			// An absent query value gives "" and is refused below.
			string strFile = Request.Query["file"].ToString();
			string strPath = System.IO.Path.Combine(new FileService(new AppSettings()).GetAttachPath(0, "", "cmsPosts", intPostId), strFile);
			// GetFileName must return the value unchanged, so a name with any directory part, such
			// as "../x.jpg", is refused before the path is used.
			if (strFile == "" || System.IO.Path.GetFileName(strFile) != strFile || !System.IO.File.Exists(strPath))
			{
				strMessage = _stringLocalizer["notexists"];
				return null;
			}
			return strPath;
		}


	}//End of public class editModel : PageModel
}//End of namespace FenraNia.Pages.office.mgmt.cms.events
