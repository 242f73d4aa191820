/*
 * Renders a flow run's history as an HTML ordered list for a mobile page. OnGet sets the flow
 * menu, reads the run's name and builds the list through FlowDiagramView. FlowDiagramView loads
 * all of the run's step records in one query. GetPrcsDetail then filters that same DataTable for
 * one step's handler lines, so no query runs per step.
 */
using System.Data;
using FenraNia.Base;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Configuration;
using System.Web;

namespace FenraNia.Pages.mobile.web.flow
{
    [Authorize]
    public class diagramModel : PageModel
    {
        private readonly IStringLocalizer<diagramModel> _stringLocalizer;
        private long longUserId;

        public diagramModel(IStringLocalizer<diagramModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "id", SupportsGet = true)]
        public long longRunId { get; set; }
        public string strRunName;
        public string strDiagram;

        public string strMenu;
        public string strMessage;

        public void OnGet()
        {
            strMenu = MyBase.FlowMenu;
            // Convert.ToString yields an empty string when the scalar comes back null or DBNull.
            strRunName = Convert.ToString(SqlDb.Scalar("SELECT RUN_NAME FROM flow_run WHERE RUN_ID = @0", longRunId));
            strDiagram = FlowDiagramView(longRunId);
        }
        /// <summary>
        /// The run's steps in order, each with its handlers (the print page's too).
        /// </summary>
        public string FlowDiagramView(long runId)
        {
            // Sorting by PRCS_ID and then OP_FLAG keeps each step's handler rows together. The
            // left joins keep a record even when its step definition or user is missing; such a
            // name then encodes to empty text.
            DataTable dtbRunPrcs = SqlDb.Query("SELECT P.PRCS_ID, S.PRCS_NAME, U.Name AS USER_NAME, P.CREATE_TIME, P.END_TIME FROM flow_run_process P" +
                " LEFT JOIN flow_process S ON S.FLOW_ID = P.FLOW_ID AND S.PRCS_ID = P.FLOW_PRCS LEFT JOIN users U ON U.UserId = P.USER_ID" +
                " WHERE P.RUN_ID = @0 ORDER BY P.PRCS_ID, P.OP_FLAG", runId);
            // GroupBy keeps the order in which keys first appear, so list items follow PRCS_ID
            // order. The step name comes from the group's first row and is HTML-encoded.
            return "<ol>" + string.Concat(dtbRunPrcs.Rows.Cast<DataRow>().GroupBy(row => Convert.ToInt32(row["PRCS_ID"])).Select(step =>
                $"<li>{HttpUtility.HtmlEncode(step.First()["PRCS_NAME"])}{GetPrcsDetail(dtbRunPrcs, step.Key, "yyyy-MM-dd HH:mm:ss")}</li>")) + "</ol>";
        }
        public string GetPrcsDetail(DataTable dtbRunPrcs, int prcsId, string longDateTimePattern)
        {
            // DataTable.Select takes a filter expression such as "PRCS_ID = 3" and returns every
            // handler row of that step.
            return string.Concat(dtbRunPrcs.Select("PRCS_ID = " + prcsId).Select(row =>
            {
                DateTime start = Convert.ToDateTime(row["CREATE_TIME"]);
                // A DBNull end time becomes null through the as-cast, which marks a step as still
                // open.
                DateTime? end = row["END_TIME"] as DateTime?;
                // Each handler gets its own line: encoded name, start, end (blank while open) and,
                // only once ended, the duration. For example, a start of 09:00:00 and an end of
                // 10:30:00 pass 01:30:00 to TimeSpanFormat.
                return $"<br />{HttpUtility.HtmlEncode(row["USER_NAME"])}: {start.ToString(longDateTimePattern)} - {end?.ToString(longDateTimePattern)} {(end == null ? "" : TimeSpanFormat(end.Value - start))}";
            }));
        }
        private string TimeSpanFormat(TimeSpan span)
        {
            // The duration text comes from FlowRun using this page's localizer.
            return FenraNia.Flow.FlowRun.TimeSpanFormat(span, _stringLocalizer);
        }
    }
}
