using System.Data;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using FenraNia.Code;

namespace Brasator.Code
{
    /// <summary>
    /// The flow pages' manager (flow/query, flow/recover, flow/serverless, flow/type): the page sets its paths and the
    /// signed-in account, then InitDataBaseData; its SQL goes through SqlDb. A where clause is a run of " AND ..." terms.
    /// </summary>
    public class ClassMng
    {
        public string strWebRootPath;
        public string strContentRootPath;
        public string strConnectionString;
        public string strSiteDataFolder;
        public string strBaseRemoteIP;
        public string strBaseRemoteHost;
        public string strUrlRoot;
        public string strLoginAccountName;
        public string strFlowRootPath;
        public string strFlowPhpExec;
        public string strPhpIni;
        public string strMoreWebConfigPath;
        public string LogOnUserLoginName;
        public string strBaseRemoteWan;
        public string strSystemId;
        public string strSystemName;
        public string strAddUpdateEditSql;
        /// <summary>The key column and value that an insert puts first (none on this database).</summary>
        public string strOpenGaussInsertKeyColumn = "";
        public string strOpenGaussInsertKeyValue = "";
        private DataRow rowLoginUser;

        /// <summary>Loads the signed-in account's user row (none when the page set no account).</summary>
        public void InitDataBaseData()
        {
            DataTable dtbUser = SqlDb.Query("SELECT UserId, IsAdmin FROM users WHERE Account = @0", strLoginAccountName ?? LogOnUserLoginName ?? "");
            rowLoginUser = dtbUser.Rows.Count > 0 ? dtbUser.Rows[0] : null;
        }

        public int ExecuteSql(string strSql) => SqlDb.Execute(strSql);

        public DataTable GetDataTable(string strSql) => SqlDb.Query(strSql);

        /// <summary>The users who hold one of the roles, a comma list of role numbers.</summary>
        public DataTable GetRoleDataListByRoleNo(string strRoleNo) =>
            SqlDb.Query("SELECT UserId, Name, RoleId FROM users WHERE FIND_IN_SET(RoleId, @0)", strRoleNo);

        public DateTime GetMonthFirstDay(DateTime dt) => new DateTime(dt.Year, dt.Month, 1);

        public long GetDays(int year, int month) => DateTime.DaysInMonth(year, month);

        /// <summary>The term that keeps the rows whose column holds a value.</summary>
        public string GetWhereLocaleSqlExpress(string strColumn, string strTable = null) =>
            " AND " + (strTable == null ? "" : strTable + ".") + strColumn + " IS NOT NULL";

        /// <summary>The column, an empty text where it is null, LIKE the given pattern.</summary>
        public string strCheckEmptyLikeContent(string strColumn, string strLike) => "COALESCE(" + strColumn + ",'') LIKE " + strLike;

        /// <summary>The rows of the table that strWhere keeps; args are its parameters @0, @1, ...</summary>
        public long GetTableRecordCount(string strTable, string strWhere, params object[] args) =>
            Convert.ToInt64(SqlDb.Scalar("select count(*) from " + strTable + " where 1=1 " + strWhere, args));

        /// <summary>The page (from 1) of size rows; args are strWhere's parameters @0, @1, ...</summary>
        public DataTable GetTablePagerData(string strFields, string strTable, string strWhere, string strOrder, string strPage, string strSize, params object[] args)
        {
            long lngSize = long.TryParse(strSize, out long size) && size > 0 ? size : 1;
            long lngPage = long.TryParse(strPage, out long page) && page > 0 ? page : 1;
            return SqlDb.Query("select " + strFields + " from " + strTable + " where 1=1 " + strWhere + " " + strOrder + " limit @" + args.Length + " offset @" + (args.Length + 1),
                [.. args, lngSize, (lngPage - 1) * lngSize]);
        }

