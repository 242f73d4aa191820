/*
 * Shows one workflow run on the mobile web and lets the user keep a comment on it. On GET it reads
 * the run with its current step name and renders the run's form through flow.form.viewModel. It
 * fills the attachments and comment history from mobile.web.flow.printModel, preloads the user's
 * latest comment, and builds the action buttons and diagram link. On POST it stores the posted
 * comment through flow.list.postModel and then runs the GET handler again. When no run matches the
 * id, only strErrorMessage is set.
 */
using System;
using FenraNia.Code;
using FenraNia.Base;
using System.Data.Common;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;

namespace FenraNia.Pages.mobile.web.flow.list
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class getModel : PageModel
    {
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;
        private readonly System.Net.Http.IHttpClientFactory _httpClientFactory;
        public DateTime runStartTime;
        private readonly IStringLocalizer<getModel> _stringLocalizer;
        private long longFlowId;

        public getModel(Microsoft.Extensions.Configuration.IConfiguration cfg, System.Net.Http.IHttpClientFactory httpClientFactory, IStringLocalizer<getModel> stringLocalizer)
        {
            _configuration = cfg;
            _httpClientFactory = httpClientFactory;
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// The run id arrives as the value named id, not run_id as on the action pages the buttons
        /// lead to.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long longRunId { get; set; }

        public string strTitle;
        public string strJsVars;//自定义JS变量
        public string strSaveScript;//FormPost提交前执行的脚本

        public string strJSFiles;

        public string strFormScript;//自定义脚本
        public string strFormCssHtml;//自定义样式

        public bool isSM3PasswordEnable = false;
        public bool isMobileWebQrCode = false;
        public bool isWithESignature = false;//是否有电子签章
        public string esignHeight = "";//电子签章高度
        public bool isHaveRichtext = false;//是否含有富文本控件
        public bool isHaveCNCities = false;//是否含有中国城市控件
        public List<string> ImageControlList;
        public Dictionary<string, string> AttachmentControlList;

        public string strTop;

        public string strFormHtmlSource;//html控件区
        public string strWorkflowCondition;//节点判断条件
        public string strGoToDiagram;//跳到流程图按钮
        public string strESign;

        public string strRunName;
        public string strRunTime;//当前时间
        public string strPrcsName;//当前步骤名称
        public string strOp;//当前步骤对相应附件赋予的权限
        public long intMaxFileSize = 0;//单个附件最大字节数
        public string strAttachMaxSize = "";//附件大小限制
        private string strProperty = "";
        public string strCommentArray;

        public string strErrorMessage;
        public bool isFiles;
        public string strFiles;
        public bool isFilesUpload = false;
        public bool isFileUploadEnable = false;

        [BindProperty]
        public string strCommentContent { get; set; }
        public bool isComment;
        public string strComment;

        public string strMenu;

        public string strButtons;

        public void OnGetAsync()
        {
            strMenu = MyBase.FlowMenu;
            // One query returns the run together with the name of its current step. The subquery
            // joins the run's flow_run_process rows for R.PRCS_ID to flow_process, and when
            // several rows match, the one with the lowest OP_FLAG supplies PRCS_NAME.
            // FirstOrDefault gives null when no run has this id.
            System.Data.DataRow drwRun = SqlDb.Query("SELECT R.RUN_NAME, R.BEGIN_TIME, R.FLOW_ID, R.FORM_ID, R.PRCS_ID, R.ATTACHMENT_ID, (SELECT S.PRCS_NAME FROM flow_run_process P" +
                " JOIN flow_process S ON S.FLOW_ID = P.FLOW_ID AND S.PRCS_ID = P.FLOW_PRCS WHERE P.RUN_ID = R.RUN_ID AND P.PRCS_ID = R.PRCS_ID ORDER BY P.OP_FLAG LIMIT 1) AS PRCS_NAME" +
                " FROM flow_run R WHERE R.RUN_ID = @0", longRunId).Rows.Cast<System.Data.DataRow>().FirstOrDefault();
            if (drwRun == null)
            {
                strErrorMessage = _stringLocalizer["the_workflow_does_not_exist"];
                return;
            }
            strRunName = drwRun["RUN_NAME"].ToString();
            runStartTime = Convert.ToDateTime(drwRun["BEGIN_TIME"]);
            strRunTime = FlowLib.GetCurrDateTime();
            strPrcsName = drwRun["PRCS_NAME"].ToString();
            longFlowId = Convert.ToInt64(drwRun["FLOW_ID"]);
            // The form id taken from the run must be set before form.OnGet renders it. The
            // rendered HTML and CSS then go to strFormHtmlSource and strFormScript.
            var form = MyBase.Desktop<FenraNia.Pages.flow.form.viewModel>(this);
            form.intFormId = Convert.ToInt32(drwRun["FORM_ID"]);
            form.OnGet();
            strFormHtmlSource = form.strFormHtml;
            strFormScript = form.strCssHtml;
            AttachmentView(false, drwRun["ATTACHMENT_ID"].ToString(), strOp);
            CommentView(longRunId, Convert.ToInt32(drwRun["PRCS_ID"]), Global.strLoginUserId);
            string commentAttachmentId = "", commentContent = "";
            // commentAttachmentId is handed in by ref but left empty, so only commentContent is
            // used afterwards.
            GetMyCurrentComment(longRunId, Convert.ToInt32(drwRun["PRCS_ID"]), Global.strLoginUserId, ref commentAttachmentId, ref commentContent);
            strCommentContent = commentContent;
            // Four entries (callback, data_finish, delete, fixup_comment_done) become submit
            // buttons that post the form with id comment to that page through formaction, and the
            // other six become plain links. For run 42, fixup_back yields an anchor to
            // /mobile/web/flow/list/fixup_back?run_id=42 with its localized label, and the entries
            // are joined with " | ".
            strButtons = string.Join(" | ", new[] { "callback", "data_finish", "delete", "fixup_comment_done", "fixup_back", "fixup_entrust", "fixup_forward", "free_forward", "free_entrust", "free_complete" }
                .Select(page => page is "callback" or "data_finish" or "delete" or "fixup_comment_done"
                    ? $"<button type=\"submit\" form=\"comment\" formaction=\"/mobile/web/flow/list/{page}?run_id={longRunId}\">{_stringLocalizer[page]}</button>"
                    : $"<a href=\"/mobile/web/flow/list/{page}?run_id={longRunId}\">{_stringLocalizer[page]}</a>"));
            strGoToDiagram = $"<a href=\"/mobile/web/flow/diagram?id={longRunId}\">{_stringLocalizer["diagram"]}</a>";
        }

        /// <summary>
        /// Keeps the posted comment as flow/list/post does, then shows the run again.
        /// </summary>
        public void OnPost()
        {
            // Store is called before the reload, so OnGetAsync queries the feedback table only
            // after Store has returned.
            var desktop = MyBase.Desktop<FenraNia.Pages.flow.list.postModel>(this);
            desktop.longRunId = longRunId;
            desktop.Store(strCommentContent);
            OnGetAsync();
        }

        /// <summary>
        /// Only publicAttachmentId reaches printModel.AttachmentView. isOp and attachPriv do not
        /// affect strFiles.
        /// </summary>
        private void AttachmentView(bool isOp, string publicAttachmentId, string attachPriv)
        {
            strFiles = MyBase.Desktop<FenraNia.Pages.mobile.web.flow.printModel>(this).AttachmentView(publicAttachmentId);
        }

        /// <summary>
        /// Only runId reaches printModel.CommentView, so strComment lists the run's comments
        /// regardless of prcsId or userId.
        /// </summary>
        private void CommentView(long runId, int prcsId, string userId)
        {
            strComment = MyBase.Desktop<FenraNia.Pages.mobile.web.flow.printModel>(this).CommentView(runId);
        }

        private void GetMyCurrentComment(long runId, int prcsId, string userId, ref string commentAttachmentId, ref string commentContent)
        {
            // Matches run and user but not step, so the newest comment by FEED_ID wins at any
            // step. Convert.ToString turns no row (null) or DBNull into an empty string.
            commentContent = Convert.ToString(SqlDb.Scalar("SELECT CONTENT FROM flow_run_feedback WHERE RUN_ID = @0 AND USER_ID = @1 ORDER BY FEED_ID DESC LIMIT 1", runId, userId));
        }

    }
}
