/*
 * Lists, one page at a time, the active plans the signed-in user takes part in, and supplies the
 * row helpers the view uses to render them. OnGet builds one SQL filter fragment, uses it to count
 * and fetch the page, and builds the pager from the count. The helpers turn stored columns (status
 * codes, percent steps, workflow data, bracketed id lists) into display text, image tags or links.
 * A helper that fails writes a localized message into the shared strMessage and still returns its
 * fallback value, so one bad row does not stop the page from rendering.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;

namespace FenraNia.Pages.office.plan
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        long _currentPage;

        /// <summary>
        /// Bound from "pager" on GET and POST. Values below 1, including a missing value, are
        /// stored as 1.
        /// </summary>
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage
        {
            get
            { 
                return _currentPage; 
            }
            set
            {
                if (value > 0)
                    _currentPage = value;
                else
                    _currentPage = 1;
            }
        }
        public long TotalItems;
        /// <summary>
        /// Rounds up. With TotalItems 45 and PageSize 20 the result is 2 + 1 = 3 pages. A PageSize
        /// below 1 returns 0.
        /// </summary>
        public long TotalPages
        {
            get
            {
                if (PageSize < 1) return 0;

                if (TotalItems % PageSize == 0)
                    return TotalItems / PageSize;
                else
                    return TotalItems / PageSize + 1;
            }
        }
        public int PageSize = Global.intDefaultPageSize;
        public string strPager;
        public DataTable dtbPlan = new DataTable();

        public string strMessage;
        public void OnGet()
        {
            strMessage = "";

            try
            {
                Global.WriteDebug("Query Plan Page");

                // Only Type=0 plans whose status is NotStarted or InProgress qualify. The user
                // must be the creator, or appear as "[id]" in Participator. Otherwise the user
                // must both own the plan's team and appear in Manager; owning the team alone is
                // not enough.
                string strCondition = "AND P.[Type]=0 AND P.[Status] IN (" + ((int)FenraNia.Plan.enumPlanStatus.NotStarted).ToString() + "," + ((int)FenraNia.Plan.enumPlanStatus.InProgress).ToString() + ") AND ((P.[CreatorId]=N'" + Global.strLoginUserId + "' OR P.[Participator] LIKE N'%[" + Global.strLoginUserId + "]%') OR (P.[TeamId] IN (SELECT [Id] FROM [Team] WHERE [OwnerId]=N'" + Global.strLoginUserId + "') AND P.[Manager] LIKE N'%[" + Global.strLoginUserId + "]%'))";
                TotalItems = FenraNia.Plan.GetPlanCount(strCondition);

                dtbPlan = FenraNia.Plan.GetPlanList("", Global.strLoginLanguageId, CurrentPage, PageSize, strCondition);

                strPager = Global.MakePagination("office/plan/index", (int)CurrentPage, PageSize, 50, TotalItems, "", "35", "", -1);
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
        /// Maps a 0 to 10 scale to the matching tenth image: 3 gives 30.gif and 10 gives 100.gif.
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
        /// Starts from the unknown image, so any failure returns it, including a non-numeric id. A
        /// status of -1 also keeps it. Otherwise the first current step's English name is shown,
        /// followed by tinyToImage when more than one step is current. An empty step list throws on
        /// stepList[0], so the catch runs and the unknown image is returned.
        /// </summary>
        public string GetBar(string strPlanId)
        {
            string strBar = Global.unknownImage;

            try
            {
                string strPlanWorkflow = FenraNia.Plan.GetPlanWorkflow(Convert.ToInt64(strPlanId));

                int intStatus;
                System.Collections.Generic.List<System.Xml.XmlNode> stepList = new System.Collections.Generic.List<System.Xml.XmlNode>();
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
        /// Defaults to the log page. The edit page is offered only when two things hold. First, the
        /// login id occurs in the manager text, checked with a plain substring test. Second, the
        /// user is either the creator or has joined the team.
        /// </summary>
        public string GetAction(string teamId, string creator, string manager)
        {
            string strURL = "/office/plan/log" + Global.emptyQuery;

            if (manager.Contains(Global.strLoginUserId) == true)
            {
                if (Global.strLoginUserId.Equals(creator) == true || FenraNia.Team.CheckUserJoined(Convert.ToInt64(teamId), false) == true)
                    strURL = "/office/plan/edit" + Global.emptyQuery;
            }

            return strURL;
        }

        /// <summary>
        /// GetWorkflowList returns steps separated by "|". Each step has nine fields separated by a
        /// backtick: number, step, progress, start, limit, complete, postponements, manager id and
        /// status. A limit of "noLimit" is blanked, and the manager id is replaced by the user's
        /// English name. The table is passed to GetWorkflowStep as a horizontal block. A step with
        /// fewer than nine fields throws, and the unknown image is returned.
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

                    // intRows starts at 1 and the test is < 8, so steps 1 to 7 become rows and the
                    // loop stops at the eighth.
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
                        // The DataRow converts the string to the Int32 column type; non-numeric
                        // text throws here.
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
        /// Ids are stored as "[3][7]". Removing "]" gives "[3[7", and splitting on "[" gives "",
        /// "3" and "7". The empty entry is skipped, so the result is the two department names
        /// joined by ", ". Null or empty input returns an empty string. A non-numeric id throws in
        /// Convert.ToInt64, and the names gathered so far are returned.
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
        /// For "[12][34]", replacing "][" with "|" and dropping "]" gives "[12|34". Splitting on
        /// "|" and stripping "[" yields "12" and "34". The names are joined by ", " and prefixed
        /// with strTitle and ": ", so empty input still returns the title followed by ": ". On an
        /// exception, the names gathered so far are returned without the title.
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
