/*
 * Lists posts of the fixed type id 16392580 one page at a time, but only while a row in
 * tbAdmShiftRecord covers the database's current time; otherwise the user is sent to the
 * management index. The page number comes from the pager query value, the page size from the
 * page_size setting, and the rows from CmsPostDal.ListPosts, whose first row also carries
 * totalItems, result and message. Those bookkeeping columns are removed from the copy kept in
 * dtbCmsPost, and BuildPager receives the item count and the current page.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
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

namespace FenraNia.Pages.office.mgmt.cms.learning
{
    [Authorize()]
    public partial class indexModel : PageModel
    {
        private readonly Microsoft.Extensions.Localization.IStringLocalizer<indexModel> _stringLocalizer;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Zero-based page number taken from the pager query value; 0 is the first page, matching
        /// TotalPages.
        /// </summary>
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; } = 0;

        #region 基础变量定义

        public long TotalItems;
        public int PageSize = 10;
        /// <summary>
        /// Index of the last page: with TotalItems 25 and PageSize 10, (25+9)/10-1 = 2, so pages
        /// run 0 to 2; with no items it is (0+9)/10-1 = -1.
        /// </summary>
        public long TotalPages{ get{ return (TotalItems + PageSize - 1) / PageSize - 1; } }
        public string strPager;
        public DataTable dtbCmsPost;

        public string strMessage;

        #endregion


        #region 页面加载方法

        public void OnGet()
        {
            if(NoPermission())
            {
                strMessage = _stringLocalizer["您没有权限进行该操作！"];
                return;
            }


            using(DbConnection conn=ConnFactory.CreateConnection())
            {


                AppHelper.BeginTransaction(conn);


                using(DbCommand cmd=conn.CreateCommand())
                {
                    // Selects shift rows whose begin_time_unix and end_time_unix bracket the
                    // database's getdate().
                    cmd.CommandText = "select * from tbAdmShiftRecord where begin_time_unix <= getdate() and end_time_unix >= getdate()";
                    cmd.CommandTimeout = ComFunc.so_int(ws_sql_command_timeout);
                    DataSet ds = new DataSet();
                    DbAdapter dataAdapter=new DbAdapter(cmd);
                    dataAdapter.Fill(ds);
                    cmd.Dispose();

                    // With no current shift the transaction is committed and the user redirected,
                    // so the post list is never queried.
                    if (ds.Tables[0].Rows.Count == 0)
                    {

                        AppHelper.CommitTransaction(conn);


                        Response.Redirect(ws_workstation + "/office/mgmt/index.shtml");
                        return;
                    }
                }


                // The configured page size replaces the default of 10 before the list is fetched.
                PageSize = ComFunc.so_int(SysConfig.GetValue("page_size"));

                string? strTypeId = ComFunc.so_int("16392580").ToString();
                DataTable dtbCmsPostCondition = new DataTable();
                dtbCmsPostCondition.Columns.Add("search");
                dtbCmsPostCondition.Columns.Add("filter");
                dtbCmsPostCondition.Columns.Add("order");
                dtbCmsPostCondition.Columns.Add("ascend");
                dtbCmsPostCondition.Columns.Add("page");
                // A single condition row: empty search, filter, order and ascend, with the current
                // page number as text.
                dtbCmsPostCondition.Rows.Add("", "", "", "", Convert.ToString(CurrentPage));
                DataTable dtbCmsPost = CmsPostDal.ListPosts(conn,dtbCmsPostCondition, ComFunc.so_int(strTypeId), User.Identity.Name);
                // The first row's result decides the outcome; an empty table is a system error.
                if(dtbCmsPost.Rows.Count >= 1)
                {
                    if(ComFunc.nvl(dtbCmsPost.Rows[0]["result"]) == "success")
                    {
                        // The count is read from the first row, so every returned row is expected
                        // to carry the same totalItems.
                        TotalItems = Convert.ToInt64(ComFunc.nvl(dtbCmsPost.Rows[0]["totalItems"]));

                        string? strPager = "";
                        BuildPager(ComFunc.nvl(dtbCmsPost.Rows[0]["totalItems"], "0"), CurrentPage);
                    }
                    else
                    {
                        if(ComFunc.nvl(dtbCmsPost.Rows[0]["result"]) == "session")
                        {
                            strMessage = _stringLocalizer["请重新登录！"];
                        }
                        else
                        {
                            strMessage = ComFunc.nvl(dtbCmsPost.Rows[0]["message"]);
                        }
                    }
                }
                else
                {
                    strMessage = _stringLocalizer["系统错误！"];
                }

                // The copy drops the four status columns so only post data reaches the page; it is
                // made on every path that gets here, including the error branches.
                this.dtbCmsPost = dtbCmsPost.Copy();
                this.dtbCmsPost.Columns.Remove("totalItems");
                this.dtbCmsPost.Columns.Remove("totalPages");
                this.dtbCmsPost.Columns.Remove("result");
                this.dtbCmsPost.Columns.Remove("message");

                AppHelper.CommitTransaction(conn);


                conn.Close();
            }
        }

        #endregion
    }
}
