/*
 * Creates a team plan. OnGet presets status and percent to their starting values, issues an
 * encrypted temp folder token and loads the default plan text from NewPlanDefault.txt. OnPost runs
 * a chain of checks: the target team, a single manager, the per-user plan limit and the manager's
 * membership. It stops at the first failure with a message. Once all checks pass, it builds the
 * workflow from the content and a start date, and moves the referenced uploads into the export
 * folder. It then lets GetPlanParameters rework the values, saves the posted attachments and adds
 * the plan.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using System.Text.RegularExpressions;

namespace FenraNia.Pages.office.plan
{
    [Authorize, ValidateAntiForgeryToken]
    public class newModel : PageModel
    {
        private readonly IStringLocalizer<newModel> _stringLocalizer;
        public newModel(IStringLocalizer<newModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        string _name;

        [BindProperty]
        public string strName
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
        string _toId;

        [BindProperty]
        public string ToId
        {
            get
            {
                return _toId;
            }
            set
            {
                _toId = value;
            }
        }
        string _participatorId;

        [BindProperty]
        public string ParticipatorId
        {
            get
            {
                return _participatorId;
            }
            set
            {
                _participatorId = value;
            }
        }
        string _managerId;

        [BindProperty]
        public string ManagerId
        {
            get
            {
                return _managerId;
            }
            set
            {
                _managerId = value;
            }
        }
        string _status;

        [BindProperty]
        public string strStatus
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }
        string _completedPercent;

        [BindProperty]
        public string strCompletedPercent
        {
            get
            {
                return _completedPercent;
            }
            set
            {
                _completedPercent = value;
            }
        }
        string _planContent;

        [BindProperty]
        public string strPlanContent
        {
            get
            {
                return _planContent;
            }
            set
            {
                _planContent = value;
            }
        }

        string _tempGuid;

        [BindProperty]
        public string strTempGuid { get => _tempGuid; set => _tempGuid = value; }

        public long intMaxFileSize = Global.digFileSize * Global.int1024 * Global.int1024;
        public string strAttachMaxSize = Global.digFileSize.ToString();
        public bool isPost = false;

        public string strMessage = "";
        public string strStorageError = Global.strStorageApiError;

        public void OnGet()
        {
            strStatus = ((int)FenraNia.Plan.enumPlanStatus.NotStarted).ToString();
            strCompletedPercent = ((int)FenraNia.Plan.enumPlanProgress.par0).ToString();

            string strRootPath = FenraNia.Code.Global.RootPath;

            strTempGuid = Global.Encrypt(Global.RegMatch(FenraNia.Common.GetGuid(), @"\W"), "site");

            // The template sits at RootPath + "/" + strModelsPath. Its text becomes the editor's
            // initial content.
            strPlanContent = FenraNia.IO.ReadFile(strRootPath + "/" + Global.strModelsPath + "NewPlanDefault.txt");
        }

        public async Task OnPost()
        {
            try
            {
                Global.WriteDebug("Plan subject is %s, target team is %s, participator is %s and manager is %s ", strName, ToId, ParticipatorId, ManagerId);
                // ToId must parse as Int64 before it is put into the team filter, and GetTeamCount
                // must then find a team with that id.
                if(FenraNia.CheckNumber.IsInt64(ToId) == false || FenraNia.Team.GetTeamCount(" AND [Id]=" + ToId) == 0)
                {
                    strMessage = Global.CompriseMessage(
                        _stringLocalizer["Could not identify target team."],
                        "",
                        ""
                        );
                    Global.WriteDebug("Could not identify target team.");
                }
                else if(Regex.IsMatch(ManagerId, @"^\[(\d{1,16})\]$") == false)
                {
                    strMessage = Global.CompriseMessage(
                        _stringLocalizer["There is not any manager in this plan."],
                        "",
                        ""
                        );
                    Global.WriteDebug("There is not any manager in this plan.");
                }
                else if (FenraNia.Plan.IsJoinTogetherPlanLimited(Global.strLoginUserId, ToId))
                {
                    strMessage = Global.CompriseMessage(
                        _stringLocalizer["There are too many plans, please delete other plans before create new one, or contact your supervisor for assistance."],
                        "",
                        ""
                        );
                    Global.WriteDebug("There are too many plans, please delete other plans before create new one, or contact your supervisor for assistance.");
                }
                else
                {
                    TextChecker textChecker = new TextChecker();
                    Global.WriteDebug("Starting to check text");
                    // The name is limited to Ticket.intDefaultSubjectLength and the content to
                    // 1024. The content check passes true as its second argument, unlike the name
                    // check.
                    string strChkName = textChecker.CheckText(strName, false, FenraNia.Ticket.intDefaultSubjectLength, "");
                    string strChkPlanContent = textChecker.CheckText(strPlanContent, true, 1024, "");
                    Global.WriteDebug("Added base checks");
                    string strParticipatorId = string.IsNullOrEmpty(ParticipatorId) ? "" : ParticipatorId;
                    // ProcessMemberField is called with isRemoveBrackets false, so ids keep the
                    // "[id]" form that the regex below expects.
                    strParticipatorId = OfficialDocument.ProcessMemberField(strParticipatorId, isRemoveBrackets: false);
                    string strManagerId = string.IsNullOrEmpty(ManagerId) ? "" : ManagerId;
                    strManagerId = OfficialDocument.ProcessMemberField(strManagerId, isRemoveBrackets: false);

                    Global.WriteDebug("Got manager or participator");

                    //*** new plan matched by user id ***
                    string strReceiverName = "";
                    // If the processed manager is still a single bracketed id and CheckUserJoined
                    // reports false, the manager's name is looked up. ParentId strips the bracket
                    // pair to get the bare id. A non-empty name stops the post below with a
                    // message.
                    if (Regex.IsMatch(strManagerId, @"^\[(\d{1,16})\]$"))
                    {
                        if (!FenraNia.User.CheckUserJoined(Convert.ToInt64(new ReplaceableIn().ParentId(false, strManagerId, new char[] { '[', ']' })), true))
                        {
                            strReceiverName = FenraNia.User.GetUserName(new ReplaceableIn().ParentId(false, strManagerId, new char[] { '[', ']' }), Global.strLoginLanguageId);
                        }
                    }

                    if(strReceiverName != "")
                    {
                        strMessage = Global.CompriseMessage(
                            _stringLocalizer["This user has not joined in this team."],
                            "",
                            ""
                        );

                        Global.WriteDebug("This user has not joined in this team");

                        return;
                    }

                    string strInputDate = Request.Form["inputDate"].ToString();
                    // A missing inputDate falls back to the current date and time as the workflow
                    // start.
                    if (strInputDate == null || strInputDate == "") strInputDate = Global.GetSmallDateTimeString(DateTime.Now);

                    // strPlanContent is replaced by the workflow built from the example text and
                    // the start date. strChkPlanContent still holds the checked original text,
                    // which the attachment test below uses.
                    strPlanContent = Common.MakeWorkflowFromExample(strPlanContent, strInputDate);

                    strTempGuid = Global.RegMatch(Request.Form["tempGuid"].ToString(), @"\W");
                    if (strTempGuid == null || strTempGuid == "")
                        strTempGuid = Global.Encrypt(Global.RegMatch(FenraNia.Common.GetGuid(), @"\W"), "site");

                    string strPath = Global.strFileUploadPath + strTempGuid;

                    if (Directory.Exists(FenraNia.Code.Global.RootPath + "/" + strPath) == false)
                        Directory.CreateDirectory(FenraNia.Code.Global.RootPath + "/" + strPath);

                    if (Directory.Exists(FenraNia.Code.Global.RootPath + "/" + Global.strExportPath) == false)
                        Directory.CreateDirectory(FenraNia.Code.Global.RootPath + "/" + Global.strExportPath);

                    string strRootPath = Global.strAppPath;

                    string[] strFilePaths = System.IO.Directory.GetFiles(strRootPath + Global.strFileUploadPath + strTempGuid, "*.*");
                    foreach (string strFilePath in strFilePaths)
                    {
                        string strFileName = strFilePath.Substring(strRootPath.Length + strPath.Length + 1, strFilePath.Length - strRootPath.Length - strPath.Length - 1);
                        if (strChkPlanContent.Contains("![网上办公文档附件](/upload/attachment/" + strTempGuid + "/" + strFileName + ")"))
                        {
                            System.IO.File.Move(strRootPath + Global.strFileUploadPath + strTempGuid + "/" + strFileName, strRootPath + Global.strExportPath + strFileName);
                        }
                    }

                    // The array order is: raw name, checked name, expanded content, checked
                    // content, export folder. GetPlanParameters receives it by ref and may replace
                    // entries. AddPlan then reads the entries as name, content, checked name,
                    // checked content and export folder.
                    string[] array = { strName, strChkName, strPlanContent, strChkPlanContent, strRootPath + Global.strExportPath };

                    // New plans are always saved with status and percent 0, whatever was posted.
                    strStatus = "0";
                    strCompletedPercent = "0";

                    FenraNia.Plan.GetPlanParameters(ref array, null, Global.strLoginLanguageId, Global.strLoginUserId, ToId, strParticipatorId, strManagerId, "0", "0", "0", "", "");

                    Global.WriteDebug("Plan parameters generated");

                    List<FenraNia.Attachment> attachments = await Common.SaveAttachmentsFromFormAsync(Request.Form.Files, strTempGuid);

                    Global.WriteDebug("Got attachments");

                    long intPlanId = FenraNia.Plan.AddPlan(array[0], array[2], array[1], array[3], array[4], Convert.ToInt32(strStatus), Convert.ToInt32(strCompletedPercent), ToId, attachments);

                    Global.WriteDebug("Plan added to DB");

                    // The temp upload folder is cleaned only after the plan has been added.
                    Global.CleanTempFiles(strPath, "", "");
                    strMessage = Global.CompriseMessage(
                        _stringLocalizer["Add new plan successfully."],
                        "",
                        ""
                        );

                    Global.WriteDebug("Complete plan creation");
                }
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
    }
}
