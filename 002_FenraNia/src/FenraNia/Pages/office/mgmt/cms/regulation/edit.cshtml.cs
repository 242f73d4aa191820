using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Localization;
using Brasator.FenraNia.Office;

namespace FenraNia.Pages.office.mgmt.cms.regulation
{
    /// <summary>
    /// The antiforgery token is checked on every handler here, the GET JSON handlers included.
    /// </summary>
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
        /// Plain fields are not model-bound; handlers set them for the view to read.
        /// </summary>
        public string? strAttach;
        public long intMaxFileSize;
        public string strAttachMaxSize;
        public bool isPost;
        public string? strMessage;
        public string? strStorageError;

        /// <summary>
        /// Bound from the id and pager keys on GET too. The property names are not the request
        /// keys.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; }

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage { get; set; }

        /// <summary>
        /// Bound only on POST, so OnGet sees these as null.
        /// </summary>
        [BindProperty]
        public string? ToId { get; set; }

        [BindProperty]
        public string? ToName { get; set; }

        [BindProperty]
        public string? ToUser { get; set; }

        [BindProperty]
        public string? ToUserName { get; set; }

        [BindProperty]
        public string? strPostTitle { get; set; }

        [BindProperty]
        public string? strPostContent { get; set; }

        [BindProperty]
        public string? strPostContentRichtext { get; set; }

        [BindProperty]
        public bool isPublished { get; set; }

        [BindProperty]
        public bool isAllowComment { get; set; }

        [BindProperty]
        public string? strTempGuid { get; set; }


        public void OnGet()
        {
        }

        public void OnPost()
        {
        }

        public ActionResult OnGetDeleteFile()
        {
            string strstrResult = string.Empty;
            return new JsonResult(strstrResult);
        }

        public ActionResult OnGetHomePicture()
        {
            // Always answers 404.
            return NotFound();
        }
    }
}
