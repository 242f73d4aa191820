/*
 * Builds the mobile print view of a flow run. OnGet reads the run's name, form id and attachment
 * ids, then drives the desktop form view model to get the form markup and its CSS. FlowDiagramView
 * and GetPrcsDetail forward to diagramModel, so the print page renders steps the same way the
 * diagram page does. AttachmentView and CommentView build link and comment HTML from their own
 * queries for the view to call.
 */
using FenraNia.Base;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using System.Net.Http.Json;
using System.Web;
using Microsoft.Extensions.Configuration;

namespace FenraNia.Pages.mobile.web.flow
{
    [Authorize]
    public class printModel : PageModel
    {
        private long longUserId;
        private readonly IStringLocalizer<printModel> _stringLocalizer;
        private readonly IHttpClientFactory _httpClientFactory;

        public printModel(IHttpClientFactory httpClientFactory, IStringLocalizer<printModel> stringLocalizer)
        {
            _httpClientFactory = httpClientFactory;
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "id", SupportsGet = true)]
        public long longRunId { get; set; }
        public string strRunName;
        public string strRunTime;
        public string strDocxPdfPrint;
        public string strPrintHtml;
        public string strPrintPreload;

        public string strMenu;
        public string strMessage;

        public string strAttachmentId;

        public void OnGet()
        {
            strMenu = MyBase.FlowMenu;
            strRunTime = FlowLib.GetCurrDateTime();
            // FirstOrDefault gives null when no run matches. The ?. indexers then hand null to
            // Convert, which yields an empty name, empty attachment ids and form id 0.
            DataRow drwRun = SqlDb.Query("SELECT RUN_NAME, FORM_ID, ATTACHMENT_ID FROM flow_run WHERE RUN_ID = @0", longRunId).Rows.Cast<DataRow>().FirstOrDefault();
            strRunName = Convert.ToString(drwRun?["RUN_NAME"]);
            strAttachmentId = Convert.ToString(drwRun?["ATTACHMENT_ID"]);
            // The form model comes from MyBase.Desktop without a callback. Its form id must be set
            // before its OnGet runs, and strFormHtml and strCssHtml are read only afterwards.
            var form = MyBase.Desktop<FenraNia.Pages.flow.form.viewModel>(this);
            form.intFormId = Convert.ToInt32(drwRun?["FORM_ID"]);
            form.OnGet();
            strPrintHtml = form.strFormHtml;
            strPrintPreload = form.strCssHtml;
        }

        public string FlowDiagramView(long runId)
        {
            // A diagramModel is obtained through MyBase.Desktop on each call, and the call is
            // forwarded to it unchanged.
            return MyBase.Desktop<diagramModel>(this).FlowDiagramView(runId);
        }
        public string GetPrcsDetail(DataTable dtbRunPrcs, int prcsId, string longDateTimePattern)
        {
            return MyBase.Desktop<diagramModel>(this).GetPrcsDetail(dtbRunPrcs, prcsId, longDateTimePattern);
        }
        /// <summary>
        /// Links to the run's attached files (flow_run.ATTACHMENT_ID, kept as "{id}_{name}" in upload/flow/); the run page's too.
        /// </summary>
        public string AttachmentView(string publicAttachmentId)
        {
            // FIND_IN_SET matches ATTACH_ID against a comma-separated id list, so "12,15" gives
            // two links. A null list becomes "", which matches no row and returns an empty string.
            // The name is URL-escaped in the href and HTML-encoded in the link text.
            return string.Join("<br />", SqlDb.Query("SELECT ATTACH_ID, ATTACH_NAME FROM T_ATTACHMENT WHERE FIND_IN_SET(ATTACH_ID, @0) ORDER BY ATTACH_ID", publicAttachmentId ?? "")
                .Rows.Cast<DataRow>().Select(row => $"<a href=\"/upload/flow/{row["ATTACH_ID"]}_{Uri.EscapeDataString(row["ATTACH_NAME"].ToString())}\">{HttpUtility.HtmlEncode(row["ATTACH_NAME"])}</a>"));
        }
        /// <summary>
        /// The run's comments (flow_run_feedback, kept made safe by flow/list/post); the run page's too.
        /// </summary>
        public string CommentView(long runId)
        {
            // Comments come out in FEED_ID order. The user name is HTML-encoded, and EDIT_TIME
            // uses the same pattern as the diagram's step times.
            return string.Concat(SqlDb.Query("SELECT U.Name AS USER_NAME, F.CONTENT, F.EDIT_TIME FROM flow_run_feedback F LEFT JOIN users U ON U.UserId = F.USER_ID" +
                " WHERE F.RUN_ID = @0 ORDER BY F.FEED_ID", runId).Rows.Cast<DataRow>()
                .Select(row => $"<p>{HttpUtility.HtmlEncode(row["USER_NAME"])} {row["EDIT_TIME"]:yyyy-MM-dd HH:mm:ss}: {row["CONTENT"]}</p>"));
        }
    }
}
