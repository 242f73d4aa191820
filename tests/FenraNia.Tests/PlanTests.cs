/*
 * These tests drive the plan pages over HTTP as the administrator and the ordinary user, then read
 * the results back from the plans, plan_logs, Plan_Comment and sys_email_inbox tables and through
 * Plan's workflow helpers. Every page post goes through PostMultipart, which first GETs the same
 * address for its antiforgery token and then posts the fields, plus an optional file, as
 * multipart. CreatePlan posts the NewPlan fields as the administrator and returns the newest plan
 * with that name. Log posts a progress entry to a plan's log page. The fixed Content gives every
 * plan the same two-step workflow, so the progress values 20 and 100 line up with its steps.
 */
using System.Text.RegularExpressions;
using FenraNia.Code;
using Xunit;

namespace FenraNia.Tests
{
    [Collection("web")]
    public class PlanTests(WebFactory web)
    {
        /// <summary>
        /// Each numbered line becomes one workflow step with a percentage and a number of days. The
        /// steps "Requirements (20%)" and "Build (100%)" appear on the pages, so logging 20
        /// finishes the first step and logging 100 finishes the plan.
        /// </summary>
        const string Content = "1. Requirements (20%, 5 days)\n2. Build (100%, 10 days)";

        /// <summary>Gets the page, then posts its form with the token, the fields and, when named, a file as multipart.</summary>
        static async Task<string> PostMultipart(HttpClient client, string url, Dictionary<string, string> fields, string strFile = null)
        {
            // The same url is fetched for the token and then posted. A page that reads query
            // values, such as ?id=, therefore gets them on both requests.
            MultipartFormDataContent form = new MultipartFormDataContent { { new StringContent(WebFactory.Token(await client.GetStringAsync(url))), "__RequestVerificationToken" } };
            // Every field is sent, even an empty one, so the page sees blank values rather than
            // missing ones.
            foreach (KeyValuePair<string, string> field in fields)
                form.Add(new StringContent(field.Value), field.Key);
            // The file part is named "files", and its text is "text of " plus the file name. Later
            // assertions compare files on disk with that text.
            if (strFile != null)
                form.Add(new StringContent("text of " + strFile), "files", strFile);
            return await (await client.PostAsync(url, form)).Content.ReadAsStringAsync();
        }

        /// <summary>
        /// The defaults put the plan in team "1" with manager "[2]", the ordinary user's id in
        /// brackets. Status and percentage start at "0", and tempGuid and inputDate are empty.
        /// </summary>
        static Dictionary<string, string> NewPlan(string strName, string strManager = "[2]", string strTeam = "1") => new()
        {
            ["strName"] = strName, ["ToId"] = strTeam, ["ParticipatorId"] = "", ["ManagerId"] = strManager,
            ["strStatus"] = "0", ["strCompletedPercent"] = "0", ["strPlanContent"] = Content, ["tempGuid"] = "", ["inputDate"] = ""
        };

        /// <summary>
        /// MAX(Id) returns the newest plan with this name, so rows left by earlier runs with the
        /// same name do not get in the way.
        /// </summary>
        static long PlanId(string strName) => Convert.ToInt64(SqlDb.Scalar("SELECT MAX(Id) FROM plans WHERE Name = @0", strName));

        /// <summary>The administrator creates a plan of the seeded team (owned by the user) through office/plan/new.</summary>
        async Task<long> CreatePlan(string strName, string strManager = "[2]", string strFile = null)
        {
            // The administrator creates the plan, but with the default manager the ordinary user
            // can also see and edit it.
            string html = await PostMultipart(await web.SignIn("admin", "admin123"), "/office/plan/new", NewPlan(strName, strManager), strFile);
            Assert.Contains("Add new plan successfully.", html);
            return PlanId(strName);
        }

        /// <summary>
        /// The log text is "Logged " plus the progress, for example "Logged 20", which
        /// LogPostAddsTheEntryWithItsFileAndDoesTheStepsItReaches looks for.
        /// </summary>
        static async Task<string> Log(HttpClient client, long id, string strProgress, string strFile = null) =>
            await PostMultipart(client, "/office/plan/log?id=" + id, new() { ["strProgress"] = strProgress, ["strLogContent"] = "Logged " + strProgress, ["tempGuid"] = "" }, strFile);

        [Fact]
        public async Task IndexListsAnOpenPlanToItsTeamOwningManagerWithTheEditLink()
        {
            long id = await CreatePlan("Listed plan");
            // The ordinary user is the plan's manager, so the open list shows the plan with an
            // edit link carrying pager=0, and shows its first step at 20%.
            string html = await (await web.SignIn("user", "user123")).GetStringAsync("/office/plan");
            Assert.Contains("href=\"/office/plan/edit?id=" + id + "&amp;pager=0\">Listed plan</a>", html);
            Assert.Contains("Requirements (20%)", html);
        }

