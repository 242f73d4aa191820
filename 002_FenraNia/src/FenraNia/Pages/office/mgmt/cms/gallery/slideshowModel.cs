/*
 * Gives the management area the same album slideshow as the readers' page by running that page's
 * model and copying its results. No data is read here. Whatever access rules the readers' model
 * keeps in its OnGet apply here unchanged.
 */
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
using System.Collections.Generic;
using Microsoft.Extensions.Localization;
using FenraNia.Movement;

namespace FenraNia.Pages.office.mgmt.cms.gallery
{
    [Authorize]
    public class slideshowModel : PageModel
    {
        private readonly IStringLocalizer<slideshowModel> _stringLocalizer;

        public slideshowModel(IStringLocalizer<slideshowModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; }
        [BindProperty(Name = "guid", SupportsGet = true)]
        public string strFileGuid { get; set; }

        private long _postId;
		private string _fileGuid;

		public System.Collections.Generic.List< string > listImages;
		public string strPostTitle;
		public string strMessage;

		/// <summary>The album's images and title, as the readers' slideshow (office/cms/gallery/slideshow) gives them.</summary>
		public void OnGet()
		{
			// The readers' model is created by hand, so its localizer comes from the request
			// services. It shares this page's context and gets the id and guid as they were bound
			// here.
			var slideshow = new FenraNia.Pages.office.cms.gallery.slideshowModel(HttpContext.RequestServices.GetRequiredService<IStringLocalizer<FenraNia.Pages.office.cms.gallery.slideshowModel>>())
			{
				PageContext = PageContext, intPostId = intPostId, strFileGuid = strFileGuid
			};
			// Only listImages, strPostTitle and strMessage are copied back. Anything else the
			// readers' OnGet sets stays on that object.
			slideshow.OnGet();
			listImages = slideshow.listImages;
			strPostTitle = slideshow.strPostTitle;
			strMessage = slideshow.strMessage;
		}
    }//End of public class slideshowModel : PageModel
}//End of namespace FenraNia.Pages.office.mgmt.cms.gallery
