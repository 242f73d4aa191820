/*
 * Lists the regulation CMS posts for the session user ten to a page, with a pagination bar and a
 * message when nothing matches. OnGet clamps the requested page and queries through CmsPostManage,
 * which also returns the total count. It then builds the pager HTML from that count.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Brasator.FenraNia.Office;
using System.Data;
using System.Text.Json.Nodes;
using System.Text.Json;
using System.Web;

namespace FenraNia.Pages.office.mgmt.cms.regulation
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }

        public long TotalItems;
        public int PageSize;
        /// <summary>
        /// Ceiling division: 23 items at 10 per page gives (23 + 9) / 10 = 3 pages.
        /// </summary>
        public long TotalPages { get { return ((TotalItems + PageSize - 1) / PageSize); } }
        public string? strPager;
        public DataTable? dtbCmsPost;
        public string? strMessage;

        public void OnGet()
        {
            //初始化参数
            string strUserId = (HttpContext.Session.GetString("UserId") ?? "");
            bool isPostCmsManage = (HttpContext.Session.GetString("IsPostCmsManage") == "True");

            //列表查询
            CmsPostManage cmsPostManage = new CmsPostManage(ConnectionSecret.Decrypt("iiduKiiiiiidK"), 3);
            PageSize = 10;
            // A missing, zero or negative pager value becomes page 1.
            CurrentPage = Math.Max(CurrentPage, 1);
            // TotalItems is filled through the out argument and feeds both TotalPages and the
            // pager.
            dtbCmsPost = cmsPostManage.QueryCmsPost(_stringLocalizer, HttpContext, strUserId, isPostCmsManage, false, "4", 0, "regulation", "", "", "", "", "", "", "", (int)CurrentPage, PageSize, out TotalItems);
            strPager = Global.MakePagination("office/mgmt/cms/regulation", (int)CurrentPage, PageSize, 50, TotalItems, "", "30", "", -1);
            // An empty message when rows exist; otherwise the localized no-records text.
            strMessage = (dtbCmsPost.Rows.Count > 0) ? "" : _stringLocalizer["没有符合条件的记录"];
        }
    }
}
