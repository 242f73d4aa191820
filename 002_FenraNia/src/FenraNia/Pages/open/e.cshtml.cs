using CoreNet.Service;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;


namespace FenraNia.Pages.open
{
    using Microsoft.AspNetCore.RateLimiting;
    [EnableRateLimiting("openEndpoints")]
    [ValidateAntiForgeryToken]
    public class eModel : PageModel
    {
        private readonly IStringLocalizer<eModel> _stringLocalizer;
        public eModel(IStringLocalizer<eModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "token", SupportsGet = true)]
        public string strRandom { get; set; }
        [BindProperty(Name = "orientation", SupportsGet = true)]
        public string strOrientation { get; set; }
        [BindProperty]
        public string strHandSignData { get; set; }
        public long longRunId;
        public string strRunName;
        public string strMobileWebURL;
        public string EsignColor;
        public string eSignRealColor;
        public string EsignTipSize;
        public string eSignHeight;
        public int totalSeconds;
        public string strMessage;
        public void OnGetAsync()
        {
        }
        public void OnPostAsync()
        {
        }
    }
}
