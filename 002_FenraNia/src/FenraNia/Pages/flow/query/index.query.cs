/*
 * Builds the search behind the flow query page. GetDelCheckRange fills the user's privilege flag
 * and preset date strings for the form. Query turns each non-empty form field into a parameterised
 * condition on flow_run, counts the matches, and then fetches one page of rows with the flow name,
 * the starter's name and the starter's department added as subqueries.
 */
using System.Data;
using Brasator.Code;
using FenraNia.Identity;

namespace FenraNia.Pages.flow.query;

public partial class indexModel
{
    /// <summary>The user's administrator flag, and today, this month and this year as the form's date ranges.</summary>
    private void GetDelCheckRange(ClassMng cls)
    {
        this.strAdmin = User.GetUserPriv();
        this.isAdministrator = this.strAdmin == "1";
        DateTime today = DateTime.Today;
        // The yyyy-M-d format writes month and day without leading zeros, and all five date
        // strings share it.
        this.strToday = today.ToString("yyyy-M-d");
        this.strThisMonthStart = cls.GetMonthFirstDay(today).ToString("yyyy-M-d");
        this.strThisMonthEnd = new DateTime(today.Year, today.Month, (int)cls.GetDays(today.Year, today.Month)).ToString("yyyy-M-d");
        this.strThisYearStart = new DateTime(today.Year, 1, 1).ToString("yyyy-M-d");
        this.strThisYearEnd = new DateTime(today.Year, 12, 31).ToString("yyyy-M-d");
    }

    /// <summary>The runs outside the bin that the form's keys select, newest first, at most limit rows (50 by default).</summary>
    private DataTable Query(ClassMng clsMng, big5Count big5Cnt, List<big5> big5Data)
    {
        // The form's values go to the SQL as parameters @0, @1, ...
        List<object> args = new List<object>();
        // Arg trims the value, appends it and returns its placeholder, so placeholders are
        // numbered in the order clauses are added: the first value is @0, the second @1. The same
        // args array must reach both the count and the page query.
        string Arg(string str)
        {
            args.Add(str.Trim());
            return "@" + (args.Count - 1);
        }
        // Like wraps the placeholder in CONCAT, so the wildcards are added by the database and the
        // value itself is never pasted into the SQL text.
        string Like(string str) => "CONCAT('%', " + Arg(str) + ", '%')";
        // The terms of a comma list, joined by OR.
        string AnyOf(string strList, Func<string, string> term) =>
            " AND (" + string.Join(" OR ", strList.Split(",").Where(s => s.Trim() != "").Select(term)) + ")";
        string strUserId = User.FindFirst("UserId")?.Value ?? "";
        string query = clsMng.GetWhereLocaleSqlExpress("run_id");
        if (this.strFlowId.Trim() != "")
            query += " AND flow_id=" + Arg(this.strFlowId);
        if (this.strStatus.Trim() != "")
            query += " AND prcs_flag=" + Arg(this.strStatus);
        if (this.strQueryType == "1")
            query += " AND begin_user=" + Arg(strUserId);
        // Commas around the user id make it match a whole entry of a comma list: id 5 is sought as
        // %,5,%, so an entry 15 does not match.
        if (this.strQueryType == "2")
            query += " AND ','||to_id||',' LIKE " + Like("," + strUserId + ",");
        // Trimming commas and spaces first means a field like ", ," adds no clause; inside AnyOf
        // blank terms are dropped, so "a,,b" gives two OR terms.
        if (this.ToId.Trim(',', ' ') != "")
            query += AnyOf(this.ToId, s => "','||to_id||',' LIKE " + Like("," + s.Trim() + ","));
        if (this.ById.Trim(',', ' ') != "")
            query += AnyOf(this.ById, s => "begin_user=" + Arg(s));
        if (this.strRunId.Trim(',', ' ') != "")
            query += AnyOf(this.strRunId, s => clsMng.strCheckEmptyLikeContent("run_id", Like(s)));
        if (this.strRunIdStart.Trim() != "")
            query += " AND run_id>=" + Arg(this.strRunIdStart);
        if (this.strRunIdEnd.Trim() != "")
            query += " AND run_id<=" + Arg(this.strRunIdEnd);
        if (this.strRunTimeStart.Trim() != "")
            query += " AND create_time>=" + Arg(this.strRunTimeStart.Trim() + " 00:00:00");
        if (this.strRunTimeEnd.Trim() != "")
            query += " AND create_time<=" + Arg(this.strRunTimeEnd.Trim() + " 23:59:59");
        if (this.strRunName.Trim(',', ' ') != "")
            query += AnyOf(this.strRunName, s => clsMng.strCheckEmptyLikeContent("run_name", Like(s)));
        query += " and del_flag='0' ";
        // The count and the page query share the same WHERE text and args, so TotalItems counts
        // every match while the page holds at most strLimit rows.
        this.TotalItems = clsMng.GetTableRecordCount("flow_run", query, args.ToArray());
        DataTable dtbFlowRun = clsMng.GetTablePagerData("*, (SELECT FLOW_NAME FROM flow_type F WHERE F.FLOW_ID = flow_run.FLOW_ID) AS FLOW_NAME," +
            " (SELECT Name FROM users WHERE UserId = BEGIN_USER) AS BEGIN_NAME," +
            " (SELECT D.Name FROM users U JOIN departments D ON D.DepartmentId = U.DepartmentId WHERE U.UserId = BEGIN_USER) AS DEPT_NAME",
            "flow_run", query, " order by run_id desc", "1", this.strLimit.Trim() == "" ? "50" : this.strLimit, args.ToArray());
        this.strCountText = this.TotalItems + " run(s) found, " + dtbFlowRun.Rows.Count + " shown";
        return dtbFlowRun;
    }
}
