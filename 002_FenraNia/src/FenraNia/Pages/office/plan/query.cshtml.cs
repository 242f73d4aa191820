/*
 * Searches the user's plans by keyword and creation date on POST, and renders them with the same
 * row helpers as the plan list. OnPost first validates any entered dates and shows the rejected
 * value HTML-encoded. It then builds one SQL filter from the keyword, the date window and the
 * user's role as creator or participant. It counts matches with that filter and fetches the full
 * result for the view. The helpers convert status codes, percent steps, workflow data and
 * bracketed id lists into display text. They record failures in the shared strMessage while
 * returning a fallback.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;

namespace FenraNia.Pages.office.plan
{
    [Authorize, ValidateAntiForgeryToken]
    public class queryModel : PageModel
    {
        private readonly IStringLocalizer<queryModel> _stringLocalizer;
        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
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
        string _beginDate;

        /// <summary>
        /// Bound under the form names beginDate and endDate. The same names are read again from
        /// Request.Form once validation passes.
        /// </summary>
        [BindProperty(Name = "beginDate")]
        public string strBeginDate
        {
            get
            {
                return _beginDate;
            }
            set
            {
                _beginDate = value;
            }
        }
        string _endDate;

        [BindProperty(Name = "endDate")]
        public string strEndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                _endDate = value;
            }
        }

        public bool isPost;
        public long TotalItems;
        public DataTable dtbPlan = new DataTable();
        public string strMessage;

        public void OnGet()
        {
        }

        public void OnPost()
        {
            isPost = true;
            strMessage = "";
            try
            {
                // Empty dates are allowed and get defaults later. Only non-empty text that
                // IsDateTime rejects stops the search.
                if (!string.IsNullOrEmpty(strBeginDate) && FenraNia.CheckString.IsDateTime(strBeginDate) == false)
                {
                    strMessage = Global.CompriseMessage(
                        _stringLocalizer["Please enter begin date."],
                        _stringLocalizer["Format: YYYY-MM-DD"],
                        "<span class='w3-text-red'>" + System.Net.WebUtility.HtmlEncode(strBeginDate) + "</span>"
                    );
                }
                else if (!string.IsNullOrEmpty(strEndDate) && FenraNia.CheckString.IsDateTime(strEndDate) == false)
                {
                    strMessage = Global.CompriseMessage(
                        _stringLocalizer["Please enter end date (default: today)."],
                        _stringLocalizer["Format: YYYY-MM-DD"],
                        "<span class='w3-text-red'>" + System.Net.WebUtility.HtmlEncode(strEndDate) + "</span>"
                    );
                }
                else
                {
                    string strQueryUserId = Global.strLoginUserId;

                    // The columns are set up before the query. The table returned by GetPlanList
                    // replaces this one.
                    dtbPlan.Columns.Add("Id");
                    dtbPlan.Columns.Add("Name");
                    dtbPlan.Columns.Add("CreatorId");
                    dtbPlan.Columns.Add("DeptId");
                    dtbPlan.Columns.Add("Participator");
                    dtbPlan.Columns.Add("Manager");
                    dtbPlan.Columns.Add("Workflow");
                    dtbPlan.Columns.Add("Status", Type.GetType("System.Int32"));
                    dtbPlan.Columns.Add("CompletedPercent", Type.GetType("System.Int32"));
                    dtbPlan.Columns.Add("Progress");
                    dtbPlan.Columns.Add("CreateTime");
                    dtbPlan.Columns.Add("LimitTime");
                    dtbPlan.Columns.Add("CheckTime");
                    dtbPlan.Columns.Add("TeamId");

                    TextChecker textChecker = new TextChecker();

                    // The name and the content patterns both come from the same "query" field, so
                    // one keyword is matched against either column. Empty text gives "%%", which
                    // matches everything.
                    strName = "%%";
                    if (textChecker.CheckText(Request.Form["query"].ToString(), false, 64, null) != "")
                        strName = "%" + textChecker.CheckText(Request.Form["query"].ToString(), false, 64, null) + "%";
                    strPlanContent = "%%";
                    if (textChecker.CheckText(Request.Form["query"].ToString(), false, 64, null) != "")
                        strPlanContent = "%" + textChecker.CheckText(Request.Form["query"].ToString(), false, 64, null) + "%";
                    strBeginDate = Request.Form["beginDate"].ToString();
                    strEndDate = Request.Form["endDate"].ToString();

                    const string FIRSTDATE = "1976-06-06";
                    const string LASTDATE = "2999-12-31";
                    string endDate = Global.GetSmallDateTimeString(DateTime.Now);
                    string beginDate = endDate;

                    // The end defaults to now and the begin to the same value. A numeric login id
                    // with no begin date widens the begin to FIRSTDATE.
                    if (strBeginDate == "")
                        beginDate = (FenraNia.CheckNumber.IsInt64(strQueryUserId) == true) ? FIRSTDATE : beginDate;
                    else
                        beginDate = strBeginDate;

                    // A given end date is moved to 23:59:59 of that day, so plans created at any
                    // time on that day still match.
                    if (strEndDate != "")
                        endDate = Global.GetShortDateString(Convert.ToDateTime(strEndDate)) + " 23:59:59";

                    // A non-numeric login id pushes the end to LASTDATE, overriding any end date
                    // that was entered.
                    if (FenraNia.CheckNumber.IsInt64(strQueryUserId) == false)
                        endDate = LASTDATE;

                    // Single quotes in each value are doubled before the value goes inside a
                    // quoted literal. The name and content tests are ORed, while the two date
                    // bounds are ANDed.
                    string strCondition = " AND ([Name] LIKE N'" + strName.Replace("'", "''") + "' OR [PlanContent] LIKE N'" + strPlanContent.Replace("'", "''") + "') AND [CreateTime]>='" + beginDate.Replace("'", "''") + "' AND [CreateTime]<='" + endDate.Replace("'", "''") + "'";
                    // A numeric user sees plans they created. They also see plans that list them
                    // as "[id]" in Participator, as long as the status is neither Created nor
                    // Rejected.
                    if (FenraNia.CheckNumber.IsInt64(strQueryUserId))
                        strCondition = strCondition + " AND ([CreatorId]=N'" + strQueryUserId + "' OR ([Participator] LIKE N'%[" + strQueryUserId + "]%' AND (`Status` NOT IN (" + ((int)FenraNia.Plan.enumPlanStatus.Created).ToString() + ", " + ((int)FenraNia.Plan.enumPlanStatus.Rejected).ToString() + "))))";
                    // The unknown user id adds the always-false " AND 0=1", so that user gets no
                    // rows.
                    if (strQueryUserId == Global.strUnknownUserId)
                        strCondition = strCondition + " AND 0=1";

                    TotalItems = FenraNia.Plan.GetPlanCount(strCondition);

                    // Type=0 is appended for the list. The language is the login language for a
                    // numeric user and "en-US" otherwise. Zero is passed for both the page and the
                    // size.
                    if (FenraNia.CheckNumber.IsInt64(strQueryUserId))
                        dtbPlan = FenraNia.Plan.GetPlanList("", Global.strLoginLanguageId, 0, 0, strCondition + " AND `Type`=0");
                    else
                        dtbPlan = FenraNia.Plan.GetPlanList("", "en-US", 0, 0, strCondition + " AND `Type`=0");

                }
            }
            catch (Exception ex)
            {
                // Debug mode adds the exception detail. Otherwise only the generic localized lines
                // are shown.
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

        /// <summary>
        /// Looks up the display text for a status code in the plan XML settings.
        /// </summary>
        public string GetStatus(int status)
        {
            return FenraNia.Plan.GetStatus(Global.xmlPlan, status);
        }

        /// <summary>
        /// Maps a 0 to 10 scale to the matching tenth image: 4 gives 40.gif and 10 gives 100.gif.
        /// Any value outside 0 to 10 returns an empty string.
        /// </summary>
        public string MakePercentImage(int completedPercent)
        {
            switch (completedPercent)
            {
                case 0:
                    return "<img src='/images/plan/0.gif' />";
                case 1:
                    return "<img src='/images/plan/10.gif' />";
                case 2:
                    return "<img src='/images/plan/20.gif' />";
                case 3:
                    return "<img src='/images/plan/30.gif' />";
                case 4:
                    return "<img src='/images/plan/40.gif' />";
                case 5:
                    return "<img src='/images/plan/50.gif' />";
                case 6:
                    return "<img src='/images/plan/60.gif' />";
                case 7:
                    return "<img src='/images/plan/70.gif' />";
                case 8:
                    return "<img src='/images/plan/80.gif' />";
                case 9:
                    return "<img src='/images/plan/90.gif' />";
                case 10:
                    return "<img src='/images/plan/100.gif' />";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Starts from the unknown image, which is returned on any failure, on a status of -1, or
        /// when an empty step list makes stepList[0] throw. Otherwise the first current step's
        /// English name is shown, followed by tinyToImage when more than one step is current.
        /// </summary>
        public string GetBar(string strPlanId)
        {
            string strBar = Global.unknownImage;

            try
            {
                string strPlanWorkflow = FenraNia.Plan.GetPlanWorkflow(Convert.ToInt64(strPlanId));

                int intStatus;
                List<System.Xml.XmlNode> stepList = new List<System.Xml.XmlNode>();
                FenraNia.Plan.GetCurrentStep(strPlanWorkflow, out intStatus, out stepList);

                if (intStatus != -1)
                    strBar = stepList.Count > 1 ? FenraNia.Xml.GetNodeText(stepList[0], "EnglishName") + " " + Global.tinyToImage : FenraNia.Xml.GetNodeText(stepList[0], "EnglishName");
            }
            catch (Exception ex)
            {
                if (Global.blDebug)
                    strMessage = Global.CompriseMessage(
                         _stringLocalizer["Could not load step."],
                         Global.CompriseErrorMessage(ex, FenraNia.Code.Global.RootPath),
                         _stringLocalizer["Please contact system administrator for assistant."]
                         );
                else
                    strMessage = Global.CompriseMessage(
                         _stringLocalizer["Could not load step."],
                         _stringLocalizer["Please contact system administrator for assistant."]
                         );
            }

            return strBar;
        }

        /// <summary>
        /// Both URLs are prefixed with strMainPath. Edit is offered only when the login id occurs
        /// in the manager text and the user is the creator or has joined the team; otherwise the
        /// link goes to the log page.
        /// </summary>
        public string GetAction(string teamId, string creator, string manager)
        {
            string strURL = Global.strMainPath + "office/plan/log" + Global.emptyQuery;

            if (manager.Contains(Global.strLoginUserId) == true)
            {
                if (Global.strLoginUserId.Equals(creator) == true || FenraNia.Team.CheckUserJoined(Convert.ToInt64(teamId), false) == true)
                    strURL = Global.strMainPath + "office/plan/edit" + Global.emptyQuery;
            }

            return strURL;
        }

        /// <summary>
        /// Each "|"-separated step is split on backticks into nine fields that fill one row. A
        /// limit of "noLimit" is blanked and the manager id becomes an English user name. The rows
        /// are drawn as a horizontal block by GetWorkflowStep. A short step throws, and the unknown
        /// image is returned.
        /// </summary>
        public string GetWorkflow(long planId)
        {
            string strWorkflow = Global.unknownImage;

            try
            {
                string strPlanWorkflow = FenraNia.Plan.GetPlanWorkflow(planId);

                DataTable dtbWorkflowStep = new DataTable();

                dtbWorkflowStep.Columns.Add("Number");
                dtbWorkflowStep.Columns.Add("Step");
                dtbWorkflowStep.Columns.Add("WorkflowProgress");
                dtbWorkflowStep.Columns.Add("StartTime");
                dtbWorkflowStep.Columns.Add("LimitTime");
                dtbWorkflowStep.Columns.Add("CompleteTime");
                dtbWorkflowStep.Columns.Add("Postponements");
                dtbWorkflowStep.Columns.Add("Manager");
                dtbWorkflowStep.Columns.Add("Status", Type.GetType("System.Int32"));

                int intRows = 1;

                string strResult = FenraNia.Plan.GetWorkflowList(strPlanWorkflow, "en-US");

                string[] itemArray = strResult.Split(new string[] { "|" }, StringSplitOptions.None);

                foreach (string strItem in itemArray)
                {
                    string[] strSplit;

                    strSplit = strItem.Split(new string[] { "`" }, StringSplitOptions.None);

                    // intRows starts at 1 and the test is < 8, so at most seven steps are kept.
                    if (intRows < 8)
                    {
                        DataRow dtrow = dtbWorkflowStep.NewRow();
                        dtrow["Number"] = strSplit[0];
                        dtrow["Step"] = strSplit[1];
                        dtrow["WorkflowProgress"] = strSplit[2];
                        dtrow["StartTime"] = strSplit[3];
                        dtrow["LimitTime"] = strSplit[4] == "noLimit" ? "" : strSplit[4];
                        dtrow["CompleteTime"] = strSplit[5];
                        dtrow["Postponements"] = strSplit[6];
                        dtrow["Manager"] = FenraNia.User.GetUserName(strSplit[7], "en-US");
                        // The DataRow converts this text to the Int32 column type; non-numeric
                        // text throws.
                        dtrow["Status"] = strSplit[8];

                        dtbWorkflowStep.Rows.Add(dtrow);

                        intRows++;
                    }
                    else
                        break;
                }
                strWorkflow = FenraNia.Common.GetWorkflowStep(Common.enumWorkflowBlock.Horizontal, dtbWorkflowStep, false);
            }
            catch (Exception ex)
            {
                if (Global.blDebug)
                    strMessage = Global.CompriseMessage(
                         _stringLocalizer["Could not load workflow."],
                         Global.CompriseErrorMessage(ex, FenraNia.Code.Global.RootPath),
                         _stringLocalizer["Please contact system administrator for assistant."]
                         );
                else
                    strMessage = Global.CompriseMessage(
                        _stringLocalizer["Could not load workflow."],
                        _stringLocalizer["Please contact system administrator for assistant."]
                        );
            }

            return strWorkflow;
        }

        /// <summary>
        /// "[3][7]" becomes "[3[7" once "]" is removed, then splits on "[" into "", "3" and "7".
        /// The empty entry is skipped, and the two names are joined by ", ". A non-numeric id
        /// throws, and the names gathered so far are returned.
        /// </summary>
        public string GetDeptNames(string deptIds)
        {
            string strNames = "";
            try
            {
                if (deptIds != null && deptIds != "")
                {
                    string[] aryDeptIds = deptIds.Replace("]", "").Split('[');

                    for (int i = 0; i < aryDeptIds.Length; ++i)
                    {
                        if (aryDeptIds[i] != null && aryDeptIds[i] != "")
                        {
                            string strDeptId = aryDeptIds[i];

                            if (strNames == "")
                                strNames = FenraNia.Dept.GetDeptName(Convert.ToInt64(strDeptId), Global.strLoginLanguageId);
                            else
                                strNames = strNames + ", " + FenraNia.Dept.GetDeptName(Convert.ToInt64(strDeptId), Global.strLoginLanguageId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (Global.blDebug)
                    strMessage = Global.CompriseMessage(
                         _stringLocalizer["Could not load department name."],
                         Global.CompriseErrorMessage(ex, FenraNia.Code.Global.RootPath),
                         _stringLocalizer["Please contact system administrator for assistant."]
                         );
                else
                    strMessage = Global.CompriseMessage(
                    _stringLocalizer["Could not load department name."],
                    _stringLocalizer["Please contact system administrator for assistant."]
                    );

            }

            return strNames;
        }

        /// <summary>
        /// "[12][34]" becomes "[12|34" and splits into "[12" and "34". "[" is stripped from each,
        /// and the names are joined by ", ".
        /// </summary>
        public string GetUserNames(string strTitle, string userIds)
        {
            string strNames = "";
            try
            {
                if (userIds != null && userIds != "")
                {
                    string[] aryUserIds = userIds.Replace("][", "|").Replace("]", "").Split('|');

                    for (int i = 0; i < aryUserIds.Length; ++i)
                    {
                        if (aryUserIds[i] != null && aryUserIds[i] != "")
                        {
                            string strUserId = aryUserIds[i].Replace("[", "");

                            if (strNames == "")
                                strNames = FenraNia.User.GetUserName(strUserId, Global.strLoginLanguageId);
                            else
                                strNames = strNames + ", " + FenraNia.User.GetUserName(strUserId, Global.strLoginLanguageId);
                        }
                    }
                }

                // The title prefix is added even when no ids were given, so empty input returns
                // the title followed by ": ". After an exception, the names gathered so far are
                // returned without the title.
                strNames = strTitle + ": " + strNames;
            }
            catch (Exception ex)
            {
                if (Global.blDebug)
                    strMessage = Global.CompriseMessage(
                         _stringLocalizer["Could not load user names."],
                         Global.CompriseErrorMessage(ex, FenraNia.Code.Global.RootPath),
                         _stringLocalizer["Please contact system administrator for assistant."]
                         );
                else
                    strMessage = Global.CompriseMessage(
                        _stringLocalizer["Could not load user names."],
                        _stringLocalizer["Please contact system administrator for assistant."]
                    );
            }

            return strNames;
        }
    }
}
