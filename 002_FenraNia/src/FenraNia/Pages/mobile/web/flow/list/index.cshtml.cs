/*
 * Mobile list of workflow runs. OnGet sets the flow menu, has flow.list.indexModel build the list
 * through OnGetList, and then copies its list text and total count into this page's fields for the
 * markup.
 */
using System.Text;
using System.Web;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;

namespace FenraNia.Pages.mobile.web.flow.list
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public string strMenu;
        public string strCreateWork;
        public string strTotalItems;
        public string strListText;
        public StringBuilder sbListText;

        public string strMessage;

        public void OnGet()
        {
            strMenu = FenraNia.Base.MyBase.FlowMenu;
            var desktop = FenraNia.Base.MyBase.Desktop<FenraNia.Pages.flow.list.indexModel>(this);
            desktop.OnGetList();
            strListText = desktop.strListText;
            // sbListText starts as a builder copy of the same text, and the total is kept as a
            // string.
            sbListText = new StringBuilder(strListText);
            strTotalItems = desktop.TotalItems.ToString();
        }

        /// <summary>
        /// Returns the link unchanged.
        /// </summary>
        public string appLink(string strLink)
        {
            return strLink;
        }

    }

}