        [Fact]
        public async Task IndexLeavesOutAPlanTheUserNeitherMadeNorJoinsNorManages()
        {
            // Manager "[1]" keeps the ordinary user out of the plan as maker, participant and
            // manager, so only the administrator's list shows it.
            await CreatePlan("Plan of others", "[1]");
            Assert.DoesNotContain("Plan of others", await (await web.SignIn("user", "user123")).GetStringAsync("/office/plan"));
            Assert.Contains("Plan of others", await (await web.SignIn("admin", "admin123")).GetStringAsync("/office/plan"));
        }

        [Fact]
        public async Task QueryFindsAPlanByItsContent()
        {
            await CreatePlan("Searched plan");
            HttpClient admin = await web.SignIn("admin", "admin123");
            // The query text "Searched" appears in the plan's name, and the begin date of today
            // includes the plan just made.
            string html = await (await WebFactory.PostForm(admin, "/office/plan/query", new() { ["query"] = "Searched", ["beginDate"] = DateTime.Now.ToString("yyyy-MM-dd"), ["endDate"] = "" })).Content.ReadAsStringAsync();
            Assert.Contains("Searched plan", html);
        }

        [Fact]
        public async Task QueryRangeKeepsOutPlansMadeAfterItsEnd()
        {
            await CreatePlan("Plan made today");
            HttpClient admin = await web.SignIn("admin", "admin123");
            // An end date of yesterday with no begin date rules out anything made today, so the
            // page reports "0 found".
            string html = await (await WebFactory.PostForm(admin, "/office/plan/query", new() { ["query"] = "made today", ["beginDate"] = "", ["endDate"] = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd") })).Content.ReadAsStringAsync();
            Assert.Contains("0 found", html);
            Assert.DoesNotContain("Plan made today", html);
        }

        [Fact]
        public async Task QueryShowsABeginDateThatIsNoDateAsWritten()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            // A begin date that cannot be read as a date is echoed back HTML-encoded inside a red
            // span, so "&" and "<" come out as entities.
            string html = await (await WebFactory.PostForm(admin, "/office/plan/query", new() { ["query"] = "", ["beginDate"] = "R&D <draft>", ["endDate"] = "" })).Content.ReadAsStringAsync();
            Assert.Contains("<span class='w3-text-red'>R&amp;D &lt;draft&gt;</span>", html);
        }

        [Fact]
        public async Task NewGivesTheExampleContentAndATempId()
        {
            string html = await (await web.SignIn("admin", "admin123")).GetStringAsync("/office/plan/new");
            Assert.Contains("1. Requirements (20%, 5 days)", html);
            // The new-plan page fills tempGuid with exactly 64 word characters.
            Assert.Matches("name=\"tempGuid\" value=\"\\w{64}\"", html);
        }

        [Fact]
        public async Task NewStoresThePlanWithItsPeopleWorkflowAndFile()
        {
            long id = await CreatePlan("Stored plan", strFile: "brief.txt");
            // The CONCAT gives creator, team, manager and status: creator "1" is the administrator
            // who posted, team "1" and manager "[2]" come from NewPlan, and status 0 is a new
            // plan.
            Assert.Equal("1|1|[2]|0", SqlDb.Scalar("SELECT CONCAT(CreatorId, '|', DeptId, '|', Manager, '|', Status) FROM plans WHERE Id = @0", id));
            // The stored workflow carries the plan's name, and its list starts with step 1,
            // "Requirements", at 20, with fields separated by backticks.
            string strWorkflow = Plan.GetPlanWorkflow(id);
            Assert.Equal("Stored plan", Plan.GetPlanWorkflowName(strWorkflow));
            Assert.StartsWith("1`Requirements`20`", Plan.GetWorkflowList(strWorkflow, "en-US"));
            // The Attachment column names the folder under upload/attachment that holds the file
            // posted with the plan.
            string strAttachment = SqlDb.Scalar("SELECT Attachment FROM plans WHERE Id = @0", id).ToString();
            Assert.Equal("text of brief.txt", File.ReadAllText(Path.Combine(WebFactory.RootPath, "upload/attachment", strAttachment, "brief.txt")));
        }

        [Fact]
        public async Task NewRefusesAnUnknownTeamAManagerNotInIdFormAndOneWhoHasNotJoined()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            // Team "99" is unknown, and manager "2" lacks the bracketed id form. Both posts are
            // refused before anything is saved.
            Assert.Contains("Could not identify target team.", await PostMultipart(admin, "/office/plan/new", NewPlan("Refused plan", strTeam: "99")));
            Assert.Contains("There is not any manager in this plan.", await PostMultipart(admin, "/office/plan/new", NewPlan("Refused plan", "2")));
            // A third user is added in department '2' so that the manager check meets someone
            // outside team "1".
            SqlDb.Execute("INSERT INTO users (UserId, Account, Password, Name, DepartmentId, RoleId, DomainName) VALUES ('3', 'loner', '', 'Loner', '2', '2', 'fenrania')");
            try
            {
                Assert.Contains("This user has not joined in this team.", await PostMultipart(admin, "/office/plan/new", NewPlan("Refused plan", "[3]")));
            }
            finally
            {
                // The finally block removes the extra user even when the assertion fails, so it
                // never leaks into other tests' queries.
                SqlDb.Execute("DELETE FROM users WHERE UserId = '3'");
            }
            // None of the three refused posts may have stored a plan.
            Assert.Equal(0L, SqlDb.Scalar("SELECT COUNT(*) FROM plans WHERE Name = 'Refused plan'"));
        }

        [Fact]
        public async Task EditLoadsThePlanAndSavesTheChangesWithANewFile()
        {
            long id = await CreatePlan("Edited plan", strFile: "first.txt");
            HttpClient user = await web.SignIn("user", "user123");
            string html = await user.GetStringAsync("/office/plan/edit?id=" + id);
            Assert.Contains("value=\"Edited plan\"", html);
            Assert.Contains("first.txt", html);
            // The edit page gives its own strTempGuid, and the save post must send it back.
            string strTempGuid = Regex.Match(html, "name=\"strTempGuid\" value=\"(\\w+)\"").Groups[1].Value;
            // The user saves a new name, participant "[1]", status "1" and new content, and
            // attaches a second file in the same post.
            html = await PostMultipart(user, "/office/plan/edit?id=" + id, new() { ["strName"] = "Edited plan, saved", ["ToId"] = "1", ["ParticipatorId"] = "[1]", ["ManagerId"] = "[2]", ["strStatus"] = "1", ["strCompletedPercent"] = "0", ["strPlanContent"] = "New aim", ["strTempGuid"] = strTempGuid }, "second.txt");
            Assert.Contains("Save the plan successfully.", html);
            Assert.Contains("second.txt", html);
            // The CONCAT shows in one value that name, participant, status and content were all
            // saved.
            Assert.Equal("Edited plan, saved|[1]|1|New aim", SqlDb.Scalar("SELECT CONCAT(Name, '|', Participator, '|', Status, '|', PlanContent) FROM plans WHERE Id = @0", id));
            // Saving also renames the plan's workflow, so the workflow name follows the plan name.
            Assert.Equal("Edited plan, saved", Plan.GetPlanWorkflowName(Plan.GetPlanWorkflow(id)));
            // After the save, the folder named by the temp id no longer exists under
            // upload/attachment.
            Assert.False(Directory.Exists(Path.Combine(WebFactory.RootPath, "upload/attachment", strTempGuid)));
        }

        [Fact]
        public async Task EditPostedWithoutATempIdKeepsTheFilesOfOtherPlans()
        {
            long idKept = await CreatePlan("Plan whose file stays", strFile: "stays.txt");
            long id = await CreatePlan("Plan edited without a temp id");
            // The strTempGuid is empty in this post, and the assertion after it shows that another
            // plan's attachment folder keeps its file.
            string html = await PostMultipart(await web.SignIn("user", "user123"), "/office/plan/edit?id=" + id, new() { ["strName"] = "Plan edited without a temp id", ["ToId"] = "1", ["ParticipatorId"] = "", ["ManagerId"] = "[2]", ["strStatus"] = "0", ["strCompletedPercent"] = "0", ["strPlanContent"] = "Aim", ["strTempGuid"] = "" });
            Assert.Contains("Save the plan successfully.", html);
            Assert.True(File.Exists(Path.Combine(WebFactory.RootPath, "upload/attachment", SqlDb.Scalar("SELECT Attachment FROM plans WHERE Id = @0", idKept).ToString(), "stays.txt")));
        }

        [Fact]
        public async Task EditDeleteFileDropsTheAttachment()
        {
            long id = await CreatePlan("Plan with a dropped file", strFile: "dropped.txt");
            string strFile = Path.Combine(WebFactory.RootPath, "upload/attachment", SqlDb.Scalar("SELECT Attachment FROM plans WHERE Id = @0", id).ToString(), "dropped.txt");
            Assert.True(File.Exists(strFile));
            HttpClient user = await web.SignIn("user", "user123");
            string url = "/office/plan/edit?handler=DeleteFile&id=" + id + "&file=dropped.txt";
            // A plain GET of the DeleteFile handler must leave the file on disk.
            await user.GetAsync(url);
            Assert.True(File.Exists(strFile));
            // The post that the page's Delete form makes: the plan and the file in the query, the page's token.
            Assert.Contains("<form method=\"post\" onsubmit=\"this.action = '?' + new URLSearchParams({ handler: 'DeleteFile', id: '" + id + "', file: this.file.value })\">", await user.GetStringAsync("/office/plan/edit?id=" + id));
            // The post takes its token from the edit page and answers with JSON {"deleted":true},
            // after which the file is gone.
            Assert.Equal("{\"deleted\":true}", await (await WebFactory.PostForm(user, url, new(), "/office/plan/edit?id=" + id)).Content.ReadAsStringAsync());
            Assert.False(File.Exists(strFile));
        }

        [Fact]
        public async Task LogShowsTheHeaderAndTheProgressFromTheCurrentStep()
        {
            long id = await CreatePlan("Plan to log");
            string html = await (await web.SignIn("user", "user123")).GetStringAsync("/office/plan/log?id=" + id);
            // A new plan has done no step, so the header shows the path from Requirements to
            // Build. The ">" between the names is HTML-encoded.
            Assert.Contains("Current Progress: Requirements &gt; Build", html);
            // The progress choices include 20% and leave out 10%.
            Assert.Contains("<option value=\"20\">20%</option>", html);
            Assert.DoesNotContain("<option value=\"10\">", html);
        }

        [Fact]
        public async Task LogPostAddsTheEntryWithItsFileAndDoesTheStepsItReaches()
        {
            long id = await CreatePlan("Plan in progress");
            // Logging 20 with a file must show the entry and the file name on the returned page.
            string html = await Log(await web.SignIn("user", "user123"), id, "20", "report.txt");
            Assert.Contains("Log the plan successfully.", html);
            Assert.Contains("Logged 20", html);
            Assert.Contains("report.txt", html);
            // After logging 20, the plan's status is 1 and its completed percentage is 20.
            Assert.Equal("1|20", SqlDb.Scalar("SELECT CONCAT(Status, '|', CompletedPercent) FROM plans WHERE Id = @0", id));
            // GetCurrentStep reports one step done and returns the remaining step nodes, so the
            // first remaining step is Build.
            Plan.GetCurrentStep(Plan.GetPlanWorkflow(id), out int intDone, out List<System.Xml.XmlNode> steps);
            Assert.Equal(1, intDone);
            Assert.Equal("Build", steps[0]["EnglishName"].InnerText);
        }

        [Fact]
        public async Task LoggingAHundredPercentCompletesThePlanWhichLeavesTheOpenList()
        {
            long id = await CreatePlan("Plan to complete");
            HttpClient user = await web.SignIn("user", "user123");
            Assert.Contains("Plan to complete", await user.GetStringAsync("/office/plan"));
            // Logging 100 finishes the last step. The plan's status becomes Completed, it drops
            // off the open list, and one mail goes to id 1 from id 2 with the accomplished
            // subject.
            await Log(user, id, "100");
            Assert.Equal((int)Plan.enumPlanStatus.Completed, SqlDb.Scalar("SELECT Status FROM plans WHERE Id = @0", id));
            Assert.DoesNotContain("Plan to complete", await user.GetStringAsync("/office/plan"));
            Assert.Equal(1L, SqlDb.Scalar("SELECT COUNT(*) FROM sys_email_inbox WHERE to_id = 1 AND from_id = 2 AND subject = 'Plan accomplished: Plan to complete'"));
        }

        [Fact]
        public async Task HalfOfAMajorVersionMailsTheCongratulationAndHalfOfAnotherPlanDoesNot()
        {
            long idMajor = await CreatePlan("Release 3.0");
            long idOther = await CreatePlan("Release 3.1");
            HttpClient user = await web.SignIn("user", "user123");
            // Both plans are logged at 50, but the LIKE count finds exactly one congratulation.
            // Only "Release 3.0" earns the mail, and the administrator's email page shows it.
            await Log(user, idMajor, "50");
            await Log(user, idOther, "50");
            Assert.Equal(1L, SqlDb.Scalar("SELECT COUNT(*) FROM sys_email_inbox WHERE to_id = 1 AND subject LIKE 'Congratulations: Release 3.%'"));
            Assert.Contains("Congratulations: Release 3.0 is half done", await (await web.SignIn("admin", "admin123")).GetStringAsync("/office/email"));
        }

        [Fact]
        public async Task ContentShowsThePeopleTheContentAndTheWorkflow()
        {
            long id = await CreatePlan("Plan to read", strFile: "read.txt");
            string html = await (await web.SignIn("user", "user123")).GetStringAsync("/office/plan/content?id=" + id);
            // The content page names the team, the team's leader and the manager by their display
            // names.
            Assert.Contains("Team: Office (leader Ordinary User); manager: Ordinary User", html);
            Assert.Contains("2. Build (100%, 10 days)", html);
            Assert.Contains("read.txt", html);
            // Each workflow step is shown with its percentage and a line break, for example "Build
            // (100%)<br />".
            Assert.Contains("Build (100%)<br />", html);
        }

        [Fact]
        public async Task FilePostStoresTheFileWhereTheListLinksIt()
        {
            long id = await CreatePlan("Plan with files");
            // Posting only a file, with no other fields, stores it as one of the plan's files.
            string html = await PostMultipart(await web.SignIn("user", "user123"), "/office/plan/file?id=" + id, new(), "notes_v1.txt");
            Assert.Contains("Upload the files successfully.", html);
            // The link must point to /Attachments/Plan/<id>/Other/<digits>/ followed by the file
            // name. An empty capture means no such link was found.
            string strUrl = Regex.Match(html, "href=\"(/Attachments/Plan/" + id + "/Other/\\d+/notes_v1.txt)\"").Groups[1].Value;
            Assert.NotEqual("", strUrl);
            // The link path added to RootPath must be the file on disk, so the list links the very
            // file that was stored.
            Assert.Equal("text of notes_v1.txt", File.ReadAllText(WebFactory.RootPath + strUrl));
        }

        [Fact]
        public async Task CommentPostStoresACommentAndAReplyToIt()
        {
            long id = await CreatePlan("Plan to comment");
            // The ordinary user's comment carries a file, which is linked under the plan's Comment
            // folder.
            string html = await PostMultipart(await web.SignIn("user", "user123"), "/office/plan/comment?id=" + id, new() { ["strCommentContent"] = "A first remark" }, "remark.txt");
            Assert.Contains("A first remark", html);
            Assert.Matches("/Attachments/Plan/" + id + "/Comment/\\d+/remark.txt", html);
            // The comment's Guid is read so the administrator's post can name it as the parent.
            string strGuid = SqlDb.Scalar("SELECT Guid FROM Plan_Comment WHERE PlanId = @0", id).ToString();
            // Passing guid in the query turns the post into a reply. The page then shows whom it
            // answers, and the row stores that Guid as ParentGuid with UserId '1'.
            html = await PostMultipart(await web.SignIn("admin", "admin123"), "/office/plan/comment?id=" + id + "&guid=" + strGuid, new() { ["strCommentContent"] = "An answer" });
            Assert.Contains("Reply to Ordinary User", html);
            Assert.Contains("<h4>An answer</h4>", html);
            Assert.Equal(1L, SqlDb.Scalar("SELECT COUNT(*) FROM Plan_Comment WHERE ParentGuid = @0 AND UserId = '1'", strGuid));
        }

        [Fact]
        public async Task DeleteRemovesThePlanWithItsLogAndComments()
        {
            long id = await CreatePlan("Plan to delete");
            HttpClient user = await web.SignIn("user", "user123");
            await Log(user, id, "20");
            await PostMultipart(user, "/office/plan/comment?id=" + id, new() { ["strCommentContent"] = "Soon gone" });
            // A GET of the delete address must leave the plan in place.
            await user.GetAsync("/office/plan/delete?id=" + id);
            Assert.Equal(1L, SqlDb.Scalar("SELECT COUNT(*) FROM plans WHERE Id = @0", id));
            // The delete goes through WebFactory.SendForm from the plan list with the delete
            // action.
            Assert.Contains("The plan is deleted.", await (await WebFactory.SendForm(user, "/office/plan", "/office/plan/delete?id=" + id + "&amp;", new())).Content.ReadAsStringAsync());
            // The three counts are summed, so one zero proves that the plan, its log entries and
            // its comments are all gone.
            Assert.Equal(0L, SqlDb.Scalar("SELECT (SELECT COUNT(*) FROM plans WHERE Id = @0) + (SELECT COUNT(*) FROM plan_logs WHERE PlanId = @0) + (SELECT COUNT(*) FROM Plan_Comment WHERE PlanId = @0)", id));
        }
    }
}
