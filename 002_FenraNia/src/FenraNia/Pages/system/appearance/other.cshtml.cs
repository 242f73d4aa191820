using CoreNet.Service;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.system.appearance
{
    [Authorize]
    public class otherModel : PageModel
    {
        private readonly IStringLocalizer<otherModel> _stringLocalizer;
        public otherModel(IStringLocalizer<otherModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty]
        public string strHomeLayout { get; set; }
        [BindProperty]
        public bool isTopbarAbout { get; set; } = true;
        [BindProperty]
        public string strMenuWidth { get; set; }
        [BindProperty]
        public string strOnlineNumber { get; set; }
        [BindProperty]
        public string strDeptListWidth { get; set; }
        [BindProperty]
        public string strHeight { get; set; }
        [BindProperty]
        public string strWidth { get; set; }
        public string strLitHomeLeft;
        public string strLitHomeRight;
        public string strMessage;
        public void OnGet()
        {
        }
        public void OnPost()
        {
        }
    }
}
