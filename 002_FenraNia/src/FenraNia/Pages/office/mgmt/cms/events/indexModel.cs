/*
 * Lists the events posts for a department manager one page at a time. All rows come from
 * queryModel.GetEventList, and only the slice for the requested page is copied into dtbCmsPost for
 * the view. Pager HTML is built from the total row count. Without a session user id and the
 * manager flag, only strMessage is set.
 */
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

namespace FenraNia.Pages.office.mgmt.cms.events
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "pager", SupportsGet = true)] public long CurrentPage { get; set; }
        /// <summary>
        /// Rounds up, e.g. 23 items at 10 per page gives 3 pages, and 0 items gives 0.
        /// </summary>
        public long TotalPages { get { return (long)Math.Ceiling(decimal.Divide(TotalItems, PageSize)); } }

        private long _currentPage;

		public long TotalItems;
		public int PageSize;
		public string strPager;
		public System.Data.DataTable dtbCmsPost;
		public string strMessage;

		public void OnGet()
		{
			var session = new FenraNia.Code.SessionService(this.HttpContext);
			string _strUserId = session.GetString("strUserId") ?? "";
			if (_strUserId == "" || session.GetString("strUserIsDepartmentManager") != "Y")
			{
				strMessage = _stringLocalizer["msgNoPermission"];
				return;
			}

			// A page of 0 or below, as left by a missing pager value, becomes 1.
			_currentPage = Math.Max(CurrentPage, 1);
			PageSize = Convert.ToInt32(CmsFunction.FetchSysPara("CMS", "EventsPageDataQty"));
			var dt = queryModel.GetEventList(_strUserId);
			TotalItems = dt.Rows.Count;
			// Clone copies the columns without rows, so ImportRow can add the page's rows under
			// the same schema.
			dtbCmsPost = dt.Clone();
			// E.g. page 3 at page size 10 skips 20 rows and takes up to 10. A page past the end
			// gives an empty table.
			foreach (System.Data.DataRow dr in dt.Rows.Cast<System.Data.DataRow>().Skip((int)(_currentPage - 1) * PageSize).Take(PageSize))
			{
				dtbCmsPost.ImportRow(dr);
			}
			strPager = Pager.CreateDefault().GetPagerHtml(_currentPage, TotalPages, WebFlow.ExtractUrl(Request) + "pager={0}", Pager.enumType.Page4);
		}
    }//End of public class indexModel : PageModel
}//End of namespace FenraNia.Pages.office.mgmt.cms.events
