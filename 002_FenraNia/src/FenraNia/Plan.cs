using System.Data;
using System.Xml;
using FenraNia.Code;
using Microsoft.Extensions.Localization;

namespace FenraNia
{
    /// <summary>
    /// Plans (Type 0) of a team, their workflow, progress log and attachments. A plan's workflow is XML
    /// (Common.MakeWorkflowFromExample) that also carries its name, creator, department, participators and manager.
    /// A condition is SQL that starts with "AND" on the plan table P (or the log table U).
    /// </summary>
    public static class Plan
    {
        public enum enumPlanStatus { NotStarted, InProgress, Completed, Created, Rejected }

        public enum enumPlanProgress { par0 = 0, par50 = 50, par100 = 100 }

        public static long GetPlanCount(string strCondition)
        {
            return Convert.ToInt64(SqlDb.Scalar("SELECT COUNT(*) FROM plans P WHERE 1=1 " + strCondition));
        }

        /// <summary>One page of plans (strOrderBy "" gives the newest first); a size of 0 gives them all.</summary>
        public static DataTable GetPlanList(string strOrderBy, string strLanguageId, long intPage, int intPageSize, string strCondition)
        {
            return SqlDb.Query("SELECT P.* FROM plans P WHERE 1=1 " + strCondition + " ORDER BY " + (strOrderBy == "" ? "P.CreateTime DESC, P.Id DESC" : strOrderBy) + Limit(intPage, intPageSize));
        }

        public static DataTable GetPlanLogList(string strOrderBy, string strLanguageId, long CurrentPage, int PageSize, string Condition)
        {
            return SqlDb.Query("SELECT U.*, S.Name AS UserName FROM plan_logs U LEFT JOIN users S ON S.UserId = U.UserId WHERE 1=1 " + Condition + " ORDER BY " + (strOrderBy == "" ? "U.CreateTime DESC, U.Id DESC" : strOrderBy) + Limit(CurrentPage, PageSize));
        }

        static string Limit(long intPage, int intPageSize)
        {
            return intPageSize > 0 ? " LIMIT " + intPageSize + " OFFSET " + (Math.Max(intPage, 1) - 1) * intPageSize : "";
        }

        public static DataRow GetPlan(long intPlanId)
        {
            DataTable dtbPlan = SqlDb.Query("SELECT P.*, T.Name AS TeamName, T.OwnerId FROM plans P LEFT JOIN Team T ON T.Id = P.TeamId WHERE P.Id = @0", intPlanId);
            return dtbPlan.Rows.Count > 0 ? dtbPlan.Rows[0] : throw new KeyNotFoundException("No plan " + intPlanId);
        }

        public static string GetPlanWorkflow(long intPlanId) => Convert.ToString(GetPlan(intPlanId)["Workflow"]);
        public static int GetPlanCompletedPercent(long intPlanId) => Convert.ToInt32(GetPlan(intPlanId)["CompletedPercent"]);
        public static long GetPlanDeptId(long intPlanId) => Convert.ToInt64(GetPlan(intPlanId)["DeptId"]);
        public static string GetPlanCreatorId(long intPlanId) => Convert.ToString(GetPlan(intPlanId)["CreatorId"]);
        public static DateTime GetPlanCreateTime(long intPlanId) => Convert.ToDateTime(GetPlan(intPlanId)["CreateTime"]);

        public static string GetStatus(XmlDocument xmlPlan, int intStatus)
        {
            return xmlPlan.SelectSingleNode("/Plan/Status/Item[Value='" + intStatus + "']/EnglishText")?.InnerText ?? "";
        }

        public static string GetProgressText(XmlDocument xmlPlan)
        {
            return xmlPlan.SelectSingleNode("/Plan/ProgressText").InnerText;
        }

        public static XmlNodeList GetProgressList(XmlDocument xmlPlan)
        {
            return xmlPlan.SelectNodes("/Plan/Progress/Item");
        }

        static XmlDocument LoadWorkflow(string strWorkflow)
        {
            XmlDocument xmlWorkflow = new XmlDocument();
            xmlWorkflow.LoadXml(strWorkflow);
            return xmlWorkflow;
        }

        public static string GetPlanWorkflowName(string strWorkflow)
        {
            return Xml.GetNodeText(LoadWorkflow(strWorkflow).DocumentElement, "Name");
        }

        /// <summary>
        /// intStatus: the number of done steps, -1 when the workflow has no steps; stepList: the current step and
        /// the next one, empty when all are done.
        /// </summary>
        public static void GetCurrentStep(string strWorkflow, out int intStatus, out List<XmlNode> stepList)
        {
            List<XmlNode> steps = LoadWorkflow(strWorkflow).SelectNodes("/Workflow/Step").Cast<XmlNode>().ToList();
            stepList = steps.Where(step => Xml.GetNodeText(step, "Status") != "1").Take(2).ToList();
            intStatus = steps.Count == 0 ? -1 : steps.Count(step => Xml.GetNodeText(step, "Status") == "1");
        }

