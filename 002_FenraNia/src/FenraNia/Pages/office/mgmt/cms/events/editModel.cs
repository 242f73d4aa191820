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
		/// <summary>
		/// id and pager bind on GET as well as POST, so the same values reach OnGet, OnPost and the
		/// DeleteFile and HomePicture handlers. A missing value leaves 0.
		/// </summary>
		[BindProperty(Name = "id", SupportsGet = true)]
		public long intPostId { get; set; }
		[BindProperty(Name = "pager", SupportsGet = true)]
		public long intPage { get; set; }
		/// <summary>
		/// The recipient and text fields below bind only on POST; on GET they keep their defaults.
		/// </summary>
		[BindProperty] public string ToId { get; set; }
		[BindProperty] public string ToName { get; set; }
		[BindProperty] public string ToUser { get; set; }
		[BindProperty] public string ToUserName { get; set; }
		[BindProperty] public string strPostTitle { get; set; }
		[BindProperty] public string strPostContent { get; set; }
		[BindProperty] public string strPostContentRichtext { get; set; }
		/// <summary>
		/// If the posted form omits these flags they stay true, so turning one off needs an
		/// explicit false value in the form.
		/// </summary>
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
		public string strAttach;
		public long intMaxFileSize;
		public string strAttachMaxSize;
		public Boolean isPost;
		public string strMessage;
		public string strStorageError;
		public void OnGet()
		{
			
		}

		public void OnPost()
		{
			
		}
		public ActionResult OnGetDeleteFile()
		{
			return null;
		}

		public ActionResult OnGetHomePicture()
        {
			return null;
		}


	}//End of public class editModel : PageModel
}//End of namespace FenraNia.Pages.office.mgmt.cms.events
