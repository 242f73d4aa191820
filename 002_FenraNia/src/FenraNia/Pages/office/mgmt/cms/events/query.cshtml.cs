/*
 * Serves a paged, filterable table of the event posts addressed to the session user. OnPost checks
 * the manager flag and reads the DataTables paging fields through DTableService and NumberService.
 * It then loads the full list from GetEventList and turns each posted filter object into a
 * row-filter clause with SqlWhereService, joining the clauses with AND. The filter is applied
 * through a DataView, and only the requested page is copied into dtbCmsPost, which gets a checkbox
 * column for the view.
 */
using System.Data;
using System.Data.SqlTypes;
using System.Text;
using System.Text.Json;
using FenraNia.Code;
using FenraNia.Tables;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.FluentUI.AspNetCore.Components;
using Brasator.FenraNia.Data;

namespace FenraNia.Pages.office.mgmt.cms.events
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    [ValidateAntiForgeryToken]
    public class queryModel : PageModel
    {
        private readonly IStringLocalizer<queryModel> _stringLocalizer;
        
        string _strUserId;
        string _strUserDepartmentId;
        string _strUserRoleId;
        
        public bool isPost = false;
        public long TotalItems = 0;
        public System.Data.DataTable dtbCmsPost; 
        public string strMessage;
        
        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
            this._stringLocalizer = stringLocalizer;
        }
    
        [BindProperty]
        public string strPostTitle {get; set;}
        
        [BindProperty]
        public string strBeginTime {get; set;}
        
        [BindProperty]
        public string strEndTime {get; set;}
        
        public void OnGet()
        {
            
        }

        public void OnPost()
        {
            var dbContext = new HRMDbContext(FenraNia.Code.SQLConn.HRMDbContext());
            var session = new FenraNia.Code.SessionService(this.HttpContext);
            
            this._strUserId = session.GetString("strUserId") ?? "";
            this._strUserDepartmentId = session.GetString("strUserDepartmentId") ?? "";
            this._strUserRoleId = session.GetString("strUserRoleId") ?? "";
            string _strUserIsDepartmentManager  = session.GetString("strUserIsDepartmentManager") ?? "";
            
            if (_strUserId == "" || _strUserIsDepartmentManager != "Y")
            {
                strMessage = _stringLocalizer["msgNoPermission"];
                return;
            }
            
            isPost = true;
            
            var cts = new FenraNia.Code.DTableService(HttpContext.Request);
                        
            // NumberService turns the raw start and length into the page window used by the copy
            // loop below.
            var numberData = (new FenraNia.Code.NumberService()).NumberData(cts.start, cts.length);
            int intPagerStart = numberData.intPagerStart;
            int intPagerLength = numberData.intPagerLength;
            
            var filter = new JsonElement();
            
            // Without a "filter" field the default JsonElement has kind Undefined, so no rules are
            // applied.
            if (Request.Form.ContainsKey("filter") == true) 
            {
                filter = JsonSerializer.Deserialize<JsonElement>(Request.Form["filter"].ToString());
            }
    
            // Every matching post is loaded; filtering and paging then happen in memory.
            var dt = GetEventList(this._strUserId);
            
            var vOmit = new int[] { };
            var strFilterRules = "";
            
            if (filter.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in filter.EnumerateArray())
                {
                    // GetProperty throws when a key is absent, so each filter item must carry
                    // controlLabel, htmlType, condSelect, data and condValue2.
                    var strControlLabel = item.GetProperty("controlLabel").GetString();
                    var strType = item.GetProperty("htmlType").GetString();

                    var strOperatorText = item.GetProperty("condSelect").GetString();
                    var strOperator = FenraNia.Code.SqlWhereService.SelectOperatorCode(strOperatorText);
                    
                    var vData = new string[] { };
                    // data may be an array (into vData) or a string (into data); any other kind
                    // leaves vData empty and data as a bare object.
                    if (item.GetProperty("data").ValueKind == JsonValueKind.Array) {
                        vData = item.GetProperty("data").EnumerateArray().Select(x => x.GetString()).ToArray();
                    }
                    
                    var data = new object(); 
                    if (item.GetProperty("data").ValueKind == JsonValueKind.String) {
                        data = item.GetProperty("data").GetString();
                    }
                    
                    var condValue2 = item.GetProperty("condValue2").GetString();
                    
                    var p = new FenraNia.Code.SqlWhereService();
                    p.PutVariable("strControlLabel", strControlLabel);
                    p.PutVariable("strType", strType);
                    p.PutVariable("strOperator", strOperator);
                    p.PutVariable("vData", vData);
                    p.PutVariable("data", data);
                    p.PutVariable("condValue2", condValue2);
                    
                    var strWhere = p.SqlWhere(dt, vOmit);
                    
                    if (strWhere.Trim() != "") {
                        // Non-blank clauses are chained, so clauses A and B become "A AND B".
                        strFilterRules = (strFilterRules == "" ? "" : strFilterRules + " AND ") + strWhere;
                    }
                }
            }
            
            
            DataView dv = dt.DefaultView;
            // "1=1" keeps every row when no rule was built.
            dv.RowFilter = ( strFilterRules == "" ? "1=1" : strFilterRules );
            
            var dtFiltered = dv.ToTable();
            var dtNew = dtFiltered.Clone(); // 先複製結構
            
            // Copies one page: with start 20, length 10 and 25 filtered rows, rows 20 to 24 are
            // copied.
            for (int i = intPagerStart; i < intPagerStart + intPagerLength && i < dtFiltered.Rows.Count; i++) {
                dtNew.ImportRow(dtFiltered.Rows[i]);
            }
            
            // TotalItems counts every filtered row, not just the page, so the pager can show the
            // total.
            TotalItems = dtFiltered.Rows.Count;
            
            dtbCmsPost = dtNew;
            
            dtbCmsPost.Columns.Add("column_checkbox");
            
            int j=0;
            foreach(DataRow dr in dtbCmsPost.Rows)
            {
                // Each checkbox gets a running index in its id and the post id as its value.
                dr["column_checkbox"] = "<input type='checkbox' id='chkCmsPost_"+(j++)+"' class='chkCmsPost' value='"+dr["cmsPostId"].ToString()+"'/>";
            }
            
            
            
        }

        /// <summary>The published, current events to the user, newest first (the manager's list of index too).</summary>
        public static DataTable GetEventList(string strUserId)
        {
            var sb = new StringBuilder();
            
            // distinct collapses the identical rows that the uxregister join can repeat, and atts
            // counts the attachment rows per post.
            sb.AppendLine("""
                select distinct cmsPostId, subject, createTime
                , departments.name as deptName
                , users.name as userName
                , (
                    SELECT count(*) AS Expr1
                    FROM cmsAttachment
                    WHERE cmsAttachment.cmsPostId = cmsPost.cmsPostId
                ) AS atts
                FROM cmsPost
                left join users on cmsPost.createUserId = users.userId
                left join departments on cmsPost.createDepartmentId = departments.departmentId
                left join uxregister on uxregister.toId = cmsPost.postToId and uxregister.userId <> cmsPost.createUserId
                WHERE 1=1 and cmsPost.cmsChannelId = 1
            """);
            // The user id replaces {0} with each single quote doubled, so O'Neil is written as
            // O''Neil inside the N'...' literal.
            sb.AppendLine("""
            and cmsPost.isPublished = 1 and (cmsPost.postToId = N'{0}' and cmsPost.postToType = 'U') 
            and (cmsPost.beginTime is null or cmsPost.beginTime<=getdate()) 
            and (cmsPost.endTime is null or cmsPost.endTime>=getdate())
            """.Replace("{0}", strUserId.Replace("'", "''")));
            
            // ***指定公告
            
            sb.AppendLine($"  order by cmsPostId desc ");

            // The finished SQL text runs through SQLConn.GetDataTable, which returns the table
            // used for filtering.
            return SQLConn.GetDataTable(sb.ToString());
        }
    }
}
