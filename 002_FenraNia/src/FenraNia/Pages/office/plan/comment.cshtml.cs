/*
 * Lets a user comment on a plan and attach files to the comment. Both GET and POST end in
 * LoadPlan, which fills the plan header, the name of the user being replied to and the comment
 * table for the view. OnPost checks the text and stores the comment through
 * FenraNia.Plan.AddComment. It then writes each uploaded file into a folder named after the id
 * that call returns. The view calls GetReply to render the replies under a comment guid, and
 * Display to turn an attachment reference back into a path in that same per-comment folder.
 * Failures never reach the caller; they end up as strMessage.
 */
using System.Data;
using AngleSharp;
using AngleSharp.Dom;
using FenraNia.Base;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.plan;

[Authorize]
[ValidateAntiForgeryToken]
public class commentModel : PageModel {
    private readonly IStringLocalizer<commentModel> _stringLocalizer;

    private long _commentId;

    private string _sql;

    private string _attachPath;

    private string _storagePath;

    /// <summary>
    /// Upload limit in bytes, with Global.digFileSize counted in megabytes: a value of 10 gives 10
    /// × 1024 × 1024 = 10,485,760.
    /// </summary>
    public long intMaxFileSize = Global.digFileSize * Global.int1024 * Global.int1024;

    public bool isPost;

    public string strAttachMaxSize = Global.digFileSize.ToString();

    public string strCommentToUserName;

    public string strCreateDate;

    public string strCreatorName;

    public string strDeptName;

    public string strLastProgress;

    public string strMessage;

    public string strName;

    public string strPercent;

    public string strStorageError = Global.strStorageApiError;

    public long TotalItems;

    public System.Data.DataTable dtbComment;

    /// <summary>
    /// Plan id from the "id" value; it selects the plan shown and is part of every attachment
    /// folder path below.
    /// </summary>
    [BindProperty(Name = "id", SupportsGet = true)]
    public long intPlanId { get; set; }

    /// <summary>
    /// Guid of the comment being replied to, bound on GET as well; a null value is passed on as an
    /// empty string.
    /// </summary>
    [BindProperty(Name = "guid", SupportsGet = true)]
    public string strCommentGuid { get; set; }

    [BindProperty]
    public string strCommentContent { get; set; }

    [BindProperty]
    public string strTempGuid { get; set; }

    public commentModel(IStringLocalizer<commentModel> stringLocalizer) { _stringLocalizer = stringLocalizer; }

    public void OnGet() { this.LoadPlan(); }

    public async Task OnPost() {
        // The page is re-rendered after a post, so this flag lets the view tell a post-back from
        // the first load.
        this.isPost = true;
        try {
            // The text is checked with a length argument of 2000. An empty result, from blank
            // input or from the check, stores nothing and only shows the prompt.
            var content = new TextChecker().CheckText(this.strCommentContent, false, 2000, "");
            if(content == "") {
                this.strMessage = Global.CompriseMessage(this._stringLocalizer["Please enter the comment."], "");
            }
            else {
                // The comment row is created before any file is written because its returned id
                // names the folder the files go into. Path.GetFileName drops any client-sent
                // directory part, and the names are joined with "|", so two uploads "a.pdf" and
                // "b.png" are recorded as "a.pdf|b.png".
                var commentId = FenraNia.Plan.AddComment(this.intPlanId, this.strCommentGuid ?? "", Global.strLoginUserId, content,
                    string.Join("|", this.Request.Form.Files.Select(file => Path.GetFileName(file.FileName))));
                // Files are saved one at a time. If one fails, the comment and the files already
                // written stay, and the catch shows the error.
                foreach(var file in this.Request.Form.Files) {
                    await FenraNia.Common.SaveFileAsync(file, PaiUrlHelper.ContentRoot + "/Attachments/Plan/" + this.intPlanId + "/Comment/" + commentId);
                }

                // Clearing the bound text empties the input box only after a successful save.
                this.strCommentContent = "";
                this.strMessage = Global.CompriseMessage(this._stringLocalizer["Comment the plan successfully."], "");
            }
        }
        catch(Exception ex) {
            this.strMessage = Global.CompriseLoadErrorMessage(this._stringLocalizer, ex);
        }

        // Runs whether the post succeeded or failed, so the page always shows the current comment
        // list.
        this.LoadPlan();
    }

    private void LoadPlan() {
        // All three lookups share one try, so a failure leaves the later fields unset and puts the
        // error in strMessage.
        try {
            (this.strName, this.strPercent, this.strDeptName, this.strCreatorName, this.strCreateDate) = FenraNia.Plan.GetPlanHeader(this.intPlanId, this._stringLocalizer);
            this.strCommentToUserName = FenraNia.Plan.GetCommentUserName(this.strCommentGuid ?? "");
            this.dtbComment = FenraNia.Plan.GetComments(this.intPlanId);
        }
        catch(Exception ex) {
            this.strMessage = Global.CompriseLoadErrorMessage(this._stringLocalizer, ex);
        }
    }

