/*
 * Lists a plan's files and uploads new ones. Each upload is first recorded through AddPlanFile,
 * whose returned id names a folder under Attachments/Plan/<planId>/Other. Display maps a
 * "<fileId>_<name>" reference back to a path in that folder. LoadPlan refreshes the header, the
 * file table and the count on GET and after every POST.
 */
using System.Data;
using FenraNia.Base;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.plan;

[Authorize]
[ValidateAntiForgeryToken]
public class fileModel : PageModel {
    private readonly IStringLocalizer<fileModel> _stringLocalizer;

    private long _userId;

    private string _sql;

    public long intMaxFileSize = Global.digFileSize * Global.int1024 * Global.int1024;

    public bool isPost;

    public string strAttachMaxSize = Global.digFileSize.ToString();

    public string strCreateDate;

    public string strCreatorName;

    public string strDeptName;

    public string strMessage;

    public string strName;

    public string strPercent;

    public string strStorageError = Global.strStorageApiError;

    public long TotalItems;

    public System.Data.DataTable dtbPlanFile;

    [BindProperty(Name = "id", SupportsGet = true)]
    public long intPlanId { get; set; }

    [BindProperty]
    public string strTempGuid { get; set; }

    public fileModel(IStringLocalizer<fileModel> stringLocalizer) { _stringLocalizer = stringLocalizer; }

    public void OnGet() { this.LoadPlan(); }

    public async Task OnPost() {
        this.isPost = true;
        try {
            foreach(var file in this.Request.Form.Files) {
                // Each file gets its own row and its own id folder, so two uploads with the same
                // name do not overwrite each other.
                var fileId = FenraNia.Plan.AddPlanFile(this.intPlanId, Path.GetFileName(file.FileName), Global.strLoginUserId);
                // A failure here leaves earlier files and rows in place and skips the remaining
                // files; the catch reports it.
                await FenraNia.Common.SaveFileAsync(file, PaiUrlHelper.ContentRoot + "/Attachments/Plan/" + this.intPlanId + "/Other/" + fileId);
            }

            this.strMessage = Global.CompriseMessage(this._stringLocalizer["Upload the files successfully."], "");
        }
        catch(Exception ex) {
            this.strMessage = Global.CompriseLoadErrorMessage(this._stringLocalizer, ex);
        }

        // Runs after success or failure, so the list always shows what was actually stored.
        this.LoadPlan();
    }

    private void LoadPlan() {
        try {
            (this.strName, this.strPercent, this.strDeptName, this.strCreatorName, this.strCreateDate) = FenraNia.Plan.GetPlanHeader(this.intPlanId, this._stringLocalizer);
            this.dtbPlanFile = FenraNia.Plan.GetPlanFiles(this.intPlanId);
            // The count is taken from the loaded table; if GetPlanFiles throws, TotalItems keeps
            // its previous value.
            this.TotalItems = this.dtbPlanFile.Rows.Count;
        }
        catch(Exception ex) {
            this.strMessage = Global.CompriseLoadErrorMessage(this._stringLocalizer, ex);
        }
    }

    /// <summary>
    /// Turns "&lt;fileId&gt;_&lt;name&gt;" into a path under that file's folder: "7_plan.docx"
    /// gives id "7", base name "plan" and extension ".docx", and the search runs in .../Other/7. It
    /// returns "" when there is no "_" or no ".", or when no file matches.
    /// </summary>
    public string Display(string attachmentId) {
        var path = "";
        var index = attachmentId.IndexOf('_');
        if(index == -1) {
            return path;
        }

        var id = attachmentId.Substring(0, index).Trim();
        var attachName = attachmentId.Substring(index + 1);
        index = attachName.LastIndexOf('.');
        if(index == -1) {
            return path;
        }

        var pureName = attachName.Substring(0, index).Trim();
        var ext = attachName.Substring(index).Trim();
        var folderPath = PaiUrlHelper.ContentRoot + "/Attachments/Plan/" + this.intPlanId + "/Other/" + id;
        // A missing folder is created empty, so the loop finds nothing and "" is returned.
        var dir = System.IO.Directory.CreateDirectory(folderPath);
        foreach(var p in dir.GetFiles()) {
            if(p.Name == pureName + ext) {
                path = folderPath + "/" + p.Name;
                break;
            }

            // If no exact name is met first, the first file containing both the base name and the
            // extension is used, such as "plan(2).docx" for "plan.docx".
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
