/*
 * Shows one plan read-only. OnGet fills the header through GetPlanHeader, then reads the plan row
 * and turns its member id fields into names, its attachment field into display markup and the plan
 * id into workflow progress. Any failure stops the filling at that step and becomes strMessage.
 * The view calls GetAction to render a user card.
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
public class contentModel : PageModel {
    private readonly IStringLocalizer<contentModel> _stringLocalizer;

    private long _planId;

    public string strAttachment;

    public string strCreateDate;

    public string strCreatorName;

    public string strDeptName;

    public string strLastProgress;

    public string strLeaderName;

    public string strManagerName;

    public string strMessage;

    public string strName;

    public string strParticipatorName;

    public string strPercent;

    public string strPlanContent;

    public string strToName;

    public string strWorkflow;

    [BindProperty(Name = "id", SupportsGet = true)]
    public long intPlanId { get; set; }

    public contentModel(IStringLocalizer<contentModel> stringLocalizer) { _stringLocalizer = stringLocalizer; }

    public void OnGet() {
        this._planId = this.intPlanId;
        try {
            (this.strName, this.strPercent, this.strDeptName, this.strCreatorName, this.strCreateDate) = FenraNia.Plan.GetPlanHeader(this.intPlanId, this._stringLocalizer);
            // GetPlan returns a single DataRow, and every column below is read through
            // Convert.ToString, so a DBNull value shows as an empty string.
            DataRow plan = FenraNia.Plan.GetPlan(this.intPlanId);
            this.strToName = Convert.ToString(plan["TeamName"]);
            // The owner's name is looked up in the logged-in user's language.
            this.strLeaderName = FenraNia.User.GetUserName(Convert.ToString(plan["OwnerId"]), Global.strLoginLanguageId);
            // Participator and Manager hold member id lists, which GetMemberNames turns into
            // display names.
            this.strParticipatorName = FenraNia.Plan.GetMemberNames(Convert.ToString(plan["Participator"]));
            this.strManagerName = FenraNia.Plan.GetMemberNames(Convert.ToString(plan["Manager"]));
            this.strPlanContent = Convert.ToString(plan["PlanContent"]);
            this.strAttachment = FenraNia.Common.DisplayAttachment(Convert.ToString(plan["Attachment"]));
            this.strLastProgress = Convert.ToString(plan["Progress"]);
            this.strWorkflow = this.GetWorkflow(this.intPlanId);
        }
        catch(Exception ex) {
            this.strMessage = Global.CompriseLoadErrorMessage(this._stringLocalizer, ex);
        }
    }

    /// <summary>
    /// Renders an avatar, name and gender label for the given id, which is loaded as a cmw_user; it
    /// returns "" when GetById fails.
    /// </summary>
    public string GetAction(long teamId) {
        var oUser = new cmw_user();
        var sbrCode = new System.Text.StringBuilder();
        if(oUser.GetById(teamId) == false) {
            return "";
        }

        sbrCode.Append("<div class=\"col-md-3\" >");
        sbrCode.Append("<div class='img-center'>");
        // When iVarIconSys is "03" the stored photo value is used as the src unchanged; any other
        // value has it appended to PageBase.FaceURL.
        if(oUser.iVarIconSys == "03") {
            sbrCode.Append("<img class='img-circle' src=\"" + oUser.sVarPhoto + "\">");
        }
        else {
            sbrCode.Append("<img class='img-circle' src=\"" + PageBase.FaceURL + "/" + oUser.sVarPhoto + "\">");
        }

        sbrCode.Append("  </div>");
        sbrCode.Append("  <div style=\"text-align: center;\"><b>" + oUser.strName + "</b></div>");
        // Only iVarSex 1 gets the success label; every other value, including 0, gets the danger
        // label.
        if(oUser.iVarSex == 1) {
            sbrCode.Append("  <div style=\"text-align: center;\"><span class=\"label label-success\">" +
                           LanguageHelper.Translate("男员工") +
                           "</span></div>");
        }
        else {
            sbrCode.Append("  <div style=\"text-align: center;\"><span class=\"label label-danger\">" +
                           LanguageHelper.Translate("女员工") +
                           "</span></div>");
        }

        sbrCode.Append("  </div>");
        return sbrCode.ToString();
    }

    /// <summary>
    /// Workflow progress is looked up for this plan id under the staPlan status.
    /// </summary>
    public string GetWorkflow(long planId) {
        return new workflowStep().WorkflowProgressByAction(StdStatus.staPlan, planId);
    }
}