    /// <summary>
    /// Returns "" when the guid has no replies, so the view can append the result unconditionally.
    /// Otherwise it lists the replies in AddTime order, loading each one through
    /// planComment.GetById for its author, gender, content, date and department.
    /// </summary>
    public string GetReply(string strGuid) {
        var sbrCode = new System.Text.StringBuilder();
        // Single quotes in the guid are doubled so the value stays inside the SQL string literal;
        // null becomes "".
        var strSql = "select Id from Plan_Comment where ParentGuid = '" + (strGuid ?? "").Replace("'", "''") +
                     "' order by AddTime";
        var dtbComment = new Access().GetDataTable(strSql);
        if((dtbComment == null) || (dtbComment.Rows.Count == 0)) {
            return "";
        }

        sbrCode.Append("  <ul class=\"replylist\" cellpadding=\"0\"  cellspacing=\"0\">");
        for(int i = 0, loopTo = dtbComment.Rows.Count - 1; i <= loopTo; i++) {
            // The id is written to the _commentId field and overwritten on every pass of the loop.
            this._commentId = Conversion.Val(dtbComment.Rows[i]["Id"].ToString());
            planComment oComment = new planComment();
            oComment.GetById(this._commentId);
            sbrCode.Append("<tr><td>");
            sbrCode.Append("  <div style=\"float:left\" align=\"center\">" + oComment.strName + "</div>");

            // Only the values "M" and "F" get a gender tag; any other value adds none.
            if(oComment.strUserSex == "M") {
                sbrCode.Append(" <div style=\"float:left;color: #fff\">(" + LanguageHelper.Translate("男") +
                               ")</div>");
            }

            if(oComment.strUserSex == "F") {
                sbrCode.Append(" <div style=\"float:left;color: #e60c0c\">(" +
                               LanguageHelper.Translate("女") + ")</div>");
            }

            sbrCode.Append("<h4>" + oComment.strContent + "</h4>");
            // Keeps the first 10 characters of the formatted add time; Substring throws if the
            // formatted string is shorter than that.
            sbrCode.Append("<div style=\"float:left\">" +
                           AesCipher.FormatDateTime(Conversion.Str(oComment.iVarAddTime))
                                    .Substring(0, 10) + "</div>");
            sbrCode.Append("<div style=\"float:right\">" + oComment.strDeptName + "</div>");
            // The reply link passes the author's user id to the page script setItem.
            sbrCode.Append("<div style=\"float:right\"><a href=\"javascript:setItem('" + oComment.strUserId +
                           "','评论给')\">回复</a> ");
            sbrCode.Append(" </div>");
            sbrCode.Append("</td></tr>");
        }

        sbrCode.Append("  </ul>");
        return sbrCode.ToString();
    }

    /// <summary>
    /// Turns a reference of the form "&lt;commentId&gt;_&lt;fileName&gt;" into a path inside that
    /// comment's folder. For example, "42_report.pdf" gives id "42", base name "report" and
    /// extension ".pdf", and the search runs in .../Comment/42. It returns "" when there is no "_"
    /// or no ".", or when no file matches.
    /// </summary>
    public string Display(string attachmentId) {
        var path = "";
        // Only the first "_" separates the id, so "42_my_file.txt" gives id "42" and name
        // "my_file.txt".
        var index = attachmentId.IndexOf('_');
        if(index == -1) {
            return path;
        }

        var id = attachmentId.Substring(0, index).Trim();
        var attachName = attachmentId.Substring(index + 1);
        // The last "." separates the extension, so "a.b.txt" gives base name "a.b" and extension
        // ".txt".
        index = attachName.LastIndexOf('.');
        if(index == -1) {
            return path;
        }

        var pureName = attachName.Substring(0, index).Trim();
        var ext = attachName.Substring(index).Trim();
        var folderPath = PaiUrlHelper.ContentRoot + "/Attachments/Plan/" + this.intPlanId + "/Comment/" + id;
        // CreateDirectory returns the folder if it exists and otherwise creates it empty, so a
        // missing folder gives "" instead of an exception.
        var dir = System.IO.Directory.CreateDirectory(folderPath);
        foreach(var p in dir.GetFiles()) {
            // Files are checked in GetFiles order. An exact name match only wins if it is reached
            // before a partial match.
            if(p.Name == pureName + ext) {
                path = folderPath + "/" + p.Name;
                break;
            }

            // Otherwise the first file whose name contains the base name and also contains the
            // extension is taken; for example, "report(1).pdf" matches a reference to
            // "report.pdf".
            if((p.Name != pureName + ext) && (p.Name.Contains(pureName))) {
                var index1 = p.Name.LastIndexOf(ext);
                if(index1 == -1) {
                    continue;
                }

                path = folderPath + "/" + p.Name;
                break;
            }
        }

        return path;
    }
}
