/*
 * Deletes the plan with the bound id when the page is posted, through FenraNia.Plan.DeletePlan. An
 * exception does not propagate; it becomes strMessage prefixed with "Internal error - ".
 */
using FenraNia.Base;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.plan;

[Authorize]
public class deleteModel : PageModel {
    private readonly IStringLocalizer<deleteModel> _stringLocalizer;

    private long _userId;

    private int _recordCount;

    private string _sql;

    [BindProperty(Name = "id", SupportsGet = true)]
    public long intPlanId { get; set; }

    [BindProperty(Name = "pager", SupportsGet = true)]
    public int intPage { get; set; }

    public string strMessage { get; set; }

    public deleteModel(IStringLocalizer<deleteModel> stringLocalizer) { _stringLocalizer = stringLocalizer; }

    public void OnPost() {
        try {
            // Cleared first, so a successful delete leaves an empty message.
            this.strMessage = "";
            FenraNia.Plan.DeletePlan(this.intPlanId);
        }
        catch(Exception e) {
            this.strMessage = "Internal error - " + e.Message;
        }
    }
}
