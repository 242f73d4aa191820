/*
 * Reuses indexModel.OnGetList through this PageContext, so this page's query applies, and keeps
 * its HTML, or "" if it returns anything but ContentResult.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;

namespace FenraNia.Pages.flow.list;

[Authorize]
public class todo_listModel : PageModel
{
    #region 声明
    public string strHtmlText;
    #endregion

    public void OnGet()
    {
        strHtmlText = new indexModel(null) { PageContext = PageContext }.OnGetList() is ContentResult result ? result.Content : "";
    }
}
