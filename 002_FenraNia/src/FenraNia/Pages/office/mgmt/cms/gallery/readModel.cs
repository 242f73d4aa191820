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
using Microsoft.Extensions.Localization;
using FenraNia.Movement;

namespace FenraNia.Pages.office.mgmt.cms.gallery
{
    [ValidateAntiForgeryToken]
	[Authorize]
    public class readModel : PageModel
    {
        private readonly IStringLocalizer<readModel> _stringLocalizer;

        public readModel(IStringLocalizer<readModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        /// <summary>
        /// The post id binds from the "id" value on GET as well as POST. A missing or non-numeric
        /// value leaves it at 0.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; }
        /// <summary>
        /// Comment text binds only on POST, so the GET handlers, including DeleteReply, always see
        /// it as null.
        /// </summary>
        [BindProperty] public string strContent { get; set; }
	    
		private long _postId;
		private string _content;
		public string strPostTitle;
		public string strDeptName;
		public string strUserName;
		public string strPostTime;
		public string strViewCount;
		public string strPostContent;
		public string strAttachment;
		public System.Data.DataTable dtbCmsComment;
		public string strMessage;

		public void OnGet()
		{
			
		}

		public string DisplayWithImagePreview(string userId, string attachmentId, string currentCulture)
        {
			return "";
        }

		public void OnGetDeleteReply()
		{
			
		}

		public void OnPost()
		{
			
		}

    }//End of public class readModel : PageModel
}//End of namespace FenraNia.Pages.office.mgmt.cms.gallery
