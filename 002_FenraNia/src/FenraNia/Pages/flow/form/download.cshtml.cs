using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;


using FenraNia;
using FenraNia.Base;
using FenraNia.Code;

namespace FenraNia.Pages.flow.form
{
    /// <summary>
    /// Only signed-in users reach this page.
    /// </summary>
    [Authorize]
    public class downloadModel : PageModel
    {
        #region 屬性定義

        [BindProperty(Name = "attach_id", SupportsGet = true)]
        public string strAttachId { get; set; }

        #endregion

        #region 方法定義

        public ActionResult OnGetAsync()
        {
            return null;
        }

        /// <summary>
        /// 驗證附件編號
        /// </summary>
        /// <param name="attachId"></param>
        /// <returns></returns>
        public bool ValidateAttachId(string attachId)
        {
            // Accepts dot-separated runs of ASCII letters and digits, e.g. "ab12" or "ab.12"; "",
            // ".ab", "a..b" and "a/b" fail. A null id throws.
            var patternAttachId = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z0-9]+(\.[a-zA-Z0-9]+)*$");

            return patternAttachId.IsMatch(attachId);
        }

        #endregion
    }
}
