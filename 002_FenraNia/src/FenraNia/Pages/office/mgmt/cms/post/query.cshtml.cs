/*
 * Searches posts of the type in type_id by title and a begin/end time range. OnGet only validates
 * the type, checks rights and loads the type name; OnPost reuses it and then runs
 * CmsPostDal.ListPosts with a one-row condition table, outside any transaction.
 */
using System.Data;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using FenraNia;

namespace FenraNia.Pages.office.mgmt.cms.post
{
    [Authorize()]
    [ValidateAntiForgeryToken]
    public partial class queryModel : PageModel
    {
        private readonly Microsoft.Extensions.Localization.IStringLocalizer<queryModel> _stringLocalizer;

        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "type_id", SupportsGet = true)]
        public string? strTypeId{ get; set; }

        [BindProperty]
        public string? strPostTitle{ get; set; }

        [BindProperty]
        public string? strBeginTime{ get; set; }

        [BindProperty]
        public string? strEndTime{ get; set; }

        public string? strTypeName{ get; set; }

        #region 基础变量定义

        public bool isPost;

        public long TotalItems;
        public DataTable dtbCmsPost;

        public string strMessage;

        #endregion


        #region 页面加载方法

        public void OnGet()
        {
            if(!ComFunc.IsInt(strTypeId))
            {
                Response.Redirect("index");
                return;
            }

            if(NoPermission())
            {
                strMessage = _stringLocalizer["您没有权限进行该操作！"];
                return;
            }

            // Stays false when OnGet returns early, which OnPost relies on.
            isPost = Request.Method == "POST";

            // 获取栏目名称
            strTypeName = AppHelper.GetTypeName(ComFunc.so_int(strTypeId));
        }

        #endregion


        #region 查询方法

        public void OnPost()
        {
            // OnGet's early returns skip setting isPost, so a bad type id or missing rights also
            // stops the search here.
            OnGet();
            if(!isPost)
            {
                return;
            }

            using(System.Data.Common.DbConnection conn=ConnFactory.CreateConnection())
            {
                DataTable dtbCondition = new DataTable();
                // Seven condition columns: the five used by the list page plus begin and end for
                // the time range.
                foreach(string strColumn in new[] { "search", "filter", "order", "ascend", "page", "begin", "end" })
                {
                    dtbCondition.Columns.Add(strColumn);
                }
                // The title goes in search and the time range in begin and end, while page is
                // fixed at 0, so only the first page of matches is fetched.
                dtbCondition.Rows.Add(strPostTitle, "", "", "", "0", strBeginTime, strEndTime);
                dtbCmsPost = CmsPostDal.ListPosts(conn, dtbCondition, ComFunc.so_int(strTypeId), User.Identity.Name);
                // From the first row: a session result gives the relogin message, otherwise the
                // row's message column is shown, even on success.
                strMessage = ComFunc.nvl(dtbCmsPost.Rows[0]["result"]) == "session" ? _stringLocalizer["请重新登录！"] : ComFunc.nvl(dtbCmsPost.Rows[0]["message"]);
                // A null totalItems counts as 0.
                TotalItems = Convert.ToInt64(ComFunc.nvl(dtbCmsPost.Rows[0]["totalItems"], "0"));
            }
        }

        #endregion
    }
}
