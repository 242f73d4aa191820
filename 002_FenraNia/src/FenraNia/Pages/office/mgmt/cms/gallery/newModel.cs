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


namespace FenraNia.Pages.office.mgmt.cms.gallery
{
    /// <summary>
    /// Only signed-in users reach this page, and a POST without a valid antiforgery token is
    /// rejected before OnPost runs.
    /// </summary>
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
		/// <summary>
		/// These two flags bind only on POST. If the form sends no value for a flag, it keeps its
		/// initial true, so a new post is published and open to comments by default.
		/// </summary>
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
			
		}

		public void OnPost()
		{
			
		}

    }//End of public class newModel : PageModel
}//End of namespace FenraNia.Pages.office.mgmt.cms.gallery
