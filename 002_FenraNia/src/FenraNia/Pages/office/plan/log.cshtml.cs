/*
 * Shows one plan's header details, its current workflow step and its log entries. On POST it
 * records a new progress log with optional attachments. OnGet and OnPost rebuild the same header
 * from the plan's workflow, wrap each field in red text and fill listProgress with progress
 * choices. The current progress read from the active step is shared by the header, the choice list
 * and the new log entry; it is held in strLastProgress, which stays "0" when no step supplies one.
 * OnPost may trigger the halfway congratulation or the completion process before it saves the
 * attachments and the log.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using System.Xml;

namespace FenraNia.Pages.office.plan
{
    [Authorize, ValidateAntiForgeryToken]
    public class logModel : PageModel
    {
        private readonly IStringLocalizer<logModel> _stringLocalizer;
        public logModel(IStringLocalizer<logModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        long _planId;

        /// <summary>
        /// Bound from "id" on GET and POST. Non-positive values are stored as 0.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPlanId
        {
            get
            {                
                return _planId; 
            }
            set
            {
                if (value > 0)
                    _planId = value;
                else
                    _planId = 0;                   
            }
        }
        public string strName = "";
        public string strPercent = "";
        public string strDeptName = "";
        public string strCreatorName = "";
        public string strCreateDate = "";
        public string strLastProgress = "";
        public long TotalItems;
        public DataTable dtbLog = new DataTable();

        List<SelectListItem> _progressList = new List<SelectListItem>();

        [BindProperty]
        public List<SelectListItem> listProgress { get => _progressList; set => _progressList = value; }

        string _progress;

        [BindProperty]
        public string strProgress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;
            }
        }

        string _logContent;

        [BindProperty]
        public string strLogContent { get => _logContent; set => _logContent = value; }

        string _tempGuid;

        [BindProperty]
        public string strTempGuid { get => _tempGuid; set => _tempGuid = value; }

        /// <summary>
        /// Upload limit in bytes: digFileSize scaled twice by int1024. With digFileSize 10 and
        /// int1024 holding 1024, this is 10485760.
        /// </summary>
        public long intMaxFileSize = Global.digFileSize * Global.int1024 * Global.int1024;
        public string strAttachMaxSize = Global.digFileSize.ToString();
        public bool isPost = false;

        public string strMessage = "";
        public string strStorageError = Global.strStorageApiError;

        public async Task OnGet()
        {
            try
            {
                Global.WriteDebug("Log Plan Onload");

                // Starts at "0", so when no single current step supplies a progress, the choice
                // list offers every value above 0.
                strLastProgress = "0";

                strName = FenraNia.Plan.GetPlanWorkflowName(FenraNia.Plan.GetPlanWorkflow(intPlanId));
                strPercent = FenraNia.Plan.GetProgressText(Global.xmlPlan) + ": " + FenraNia.Plan.GetPlanCompletedPercent(intPlanId) + "%";
                strDeptName = _stringLocalizer["Department"] + ": " + FenraNia.Dept.GetDeptName(FenraNia.Plan.GetPlanDeptId(intPlanId), Global.strLoginLanguageId);
                strCreatorName = _stringLocalizer["Creator"] + ": " + FenraNia.User.GetUserName(FenraNia.Plan.GetPlanCreatorId(intPlanId), Global.strLoginLanguageId);
                strCreateDate = _stringLocalizer["Create Date"] + ": " + Global.GetShortDateString(FenraNia.Plan.GetPlanCreateTime(intPlanId));

                int intStatus;
                List<XmlNode> stepList = new List<XmlNode>();
                // GetCurrentStep reports a status and the current steps. A status of -1 leaves the
                // date line without a progress suffix.
                FenraNia.Plan.GetCurrentStep(FenraNia.Plan.GetPlanWorkflow(intPlanId), out intStatus, out stepList);

                if (intStatus != -1)
                {
                    // With two current steps, both names are shown joined by tinyToImage; with one
                    // step, its name is shown. In both cases the progress comes from the first
                    // step. With three or more steps, only the first name is shown and the
                    // progress stays "0". With no steps, the unknown image is shown.
                    if(stepList.Count > 0)
                    {
                        string strProgress0 = FenraNia.Xml.GetNodeText(stepList[0], "EnglishName");

                        if (stepList.Count == 2)
                        {
                            string strProgress1 = FenraNia.Xml.GetNodeText(stepList[1], "EnglishName");

                            strLastProgress = FenraNia.Xml.GetNodeText(stepList[0], "WorkflowProgress");

                            strCreateDate = strCreateDate + " " + Global.tinyToImage + " " + _stringLocalizer["Current Progress"] + ": " + strProgress0 + " " + Global.tinyToImage + " " + strProgress1;
                        }
                        else if (stepList.Count == 1)
                        {
                            strLastProgress = FenraNia.Xml.GetNodeText(stepList[0], "WorkflowProgress");

                            strCreateDate = strCreateDate + " " + Global.tinyToImage + " " + _stringLocalizer["Current Progress"] + ": " + strProgress0;
                        }
                        else
                            strCreateDate = strCreateDate + " " + Global.tinyToImage + " " + _stringLocalizer["Current Progress"] + ": " + strProgress0;
                    }
                    else
                        strCreateDate = strCreateDate + " " + Global.tinyToImage + " " + _stringLocalizer["Current Progress"] + ": " + Global.unknownImage;
                }

                strName = "<span class='w3-text-red'>" + strName + "</span>";
                strPercent = "<span class='w3-text-red'>" + strPercent + "</span>";
                strDeptName = "<span class='w3-text-red'>" + strDeptName + "</span>";
                strCreatorName = "<span class='w3-text-red'>" + strCreatorName + "</span>";
                strCreateDate = "<span class='w3-text-red'>" + strCreateDate + "</span>";

                // The first option is the current progress itself, followed by every configured
                // value strictly above it. For example, with configured values 0, 50 and 100 and a
                // current value of 50, the list is 50 then 100. int.Parse throws on a non-numeric
                // value.
                listProgress.Add(new SelectListItem { Text = FenraNia.Xml.GetProgressText(Global.xmlPlan, strLastProgress, "en-US"), Value = strLastProgress });
                foreach (XmlNode item in FenraNia.Plan.GetProgressList(Global.xmlPlan))
                {
                    if(int.Parse(FenraNia.Xml.GetNodeText(item, "Value")) > int.Parse(strLastProgress))
                        listProgress.Add(new SelectListItem { Text = FenraNia.Xml.GetNodeText(item, "EnglishText"), Value = FenraNia.Xml.GetNodeText(item, "Value") });
                }

                // TotalItems below counts the plan itself by id, not its log rows.
                dtbLog = FenraNia.Plan.GetPlanLogList("", Global.strLoginLanguageId, CurrentPage: 0, PageSize: 0, Condition: " AND U.[PlanId]=" + intPlanId.ToString());

                TotalItems = FenraNia.Plan.GetPlanCount(" AND [Id]=" + intPlanId.ToString());

                // A fresh temp folder token: the GUID goes through RegMatch with the \W pattern
                // and then Encrypt under "site". The form posts it back as tempGuid.
                strTempGuid = Global.Encrypt(Global.RegMatch(FenraNia.Common.GetGuid(), @"\W"), "site");
            }
            catch (Exception ex)
            {
                if (Global.blDebug)
                    strMessage = Global.CompriseMessage(
                        _stringLocalizer["Could not load page."],
                        Global.CompriseErrorMessage(ex, FenraNia.Code.Global.RootPath),
                        _stringLocalizer["Please contact system administrator for assistant."]
                        );
                else
                    strMessage = Global.CompriseMessage(
                        _stringLocalizer["Could not load page."],
                        _stringLocalizer["Please contact system administrator for assistant."]
                        );
            }
        }

        public async Task OnPost()
        {
            isPost = true;
            strMessage = "";

            try
            {
                TextChecker textChecker = new TextChecker();
                // The log text is checked with a 1024 limit and then cut to 1024 characters by
                // Global.Left.
                string strChkLogContent = Global.Left(textChecker.CheckText(strLogContent, false, 1024, ""), 1024);

                // The posted token goes through RegMatch with \W. A null or empty result is
                // replaced by a new token built as on GET.
                strTempGuid = Global.RegMatch(Request.Form["tempGuid"].ToString(), @"\W");
                if (strTempGuid == null || strTempGuid == "")
                    strTempGuid = Global.Encrypt(Global.RegMatch(FenraNia.Common.GetGuid(), @"\W"), "site");

                strLastProgress = "0";

                strName = FenraNia.Plan.GetPlanWorkflowName(FenraNia.Plan.GetPlanWorkflow(intPlanId));
                strPercent = FenraNia.Plan.GetProgressText(Global.xmlPlan) + ": " + FenraNia.Plan.GetPlanCompletedPercent(intPlanId) + "%";
                strDeptName = _stringLocalizer["Department"] + ": " + FenraNia.Dept.GetDeptName(FenraNia.Plan.GetPlanDeptId(intPlanId), Global.strLoginLanguageId);
                strCreatorName = _stringLocalizer["Creator"] + ": " + FenraNia.User.GetUserName(FenraNia.Plan.GetPlanCreatorId(intPlanId), Global.strLoginLanguageId);
                strCreateDate = _stringLocalizer["Create Date"] + ": " + Global.GetShortDateString(FenraNia.Plan.GetPlanCreateTime(intPlanId));

                int intStatus;
                List<XmlNode> stepList = new List<XmlNode>();
                FenraNia.Plan.GetCurrentStep(FenraNia.Plan.GetPlanWorkflow(intPlanId), out intStatus, out stepList);

                if (intStatus != -1)
                {
                    if (stepList.Count > 0)
                    {
                        string strProgress0 = FenraNia.Xml.GetNodeText(stepList[0], "EnglishName");

                        if (stepList.Count == 2)
                        {
                            string strProgress1 = FenraNia.Xml.GetNodeText(stepList[1], "EnglishName");

                            strLastProgress = FenraNia.Xml.GetNodeText(stepList[0], "WorkflowProgress");

                            strCreateDate = strCreateDate + " " + Global.tinyToImage + " " + _stringLocalizer["Current Progress"] + ": " + strProgress0 + " " + Global.tinyToImage + " " + strProgress1;
                        }
                        else if (stepList.Count == 1)
                        {
                            strLastProgress = FenraNia.Xml.GetNodeText(stepList[0], "WorkflowProgress");

                            strCreateDate = strCreateDate + " " + Global.tinyToImage + " " + _stringLocalizer["Current Progress"] + ": " + strProgress0;
                        }
                        else
                            strCreateDate = strCreateDate + " " + Global.tinyToImage + " " + _stringLocalizer["Current Progress"] + ": " + strProgress0;
                    }
                    else
                        strCreateDate = strCreateDate + " " + Global.tinyToImage + " " + _stringLocalizer["Current Progress"] + ": " + Global.unknownImage;
                }

                strName = "<span class='w3-text-red'>" + strName + "</span>";
                strPercent = "<span class='w3-text-red'>" + strPercent + "</span>";
                strDeptName = "<span class='w3-text-red'>" + strDeptName + "</span>";
                strCreatorName = "<span class='w3-text-red'>" + strCreatorName + "</span>";
                strCreateDate = "<span class='w3-text-red'>" + strCreateDate + "</span>";

                // Only values above the current progress are added here; unlike OnGet, the current
                // value itself is not inserted first.
                foreach (XmlNode item in FenraNia.Plan.GetProgressList(Global.xmlPlan))
                {
                    if (int.Parse(FenraNia.Xml.GetNodeText(item, "Value")) > int.Parse(strLastProgress))
                        listProgress.Add(new SelectListItem { Text = FenraNia.Xml.GetNodeText(item, "EnglishText"), Value = FenraNia.Xml.GetNodeText(item, "Value") });
                }

                // A missing or non-numeric strProgress throws from int.Parse and ends in the error
                // message. Reaching par50 on a plan that CheckIsMajorVersion approves sends the
                // congratulation. Reaching par100 runs the completion process with the
                // PlanSetAccomplished mail template. Both happen before the log entry is stored.
                if (int.Parse(strProgress) == (int)FenraNia.Plan.enumPlanProgress.par50 && FenraNia.Plan.CheckIsMajorVersion(Convert.ToString(intPlanId)) == true)
                    await FenraNia.Plan.MajorProgressCongratulationAsync(intPlanId);

                if (int.Parse(strProgress) == (int)FenraNia.Plan.enumPlanProgress.par100)
                    await Plan.ProcessSetCompleteAsync(Convert.ToString(intPlanId), Global.strLoginUserId, okMailTemplate: "PlanSetAccomplished", isPost: false);

                // The upload folder for this token and the export folder are created under
                // RootPath when missing.
                string strPath = Global.strFileUploadPath + strTempGuid;

                if (Directory.Exists(FenraNia.Code.Global.RootPath + "/" + strPath) == false)
                    Directory.CreateDirectory(FenraNia.Code.Global.RootPath + "/" + strPath);

                if (Directory.Exists(FenraNia.Code.Global.RootPath + "/" + Global.strExportPath) == false)
                    Directory.CreateDirectory(FenraNia.Code.Global.RootPath + "/" + Global.strExportPath);

                // Files posted with the form are saved under the temp token. They are passed to
                // AddLogAsync together with the last and the chosen progress and the checked text.
                // The temp folder is cleaned afterwards.
                List<FenraNia.Attachment> attachments = await Common.SaveAttachmentsFromFormAsync(Request.Form.Files, strTempGuid);
                await FenraNia.Plan.AddLogAsync(intPlanId.ToString(), strLastProgress, rbProgress: strProgress, content: strChkLogContent, attachments);
                
                Global.CleanTempFiles(strPath, "", "");
                strMessage = Global.CompriseMessage(
                    _stringLocalizer["Log the plan successfully."],
                    "",
                    ""
                    );
            }
            catch (Exception ex)
            {
                if (Global.blDebug)
                    strMessage = Global.CompriseMessage(
                        _stringLocalizer["Could not load page."],
                        Global.CompriseErrorMessage(ex, FenraNia.Code.Global.RootPath),
                        _stringLocalizer["Please contact system administrator for assistant."]
                        );
                else
                    strMessage = Global.CompriseMessage(
                        _stringLocalizer["Could not load page."],
                        _stringLocalizer["Please contact system administrator for assistant."]
                        );
            }

            // These calls sit after the try block, so the log list and count are reloaded whether
            // logging succeeded or failed.
            dtbLog = FenraNia.Plan.GetPlanLogList("", Global.strLoginLanguageId, CurrentPage: 0, PageSize: 0, Condition: " AND U.[PlanId]=" + intPlanId.ToString());

            TotalItems = FenraNia.Plan.GetPlanCount(" AND [Id]=" + intPlanId.ToString());
        }

        /// <summary>
        /// Returns the attachment markup for a log row.
        /// </summary>
        public string Display(string attachmentId)
        {
            return FenraNia.Common.DisplayAttachment(attachmentId);
        }
    }
}