        /// <summary>The steps, "|" between them, each as Number`Step`WorkflowProgress`StartTime`LimitTime`CompleteTime`Postponements`ManagerUserId`Status.</summary>
        public static string GetWorkflowList(string strWorkflow, string strLanguageId)
        {
            return string.Join("|", LoadWorkflow(strWorkflow).SelectNodes("/Workflow/Step").Cast<XmlNode>().Select(step => string.Join("`", Common.StepFields.Select(name => Xml.GetNodeText(step, name)))));
        }

        /// <summary>The plan's name, completion, department, creator and create date, as the plan pages head them.</summary>
        public static (string, string, string, string, string) GetPlanHeader(long intPlanId, IStringLocalizer localizer)
        {
            DataRow plan = GetPlan(intPlanId);
            return (GetPlanWorkflowName(Convert.ToString(plan["Workflow"])),
                GetProgressText(Global.xmlPlan) + ": " + Convert.ToInt32(plan["CompletedPercent"]) + "%",
                localizer["Department"] + ": " + Dept.GetDeptName(Convert.ToInt64(plan["DeptId"]), Global.strLoginLanguageId),
                localizer["Creator"] + ": " + User.GetUserName(Convert.ToString(plan["CreatorId"]), Global.strLoginLanguageId),
                localizer["Create Date"] + ": " + Global.GetShortDateString(Convert.ToDateTime(plan["CreateTime"])));
        }

        /// <summary>Whether the creator has as many open plans in the team as the plan settings allow.</summary>
        public static bool IsJoinTogetherPlanLimited(string strUserId, string strTeamId)
        {
            long intPlans = Convert.ToInt64(SqlDb.Scalar("SELECT COUNT(*) FROM plans WHERE Type = 0 AND Status IN (@0, @1) AND CreatorId = @2 AND TeamId = @3", (int)enumPlanStatus.NotStarted, (int)enumPlanStatus.InProgress, strUserId, Convert.ToInt64(strTeamId)));
            return intPlans >= Convert.ToInt64(Global.xmlPlan.SelectSingleNode("/Plan/PlanLimit").InnerText);
        }

        /// <summary>
        /// Writes the plan's name (array[1]), creator, department, team, participators and manager and the given
        /// values into its workflow (xmlWorkflow, or the XML in array[2]), which array[2] then holds.
        /// </summary>
        public static void GetPlanParameters(ref string[] array, XmlDocument xmlWorkflow, string strLanguageId, string strUserId, string strTeamId, string strParticipator, string strManager, string strStatus, string strPercent, string strProgress, string strLimitTime, string strCheckTime)
        {
            xmlWorkflow ??= LoadWorkflow(array[2]);
            string strDeptId = Convert.ToString(SqlDb.Scalar("SELECT DepartmentId FROM users WHERE UserId = @0", strUserId));
            SetWorkflowFields(xmlWorkflow, ("Name", array[1]), ("CreatorId", strUserId), ("DeptId", strDeptId), ("TeamId", strTeamId), ("Participator", strParticipator), ("Manager", strManager),
                ("Status", strStatus), ("CompletedPercent", strPercent), ("Progress", strProgress), ("LimitTime", strLimitTime), ("CheckTime", strCheckTime));
            array[2] = xmlWorkflow.OuterXml;
        }

        /// <summary>Sets the plan-wide fields of a workflow; the manager is also the manager of each step.</summary>
        static void SetWorkflowFields(XmlDocument xmlWorkflow, params (string, string)[] fields)
        {
            foreach ((string strName, string strValue) in fields)
            {
                XmlNode node = xmlWorkflow.DocumentElement.SelectSingleNode(strName) ?? xmlWorkflow.DocumentElement.PrependChild(xmlWorkflow.CreateElement(strName));
                node.InnerText = strValue;
                if (strName == "Manager")
                    foreach (XmlNode step in xmlWorkflow.SelectNodes("/Workflow/Step/ManagerUserId"))
                        step.InnerText = strValue.Trim('[', ']');
            }
        }

        /// <summary>Moves the saved files into the attachment folder strAttachmentId (a new one for ""), whose id it gives.</summary>
        public static string KeepAttachments(List<Attachment> attachments, string strAttachmentId)
        {
            if (attachments.Count == 0)
                return strAttachmentId;
            if (strAttachmentId == "")
                strAttachmentId = Global.RegMatch(Common.GetGuid(), @"\W");
            string strFolder = Global.RootPath + "/" + Global.strFileUploadPath + strAttachmentId;
            Directory.CreateDirectory(strFolder);
            foreach (Attachment attachment in attachments)
                File.Move(Global.RootPath + "/" + Global.strFileUploadPath + attachment.strAttachmentId + "/" + attachment.strFileName, strFolder + "/" + attachment.strFileName, true);
            return strAttachmentId;
        }

