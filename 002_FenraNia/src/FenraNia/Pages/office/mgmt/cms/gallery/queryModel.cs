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
using Microsoft.Extensions.Localization;



namespace FenraNia.Pages.office.mgmt.cms.gallery
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class queryModel : PageModel
    {
        private readonly IStringLocalizer<queryModel> _stringLocalizer;

        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        /// <summary>
        /// These search fields bind only from a posted form, never from the query string, so a
        /// search has to be submitted by POST.
        /// </summary>
        [BindProperty] public string strPostTitle { get; set; }
		[BindProperty] public string strBeginTime { get; set; }
		[BindProperty] public string strEndTime { get; set; }
        
        private string _postTitle;
		private string _beginTime;
		private string _endTime;
		public Boolean isPost;
		public Int64 TotalItems;
		/// <summary>
		/// Stays null until a handler fills it, so the view must check it before looping over rows.
		/// </summary>
		public System.Data.DataTable dtbCmsPost;
		public string strMessage;

		public void OnGet()
		{
			
		}

		public void OnPost()
		{
			
		}

		public string DisplayGalleryThumbnail(string postId, string attachmentId, string homePicture)
		{
			return "";
		}
		
    }//End of public class queryModel : PageModel
}//End of namespace FenraNia.Pages.office.mgmt.cms.gallery
