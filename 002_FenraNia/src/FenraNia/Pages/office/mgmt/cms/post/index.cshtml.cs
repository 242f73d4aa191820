/*
 * Lists the posts of one CMS type, 30 per page. OnGet takes the type id from the "typeid" query
 * value, normalizes it with CheckTypeId and confirms that a cms0 or cms1 CmsType row exists. It
 * narrows the list for org managers and ModCmsType holders, counts the matching CmsPost rows to
 * derive TotalPages, and loads the requested page into dtbCmsPost, ordered by PostDate descending.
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

namespace FenraNia.Pages.office.mgmt.cms.post
{
    [Authorize]
    // 栏目管理
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// TotalItems, PageSize, TotalPages and dtbCmsPost are filled only on the path that finds
        /// the type; strPager holds the raw "pager" query text.
        /// </summary>
        public long TotalItems;
        public int PageSize;
        public string strPager;
        public DataTable dtbCmsPost;
        public string strTypeName { get; set; }
        public string strMessage;

        //strTypeId
        [BindProperty(Name = "type_id", SupportsGet = true)] public string strTypeId { get; set; }
        //intPage
        [BindProperty(Name = "pager", SupportsGet = true)] public long CurrentPage { get; set; }

        public long TotalPages { get; set; }

        public void OnGet()
        {
            //获取窗体参数
            StringValues typeid = Request.Query["typeid"];
            StringValues pager = Request.Query["pager"];
            StringValues order = Request.Query["order"];
            StringValues deptid = Request.Query["deptid"];
            StringValues output = Request.Query["output"];

            //初始化参数
            string strUserId = HttpContext.Session.GetString("UserId") ?? "";
            string strDeptId = HttpContext.Session.GetString("DeptId") ?? "";
            string strDeptName = HttpContext.Session.GetString("DeptName") ?? "";
            if (string.IsNullOrEmpty(strUserId))
            {
                Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                response.Redirect("/" + "login/?ReturnUrl=" + Request.Path);
                return;
            }

            //声明变量
            string strSidx;
            string strSord;
            long intTotalRows = 0;
            long intTotalPages = 0;
            string strFieldUpdateDate;
            string strFieldDepartment;
            string strFieldUserName;
            string strWhere;
            long intFirstItem;
            int intPageSize;
            strPager = pager.ToString();
            // Pages are one-based; a page of 0 or less from binding becomes 1.
            if (CurrentPage < 1) { CurrentPage = 1; }
            //初始化变量
            strFieldUpdateDate = "PostDate";
            strFieldDepartment = "DeptName";
            strFieldUserName = "UserName";

            strSidx = strFieldUpdateDate;
            strSord = "desc";
            // The query-string typeid replaces the bound type_id value before any lookup.
            strTypeId = typeid.ToString();

            //处理内码
            {
                strWhere = "WHERE ListType IN('cms0','cms1') AND TypeId = ?";
                CmsPostManage cmsPostManage = new CmsPostManage(ConnectionSecret.Decrypt("iiduKiiiiiidK"), 3);
                strTypeId = CmsPostManage.CheckTypeId(ConnectionSecret.Decrypt("iiduKiiiiiidK"), strTypeId);
                //栏目查询
                DataTable dtbCmsType = cmsPostManage.dbUnit.CreateDataTable("SELECT * FROM CmsType " + strWhere + " ORDER BY ListNumber ASC", new object[] { strTypeId });
                // Only types whose ListType is cms0 or cms1 are accepted; otherwise the visitor is
                // sent to an alert asking them to add a type first.
                if (dtbCmsType.Rows.Count == 0)
                {
                    Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                    response.Redirect("/" + "security/flow/alert/?title=" + _stringLocalizer["信息提示"] + "&content=" + _stringLocalizer["没有符合条件的栏目，[添加栏目]之后再试！"] + "&button_text_l=" + _stringLocalizer["返回"] + "&button_href_l=javascript:history.back()");
                    return;
                }
                else
                {
                    strTypeName = dtbCmsType.Rows[0]["TypeName"].ToString();
                }

                //判断授权
                bool isModCmsType = false;
                // The session PostId is prefixed with "P" to match AuthorizeId for position
                // grants, so a session PostId of 12 is looked up as "P12". Any matching P, D or U
                // row grants ModCmsType.
                DataTable dtbInstant = cmsPostManage.dbUnit.CreateDataTable("SELECT * FROM CmsAuth WHERE TypeId = ? AND AuthType = 'ModCmsType' AND ((AuthorizeType = 'P' AND AuthorizeId = ?) OR (AuthorizeType = 'D' AND AuthorizeId = ?) OR (AuthorizeType = 'U' AND AuthorizeId = ?)) ORDER BY TypeId", new object[] { strTypeId, "P" + (HttpContext.Session.GetString("PostId") ?? ""), (HttpContext.Session.GetString("DeptId") ?? ""), (HttpContext.Session.GetString("UserId") ?? "") });
                if (dtbInstant.Rows.Count > 0) { isModCmsType = true; }

                //判断编辑权限
                strWhere = "";
                // Org managers whose DeptId starts with "00", and ModCmsType holders, get the
                // extra DeptId=PublishOrgId condition; everyone else sees all posts of the type.
                if ((HttpContext.Session.GetString("IsOrgManage") == "True" && strDeptId.StartsWith("00")) || isModCmsType == true)
                {
                    strWhere = strWhere + " AND DeptId=PublishOrgId";
                }

                //分页参数
                strWhere = "WHERE TypeId = ? " + strWhere;
                string strPostTable;
                if (cmsPostManage.GetConfigValue("PostHistoryLevel", "CmsConfig") == "1")
                {
                    strPostTable = "CmsPost";
                }
                else
                {
                    strPostTable = "CmsPost";
                }

                //计数
                intFirstItem = (CurrentPage - 1) * 30 + 1;
                // The count uses the same WHERE clause and parameter as the page query below, so
                // TotalPages matches the rows that can be listed.
                dtbInstant = cmsPostManage.dbUnit.CreateDataTable("SELECT Count(PostTitle) AS TotalRows FROM " + strPostTable + " " + strWhere, new object[] { strTypeId });
                if (dtbInstant.Rows.Count > 0)
                {
                    intTotalRows = Convert.ToInt64(dtbInstant.Rows[0]["TotalRows"]);
                    TotalItems = intTotalRows;
                    // Total pages round up and never drop below 1: 0 rows give 1 page, 60 rows
                    // give 2, and 61 rows give 3.
                    if (intTotalRows % 30 == 0)
                    {
                        intTotalPages = intTotalRows / 30;
                        if (intTotalPages == 0) { intTotalPages = 1; }
                    }
                    else
                    {
                        intTotalPages = (intTotalRows / 30) + 1;
                    }
                    TotalPages = intTotalPages;
                }
                // An empty type still gets TotalPages of 1, plus the 'no matching records'
                // message.
                if (intTotalRows == 0) { strMessage = _stringLocalizer["没有符合条件的记录"]; }
                //处理排序
                if (strSidx == "deptname")
                {
                    strSidx = strFieldDepartment;
                }
                if (strSidx == "username")
                {
                    strSidx = strFieldUserName;
                }

                //列表查询
                PageSize = 30;
                // ROW_NUMBER numbers the rows by PostDate descending and keeps rid from
                // intFirstItem to intFirstItem + 29, where intFirstItem is (CurrentPage - 1) × 30
                // + 1; page 3 gives rows 61 to 90. Only strTypeId is a parameter; the column,
                // direction and bounds are joined into the SQL text from values set in this
                // method.
                dtbCmsPost = cmsPostManage.dbUnit.CreateDataTable("SELECT * FROM (SELECT *,ROW_NUMBER() OVER (ORDER BY " + strSidx.ToUpper() + " " + strSord.ToUpper() + ") AS rid FROM " + strPostTable + " " + strWhere + ") AS t WHERE rid BETWEEN " + intFirstItem + " AND " + intFirstItem + " + " + 30 + " - 1", new object[] { strTypeId });
            }

        }
    }
}