        /// <summary>Stores a plan of the team with its workflow (from GetPlanParameters) and files; gives its id.</summary>
        public static long AddPlan(string strName, string strWorkflow, string strChkName, string strChkContent, string strExportPath, int intStatus, int intPercent, string strTeamId, List<Attachment> attachments)
        {
            XmlElement workflow = LoadWorkflow(strWorkflow).DocumentElement;
            return Convert.ToInt64(SqlDb.Scalar("INSERT INTO plans (Name, PlanContent, Workflow, Type, Status, CompletedPercent, Progress, CreatorId, DeptId, Participator, Manager, TeamId, Attachment, CreateTime) VALUES (@0, @1, @2, 0, @3, @4, '0', @5, @6, @7, @8, @9, @10, NOW()); SELECT LAST_INSERT_ID()",
                strChkName, strChkContent, strWorkflow, intStatus, intPercent, Xml.GetNodeText(workflow, "CreatorId"), Xml.GetNodeText(workflow, "DeptId"), Xml.GetNodeText(workflow, "Participator"), Xml.GetNodeText(workflow, "Manager"), Convert.ToInt64(strTeamId), KeepAttachments(attachments, "")));
        }

        public static void UpdatePlan(long intPlanId, string strName, string strTeamId, string strParticipator, string strManager, int intStatus, int intPercent, string strContent, List<Attachment> attachments)
        {
            DataRow plan = GetPlan(intPlanId);
            XmlDocument xmlWorkflow = LoadWorkflow(Convert.ToString(plan["Workflow"]));
            SetWorkflowFields(xmlWorkflow, ("Name", strName), ("TeamId", strTeamId), ("Participator", strParticipator), ("Manager", strManager));
            SqlDb.Execute("UPDATE plans SET Name = @1, TeamId = @2, Participator = @3, Manager = @4, Status = @5, CompletedPercent = @6, PlanContent = @7, Workflow = @8, Attachment = @9 WHERE Id = @0",
                intPlanId, strName, Convert.ToInt64(strTeamId), strParticipator, strManager, intStatus, intPercent, strContent, xmlWorkflow.OuterXml, KeepAttachments(attachments, Convert.ToString(plan["Attachment"])));
        }

        /// <summary>Logs progress strProgress: the steps it reaches are done, and a plan not started is in progress.</summary>
        public static Task AddLogAsync(string strPlanId, string strLastProgress, string rbProgress, string content, List<Attachment> attachments)
        {
            long intPlanId = Convert.ToInt64(strPlanId);
            XmlDocument xmlWorkflow = LoadWorkflow(GetPlanWorkflow(intPlanId));
            foreach (XmlNode step in xmlWorkflow.SelectNodes("/Workflow/Step[Status!='1']"))
                if (Convert.ToInt32(Xml.GetNodeText(step, "WorkflowProgress")) <= Convert.ToInt32(rbProgress))
                {
                    step["Status"].InnerText = "1";
                    step["CompleteTime"].InnerText = Global.GetShortDateString(DateTime.Now);
                }
            SqlDb.Execute("INSERT INTO plan_logs (PlanId, UserId, LastProgress, Progress, Content, Attachment, CreateTime) VALUES (@0, @1, @2, @3, @4, @5, NOW())",
                intPlanId, Global.strLoginUserId, strLastProgress, rbProgress, content, KeepAttachments(attachments, ""));
            SqlDb.Execute("UPDATE plans SET Workflow = @1, CompletedPercent = @2, Progress = @2, Status = CASE WHEN Status = @3 THEN @4 ELSE Status END WHERE Id = @0",
                intPlanId, xmlWorkflow.OuterXml, Convert.ToInt32(rbProgress), (int)enumPlanStatus.NotStarted, (int)enumPlanStatus.InProgress);
            return Task.CompletedTask;
        }

        /// <summary>Whether the plan is for a major version: its name carries a version such as 2.0.</summary>
        public static bool CheckIsMajorVersion(string strPlanId)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(Convert.ToString(GetPlan(Convert.ToInt64(strPlanId))["Name"]), @"\b\d+\.0\b");
        }

        /// <summary>Mails the plan's people the congratulation at 50% of a major version.</summary>
        public static Task MajorProgressCongratulationAsync(long intPlanId)
        {
            MailPlanPeople(intPlanId, Global.strLoginUserId, "MajorProgressCongratulation");
            return Task.CompletedTask;
        }

