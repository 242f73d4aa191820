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

    public long intMaxFileSize;

    public bool isPost;

    public string strAttachMaxSize;

    public string strMessage;

    public string strStorageError;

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

    public void OnGet() { }

    public void OnPost() { }

    public ActionResult OnGetDeleteFile() {
        var json = uplPlan.DeleteFile(this.HttpContext.Request);
        return new ContentResult { Content = JsonSerializer.Serialize(json), ContentType = "application/json" };
    }
}