        /// <summary>Whether the signed-in user may delete a run: the administrator, or the user who began it.</summary>
        public bool CheckFlowDeleteAuth(string beginUser) =>
            rowLoginUser != null && (Convert.ToBoolean(rowLoginUser["IsAdmin"]) || rowLoginUser["UserId"].ToString() == beginUser);

        /// <summary>The delete button (a post form) of a run, for the administrator and for the user who began it; otherwise nothing.</summary>
        public string DisplayFlowDeleteCheck(long runId, string beginUser, int status, PageModel page)
        {
            if (!CheckFlowDeleteAuth(beginUser))
                return "";
            return "<form method=\"post\" action=\"" + page.Url.Page("/flow/query/delete", new { run_id = runId }) + "\"><input name=\"__RequestVerificationToken\" type=\"hidden\" value=\""
                + page.HttpContext.RequestServices.GetRequiredService<Microsoft.AspNetCore.Antiforgery.IAntiforgery>().GetAndStoreTokens(page.HttpContext).RequestToken + "\" /><button type=\"submit\">Delete</button></form>";
        }

        public DataTable GetFlowTypeDataTableByFlowId(int intFlowId) => SqlDb.Query("SELECT * FROM flow_type WHERE FLOW_ID = @0", intFlowId);

        /// <summary>The SET list "c1=v1,c2=v2" of a comma list of columns and one of SQL values (quoted values may hold commas).</summary>
        public string GetColumnValueString(string strColumns, string strValues) =>
            string.Join(",", strColumns.Split(',').Zip(Regex.Matches(strValues, "'(?:[^']|'')*'|[^,]+").Select(m => m.Value), (c, v) => c.Trim() + "=" + v.Trim()));

        public long GetRecordCount(string strSql) => Convert.ToInt64(SqlDb.Scalar("SELECT COUNT(*) FROM (" + strSql + ") T"));

        /// <summary>The title fields of a flow's form; false when none are stored.</summary>
        public bool GetFormTitleData(int intFlowId, int intFormId, ref string strTitle)
        {
            DataTable dtb = SqlDb.Query("SELECT field_title FROM sys_flow_form_title WHERE flow_id = @0 AND form_id = @1", intFlowId, intFormId);
            if (dtb.Rows.Count == 0)
                return false;
            strTitle = dtb.Rows[0]["field_title"].ToString();
            return true;
        }

        /// <summary>The administrator holds every right; another user the actions named in his comma list.</summary>
        public bool CheckLogOnUserAuth(string strAuthIdList, string strAction, int intType) =>
            rowLoginUser != null && (Convert.ToBoolean(rowLoginUser["IsAdmin"]) || (strAuthIdList ?? "").Split(',').Contains(strAction));

        /// <summary>The client's host name, or its address where the address has no reverse DNS entry (as REMOTE_HOST gives it).</summary>
        public static string GetHostName(string strIP)
        {
            try
            {
                return System.Net.Dns.GetHostEntry(strIP).HostName;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return strIP;
            }
        }

        /// <summary>The links to the pages (?pager=n), the current one as plain text.</summary>
        public string ShowPager(long lngCurrent, long lngTotal, int intSize)
        {
            long lngPages = (lngTotal + intSize - 1) / intSize;
            return string.Join(" ", Enumerable.Range(1, (int)lngPages).Select(p => p == lngCurrent ? p.ToString() : "<a href=\"?pager=" + p + "\">" + p + "</a>"));
        }
    }

    public class big5
    {
    }

    /// <summary>The text helper of the flow pages.</summary>
    public class big5Count
    {
        /// <summary>The entries of the JSON file, none when there is no such file.</summary>
        public List<big5> LoadData(string strFile) =>
            File.Exists(strFile) ? System.Text.Json.JsonSerializer.Deserialize<List<big5>>(File.ReadAllText(strFile)) : new List<big5>();

        /// <summary>The text as it may stand inside a quoted SQL literal.</summary>
        public string VarCheckStr(string strText, string strCharset) => (strText ?? "").Replace("\\", "\\\\").Replace("'", "''");
    }
}
