/*
 * Searches regulation posts by title and date range. OnGet only checks login and fills both date
 * fields with today's date. OnPost parses the page number from the form, normalizes the dates and
 * calls QueryCmsPost with list type "regulation", 10 rows per page and the session's manage flag.
 * The rows go into dtbCmsPost and the total into TotalItems.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System;
using System.Data;
using System.Net.Http;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Primitives;

namespace FenraNia.Pages.office.mgmt.cms.regulation
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class queryModel : PageModel
    {
        private readonly IStringLocalizer<queryModel> _stringLocalizer;

        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public bool isPost;
        public long TotalItems;
        public DataTable dtbCmsPost;
        public string strMessage;

        //strPostTitle
        [BindProperty] public string strPostTitle { get; set; }
        //strBeginTime
        [BindProperty] public string strBeginTime { get; set; }
        //strEndTime
        [BindProperty] public string strEndTime { get; set; }

        public void OnGet()
        {
            //初始化参数
            string strUserId = (HttpContext.Session.GetString("UserId") ?? "");
            string strDeptId = (HttpContext.Session.GetString("DeptId") ?? "");
            string strDeptName = (HttpContext.Session.GetString("DeptName") ?? "");
            if (string.IsNullOrEmpty(strUserId))
            {
                Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                response.Redirect("/" + "login/?ReturnUrl=" + Request.Path);
                return;
            }
            bool isPostCmsManage = (HttpContext.Session.GetString("IsPostCmsManage") == "True");

            //实例化对象
            CmsPostManage cmsPostManage = new CmsPostManage(ConnectionSecret.Decrypt("iiduKiiiiiidK"), 3);
            isPost = false;
            strMessage = "";

            // Dates are formatted as yyyy-MM-dd, the same text form that OnPost passes on to
            // QueryCmsPost.
            strBeginTime = DateTime.Today.ToString("yyyy-MM-dd");
            strEndTime = DateTime.Today.ToString("yyyy-MM-dd");
        }

        public void OnPost()
        {
            //初始化参数
            string strUserId = (HttpContext.Session.GetString("UserId") ?? "");
            string strDeptId = (HttpContext.Session.GetString("DeptId") ?? "");
            string strDeptName = (HttpContext.Session.GetString("DeptName") ?? "");
            if (string.IsNullOrEmpty(strUserId))
            {
                Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                response.Redirect("/" + "login/?ReturnUrl=" + Request.Path);
                return;
            }
            bool isPostCmsManage = (HttpContext.Session.GetString("IsPostCmsManage") == "True");

            //获取窗体参数
            StringValues strPage = Request.Form["pager"];

            //实例化对象
            CmsPostManage cmsPostManage = new CmsPostManage(ConnectionSecret.Decrypt("iiduKiiiiiidK"), 3);
            Int32 intPageIndex;
            Int32 intPageSize = 10;
            Int64 intTotal;
            DataTable dtbTemp;
            isPost = false;
            strMessage = "";

            // A missing or non-numeric "pager" form value falls back to page 1.
            if (Int32.TryParse(strPage.ToString(), out intPageIndex)) { } else { intPageIndex = 1; }
            // A begin value that parses as a whole number, such as 5, is replaced by the fixed
            // start-date literal. A normal yyyy-MM-dd string does not parse as Int32 and is passed
            // through unchanged.
            if (Int32.TryParse(strBeginTime, out Int32 intBeginTime)) { strBeginTime = "2000-01-01"; } else { }
            // Likewise, a numeric end value becomes tomorrow's date, so the range takes in all of
            // today.
            if (Int32.TryParse(strEndTime, out Int32 intEndTime)) { strEndTime = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"); } else { }
            //列表查询
            dtbTemp = cmsPostManage.QueryCmsPost(_stringLocalizer, HttpContext, strUserId, isPostCmsManage, false, "4", 0, "regulation", strPostTitle, "", "", "", "", strBeginTime, strEndTime, intPageIndex, intPageSize, out intTotal);
            // intTotal comes from the out parameter of QueryCmsPost and counts all matches, not
            // just the 10 rows of the current page.
            TotalItems = intTotal;
            dtbCmsPost = dtbTemp;
            // An empty page sets the 'no matching records' message. dtbCmsPost is still assigned,
            // so the view gets the returned table rather than null.
            if (dtbTemp.Rows.Count > 0) { } else { strMessage = _stringLocalizer["没有符合条件的记录"]; }
        }
    }
}