        /// <summary>Internal mail of template strTemplate (plan settings; {0} the plan's name) from the user to the plan's other people.</summary>
        static void MailPlanPeople(long intPlanId, string strUserId, string strTemplate)
        {
            DataRow plan = GetPlan(intPlanId);
            XmlNode template = Global.xmlPlan.SelectSingleNode("/Plan/Mail/" + strTemplate);
            string strName = System.Net.WebUtility.HtmlEncode(Convert.ToString(plan["Name"]));
            IEnumerable<string> toIds = OfficialDocument.ProcessMemberField("[" + plan["CreatorId"] + "]" + plan["Participator"] + plan["Manager"], isRemoveBrackets: true).Split(',').Where(strId => strId != strUserId);
            new Brasator.FenraNia.Office.EmailManager().Insert("", Convert.ToInt64(strUserId), string.Join(",", toIds), string.Format(Xml.GetNodeText(template, "Subject"), plan["Name"]), string.Format(Xml.GetNodeText(template, "Content"), strName), "", 0);
        }

        /// <summary>Completes the plan and mails its people the template okMailTemplate.</summary>
        public static Task ProcessSetCompleteAsync(string strPlanId, string strUserId, string okMailTemplate, bool isPost)
        {
            SqlDb.Execute("UPDATE plans SET Status = @1, CompletedPercent = 100, CheckTime = NOW() WHERE Id = @0", Convert.ToInt64(strPlanId), (int)enumPlanStatus.Completed);
            MailPlanPeople(Convert.ToInt64(strPlanId), strUserId, okMailTemplate);
            return Task.CompletedTask;
        }

        /// <summary>The names of the users in a member field ("[1][2]"), comma-separated.</summary>
        public static string GetMemberNames(string strMembers)
        {
            return User.GetUserNames(OfficialDocument.ProcessMemberField(strMembers, isRemoveBrackets: true));
        }

        public static DataTable GetPlanFiles(long intPlanId)
        {
            return SqlDb.Query("SELECT F.Id, F.FileName, F.CreateTime, S.Name AS UserName FROM plan_files F LEFT JOIN users S ON S.UserId = F.UserId WHERE F.PlanId = @0 ORDER BY F.Id", intPlanId);
        }

        public static long AddPlanFile(long intPlanId, string strFileName, string strUserId)
        {
            return Convert.ToInt64(SqlDb.Scalar("INSERT INTO plan_files (PlanId, FileName, UserId, CreateTime) VALUES (@0, @1, @2, NOW()); SELECT LAST_INSERT_ID()", intPlanId, strFileName, strUserId));
        }

        /// <summary>The comments on a plan that reply to none (their replies have ParentGuid = the comment's Guid).</summary>
        public static DataTable GetComments(long intPlanId)
        {
            return SqlDb.Query("SELECT C.Id, C.Guid, C.UserId, S.Name AS UserName, C.Content, C.Attachment, C.AddTime FROM Plan_Comment C LEFT JOIN users S ON S.UserId = C.UserId WHERE C.PlanId = @0 AND C.ParentGuid = '' ORDER BY C.AddTime, C.Id", intPlanId);
        }

        /// <summary>The author of comment strGuid, "" when there is none.</summary>
        public static string GetCommentUserName(string strGuid)
        {
            return Convert.ToString(SqlDb.Scalar("SELECT S.Name FROM Plan_Comment C JOIN users S ON S.UserId = C.UserId WHERE C.Guid = @0", strGuid));
        }

        /// <summary>Stores a comment (a reply to comment strParentGuid unless it is ""), strAttachment the names of its files ("|" between them); gives its id.</summary>
        public static long AddComment(long intPlanId, string strParentGuid, string strUserId, string strContent, string strAttachment)
        {
            return Convert.ToInt64(SqlDb.Scalar("INSERT INTO Plan_Comment (PlanId, Guid, ParentGuid, UserId, Content, Attachment, AddTime) VALUES (@0, @1, @2, @3, @4, @5, NOW()); SELECT LAST_INSERT_ID()", intPlanId, Global.RegMatch(Common.GetGuid(), @"\W"), strParentGuid, strUserId, strContent, strAttachment));
        }

        /// <summary>Deletes the plan with its log, comments and files.</summary>
        public static void DeletePlan(long intPlanId)
        {
            SqlDb.Execute("DELETE FROM plan_logs WHERE PlanId = @0; DELETE FROM Plan_Comment WHERE PlanId = @0; DELETE FROM plan_files WHERE PlanId = @0; DELETE FROM plans WHERE Id = @0", intPlanId);
            if (Directory.Exists(Global.RootPath + "/Attachments/Plan/" + intPlanId))
                Directory.Delete(Global.RootPath + "/Attachments/Plan/" + intPlanId, true);
        }
    }
}
