/*
 * Edits a plan. LoadPlan reads the stored row into the _old* fields and builds the member names
 * and attachment markup. OnGet copies those stored values into the bound form fields and issues a
 * temporary guid for uploads. OnPost reloads the stored values and saves the uploaded files under
 * the temporary guid. It then calls UpdatePlan with each posted field, using the stored value when
 * a field is missing, clears the temporary folder and reloads for display. OnPostDeleteFile is a
 * separate handler that removes an uploaded file and answers with JSON.
 */
using System.Data;
using System.Text.Json;
using FenraNia.Base;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.plan;

[ValidateAntiForgeryToken]
[Authorize]
public class editModel : PageModel {
    private readonly IStringLocalizer<editModel> _stringLocalizer;

    private long _userId;

    private long _deptId;

    private string _userName;

    private string _deptName;

    private string _sql;

    private string _oldName;

    private string _oldToId;

    private string _oldParticipatorId;

    private string _oldManagerId;

    private string _oldStatus;

    private string _oldPercent;

    private string _oldContent;

    private string _attachPath;

    private string _storagePath;

    public string strAttach;

    public long intMaxFileSize = Global.digFileSize * Global.int1024 * Global.int1024;

    public bool isPost;

    public string strAttachMaxSize = Global.digFileSize.ToString();

    public string strMessage;

    public string strStorageError = Global.strStorageApiError;

    [BindProperty(Name = "id", SupportsGet = true)]
    public long intPlanId { get; set; }

    [BindProperty(Name = "pager", SupportsGet = true)]
    public long intPage { get; set; }

    [BindProperty]
    public string strName { get; set; }

    [BindProperty]
    public string ToId { get; set; }

    [BindProperty]
    public string ToName { get; set; }

    [BindProperty]
    public string ParticipatorId { get; set; }

    [BindProperty]
    public string ParticipatorName { get; set; }

    [BindProperty]
    public string ManagerId { get; set; }

    [BindProperty]
    public string ManagerName { get; set; }

    [BindProperty]
    public string strStatus { get; set; }

    [BindProperty]
    public string strCompletedPercent { get; set; }

    [BindProperty]
    public string strPlanContent { get; set; }

    [BindProperty]
    public string strPlanContentTemplate { get; set; }

    [BindProperty]
    public string strTempGuid { get; set; }

    public editModel(IStringLocalizer<editModel> stringLocalizer) { _stringLocalizer = stringLocalizer; }

    public void OnGet() {
        try {
            this.LoadPlan();
            this.strName = this._oldName;
            this.ToId = this._oldToId;
            this.ParticipatorId = this._oldParticipatorId;
            this.ManagerId = this._oldManagerId;
            this.strStatus = this._oldStatus;
            this.strCompletedPercent = this._oldPercent;
            this.strPlanContent = this._oldContent;
            // A new guid is passed through RegMatch with the \W pattern and encrypted with the
            // "site" key; the result names this form's temporary upload folder.
            this.strTempGuid = Global.Encrypt(Global.RegMatch(FenraNia.Common.GetGuid(), @"\W"), "site");
        }
        catch(Exception ex) {
            this.strMessage = Global.CompriseLoadErrorMessage(this._stringLocalizer, ex);
        }
    }

    public async Task OnPost() {
        this.isPost = true;
        try {
            // Reloading first makes the _old* fallbacks below hold the values currently stored.
            this.LoadPlan();
            var textChecker = new TextChecker();
            // A missing guid, or one that is empty after RegMatch, is replaced with a fresh one so
            // the uploads still get a folder.
            this.strTempGuid = Global.RegMatch(this.strTempGuid ?? "", @"\W");
            if(this.strTempGuid == "") {
                this.strTempGuid = Global.Encrypt(Global.RegMatch(FenraNia.Common.GetGuid(), @"\W"), "site");
            }
            // Files are saved before the update because the resulting attachment list is passed to
            // UpdatePlan.
            List<FenraNia.Attachment> attachments = await FenraNia.Common.SaveAttachmentsFromFormAsync(this.Request.Form.Files, this.strTempGuid);
            // Null fields fall back to the stored values, except ParticipatorId, which falls back
            // to "". All arguments are evaluated before the call, so a non-numeric status or
            // percent makes Convert.ToInt32 throw, UpdatePlan is not called and the catch reports
            // the error.
            FenraNia.Plan.UpdatePlan(this.intPlanId, textChecker.CheckText(this.strName, false, FenraNia.Ticket.intDefaultSubjectLength, this._oldName),
                this.ToId ?? this._oldToId, OfficialDocument.ProcessMemberField(this.ParticipatorId ?? "", isRemoveBrackets: false),
                OfficialDocument.ProcessMemberField(this.ManagerId ?? this._oldManagerId, isRemoveBrackets: false), Convert.ToInt32(this.strStatus ?? this._oldStatus),
                Convert.ToInt32(this.strCompletedPercent ?? this._oldPercent), textChecker.CheckText(this.strPlanContent, true, 1024, this._oldContent), attachments);
            // The temporary folder for this guid is cleared only after the update returns.
            Global.CleanTempFiles(Global.strFileUploadPath + this.strTempGuid, "", "");
            // Reloaded so the names and attachment markup reflect what was just saved.
            this.LoadPlan();
            this.strMessage = Global.CompriseMessage(this._stringLocalizer["Save the plan successfully."], "");
        }
        catch(Exception ex) {
            this.strMessage = Global.CompriseLoadErrorMessage(this._stringLocalizer, ex);
        }
    }

    /// <summary>
    /// Has no try of its own: a failure here goes to the catch of OnGet or OnPost.
    /// </summary>
    private void LoadPlan() {
        DataRow plan = FenraNia.Plan.GetPlan(this.intPlanId);
        this._oldName = Convert.ToString(plan["Name"]);
        this._oldToId = Convert.ToString(plan["TeamId"]);
        this._oldParticipatorId = Convert.ToString(plan["Participator"]);
        this._oldManagerId = Convert.ToString(plan["Manager"]);
        this._oldStatus = Convert.ToString(plan["Status"]);
        this._oldPercent = Convert.ToString(plan["CompletedPercent"]);
        this._oldContent = Convert.ToString(plan["PlanContent"]);
        this._attachPath = Convert.ToString(plan["Attachment"]);
        this.ToName = Convert.ToString(plan["TeamName"]);
        this.ParticipatorName = FenraNia.Plan.GetMemberNames(this._oldParticipatorId);
        this.ManagerName = FenraNia.Plan.GetMemberNames(this._oldManagerId);
        this.strAttach = FenraNia.Common.DisplayAttachment(this._attachPath);
    }

    /// <summary>
    /// Handler for the file-removal request; whatever uplPlan.DeleteFile returns is serialised as
    /// the JSON response body.
    /// </summary>
    public ActionResult OnPostDeleteFile() {
        var json = uplPlan.DeleteFile(this.HttpContext.Request);
        return new ContentResult { Content = JsonSerializer.Serialize(json), ContentType = "application/json" };
    }
}
