/*
 * Tests of the mobile flow pages under /mobile/web/flow, signed in as "user" or "admin". Each test
 * seeds runs and their steps through the NewRun helpers brought in from FlowListTests and
 * FlowMonitorTests, calls an action, and checks flow_run and flow_run_process afterwards. For
 * callback, data_finish, delete and fixup_comment_done, a GET only renders the page and leaves the
 * rows unchanged, while the POST makes the change. The tests therefore check the row state after
 * the GET and again after the POST.
 */
using FenraNia.Code;
using Xunit;
using static FenraNia.Tests.FlowListTests;
using static FenraNia.Tests.FlowMonitorTests;

namespace FenraNia.Tests
{
    [Collection("web")]
    public class MobileFlowTests(WebFactory web)
    {
        /// <summary>
        /// Passed to NewRun in place of a time; the delete test passes DateTime.Now there instead.
        /// </summary>
        const string Open = "0000-00-00 00:00:00";
        /// <summary>
        /// Base path of the list actions; each test appends an action name and its query.
        /// </summary>
        const string Url = "/mobile/web/flow/list/";

        /// <summary>
        /// Signs in both accounts one after the other; each test discards the client it does not
        /// need.
        /// </summary>
        async Task<(HttpClient user, HttpClient admin)> SignInBoth() => (await web.SignIn("user", "user123"), await web.SignIn("admin", "admin123"));

        [Fact]
        public async Task ListShowsMyToDoRuns()
        {
            (HttpClient user, _) = await SignInBoth();
            long id = NewRun(1, Open, null, (1, "2", 1, 1));
            Assert.Contains("<tr><td>" + id + "</td><td>1</td><td>Ordinary User</td></tr>", await user.GetStringAsync("/mobile/web/flow/list"));
        }

        [Fact]
        public async Task CallbackRetractsForTheCreatorAndShowsTheDesktopRefusalToOthers()
        {
            (HttpClient user, HttpClient admin) = await SignInBoth();
            long id = NewRun(1, Open, null, (1, "2", 2, 4), (2, "1", 1, 1));
            // The admin did not create the run, so the POST is refused with
            // only_the_user_who_created.
            Assert.Contains("only_the_user_who_created", await Post(admin, Url + "callback?run_id=" + id, new()));
            await user.GetStringAsync(Url + "callback?run_id=" + id);
            // The GET left both step rows in place.
            Assert.Equal(2L, SqlDb.Scalar("SELECT COUNT(*) FROM flow_run_process WHERE RUN_ID = @0", id));
            Assert.Contains("operation_success", await Post(user, Url + "callback?run_id=" + id, new()));
            // The creator's POST retracts the run, and one step row is left.
            Assert.Equal(1L, SqlDb.Scalar("SELECT COUNT(*) FROM flow_run_process WHERE RUN_ID = @0", id));
        }

        [Fact]
        public async Task DataFinishEndsTheRun()
        {
            (_, HttpClient admin) = await SignInBoth();
            long id = NewRun(3, Open, null, (1, "2", 2, 4), (2, "1", 1, 2));
            await admin.GetStringAsync(Url + "data_finish?run_id=" + id);
            // PRCS_FLAG is compared with an int, so the column is read as a 32-bit value, whereas
            // COUNT(*) is read as a long.
            Assert.Equal(3, SqlDb.Scalar("SELECT PRCS_FLAG FROM flow_run WHERE RUN_ID = @0", id));
            Assert.Contains("the_workflow_was_forced_to_end", await Post(admin, Url + "data_finish?run_id=" + id, new()));
            // The POST forces the run to end, and its flag moves from 3 to 4.
            Assert.Equal(4, SqlDb.Scalar("SELECT PRCS_FLAG FROM flow_run WHERE RUN_ID = @0", id));
        }

        [Fact]
        public async Task DeleteRemovesAFinishedFlaggedRun()
        {
            (HttpClient user, _) = await SignInBoth();
            // A run given a real time and the extra 1 argument, so that the owner may delete it.
            long id = NewRun(4, DateTime.Now, 1, (1, "2", 1, 4));
            await user.GetStringAsync(Url + "delete?run_id=" + id);
            Assert.Equal(1L, SqlDb.Scalar("SELECT COUNT(*) FROM flow_run WHERE RUN_ID = @0", id));
            Assert.Contains("operation_success", await Post(user, Url + "delete?run_id=" + id, new()));
            Assert.Equal(0L, SqlDb.Scalar("SELECT COUNT(*) FROM flow_run WHERE RUN_ID = @0", id));
        }

        [Fact]
        public async Task CommentDoneEndsTheCountersign()
        {
            (_, HttpClient admin) = await SignInBoth();
            long id = NewRun(2, Open, null, (1, "2", 2, 4), (2, "1", 1, 12));
            await admin.GetStringAsync(Url + "fixup_comment_done?run_id=" + id);
            // The GET left the countersign step's flag at 12.
            Assert.Equal(12, SqlDb.Scalar("SELECT PRCS_FLAG FROM flow_run_process WHERE RUN_ID = @0 AND PRCS_ID = 2", id));
            Assert.Contains("operation_success", await Post(admin, Url + "fixup_comment_done?run_id=" + id, new()));
            Assert.Equal(4, SqlDb.Scalar("SELECT PRCS_FLAG FROM flow_run_process WHERE RUN_ID = @0 AND PRCS_ID = 2", id));
        }

        [Fact]
        public async Task QueryFindsARunByNumberAndNoneByAnUnknownOne()
        {
            (HttpClient user, _) = await SignInBoth();
            long id = NewRun(1, Open, null, (1, "2", 1, 1));
            string html = await Post(user, Url + "query", new() { ["strRunId"] = id.ToString() });
            // A run found by its number links both to its detail page and to its print page.
            Assert.Contains("<a href=\"/mobile/web/flow/list/get?id=" + id + "\">", html);
            Assert.Contains("<a href=\"/mobile/web/flow/print?id=" + id + "\">", html);
            // A number with no run gives a count of 0.
            Assert.Contains("<p>0</p>", await Post(user, Url + "query", new() { ["strRunId"] = "999999999" }));
        }

        [Fact]
        public async Task FixupBackRollsTheRunBack()
        {
            (_, HttpClient admin) = await SignInBoth();
            long id = NewRun(3, Open, null, (1, "2", 2, 4), (2, "1", 1, 4));
            // The target step is posted as the step number with its name in parentheses; rolling
            // back to step 1 removes the step 2 rows.
            Assert.Contains("operation_success", await Post(admin, Url + "fixup_back?run_id=" + id, new() { ["strPrcsId"] = "1(Apply)" }));
            Assert.Equal(0L, SqlDb.Scalar("SELECT COUNT(*) FROM flow_run_process WHERE RUN_ID = @0 AND PRCS_ID = 2", id));
        }

        [Fact]
        public async Task FixupEntrustHandsTheStepToAnother()
        {
            (HttpClient user, _) = await SignInBoth();
            long id = NewRun(1, Open, null, (1, "2", 1, 1));
            // Entrusting to user 1 rewrites the step's USER_ID.
            Assert.Contains("operation_success", await Post(user, Url + "fixup_entrust?run_id=" + id, new() { ["strToUserId"] = "1" }));
            Assert.Equal("1", SqlDb.Scalar("SELECT USER_ID FROM flow_run_process WHERE RUN_ID = @0", id));
        }

        [Fact]
        public async Task FixupForwardListsTheUsersAndHandsTheRunOn()
        {
            (HttpClient user, _) = await SignInBoth();
            long id = FlowMonitorTests.NewRun(1);
            string url = Url + "fixup_forward?run_id=" + id;
            // The forward page offers users grouped by department, here Administrator under
            // Administration.
            Assert.Contains("<optgroup label=\"Administration\"><option value=\"1\">Administrator</option></optgroup>", await user.GetStringAsync(url));
            Assert.Contains("operation_success", await Post(user, url, new() { ["prcs_to"] = "2", ["strToUserId"] = "1", ["strHostUserId"] = "1" }));
            // Forwarding writes the chosen user as TO_ID on the run row of step 2.
            Assert.Equal("1", SqlDb.Scalar("SELECT TO_ID FROM flow_run WHERE RUN_ID = @0 AND PRCS_ID = 2", id));
        }

        [Fact]
        public async Task FreeForwardHandsTheRunToTheNextStep()
        {
            (HttpClient user, _) = await SignInBoth();
            long id = FlowMonitorTests.NewRun(2);
            Assert.Contains("operation_success", await Post(user, Url + "free_forward?run_id=" + id, new() { ["ToId"] = "1" }));
            Assert.Equal("1", SqlDb.Scalar("SELECT TO_ID FROM flow_run WHERE RUN_ID = @0 AND PRCS_ID = 2", id));
        }

        [Fact]
        public async Task FreeEntrustHandsTheStepToAnother()
        {
            (HttpClient user, _) = await SignInBoth();
            long id = FlowMonitorTests.NewRun(2);
            Assert.Contains("operation_success", await Post(user, Url + "free_entrust?run_id=" + id, new() { ["ToId"] = "1" }));
            Assert.Equal("1", SqlDb.Scalar("SELECT USER_ID FROM flow_run_process WHERE RUN_ID = @0", id));
        }

        [Fact]
        public async Task FreeCompleteEndsTheRun()
        {
            (HttpClient user, _) = await SignInBoth();
            long id = FlowMonitorTests.NewRun(2);
            Assert.Contains("operation_success", await Post(user, Url + "free_complete?run_id=" + id, new()));
            Assert.Equal(4, SqlDb.Scalar("SELECT PRCS_FLAG FROM flow_run WHERE RUN_ID = @0", id));
        }

        /// <summary>A run of the leave form whose first step took a day and two hours, with a comment.</summary>
        static long FormRun()
        {
            long id = NewRun(1, Open, null, (1, "2", 1, 4), (2, "1", 1, 1));
            SqlDb.Execute("UPDATE flow_run SET FORM_ID = 1 WHERE RUN_ID = @0", id);
            // END_TIME is set 26 hours after CREATE_TIME, so the diagram shows 26 h as 1 day and 2
            // hours: "1daytime_unit_2hourtime_unit_".
            SqlDb.Execute("UPDATE flow_run_process SET END_TIME = CREATE_TIME + INTERVAL 26 HOUR WHERE RUN_ID = @0 AND PRCS_ID = 1", id);
            // The comment is stored under user '2' and is the text the print test looks for.
            SqlDb.Execute("INSERT INTO flow_run_feedback (RUN_ID, USER_ID, CONTENT) VALUES (@0, '2', 'Please approve')", id);
            return id;
        }

        [Fact]
        public async Task DiagramShowsTheStepsWithTheirHandlersAndTimeTaken()
        {
            string html = await (await web.SignIn("user", "user123")).GetStringAsync("/mobile/web/flow/diagram?id=" + FormRun());
            Assert.Contains("<li>Apply<br />Ordinary User: ", html);
            // The duration follows the first step's handler and comes before the second step,
            // Approve, with its handler.
            Assert.Contains("1daytime_unit_2hourtime_unit_</li><li>Approve<br />Administrator: ", html);
        }

        [Fact]
        public async Task PrintShowsTheFormTheStepsAndTheComments()
        {
            string html = await (await FlowFormTests.SignInWithFlowApi(web)).GetStringAsync("/mobile/web/flow/print?id=" + FormRun());
            Assert.Contains("<input name=\"DATA_1\" />", html);
            Assert.Contains("<li>Approve<br />Administrator: ", html);
            Assert.Contains(": Please approve</p>", html);
        }

        [Fact]
        public async Task GetShowsTheRunAndKeepsAPostedComment()
        {
            long id = FormRun();
            HttpClient admin = await FlowFormTests.SignInWithFlowApi(web);
            // Posting to get stores the comment and still renders the run with its form, diagram
            // link and action buttons.
            string html = await Post(admin, Url + "get?id=" + id, new() { ["strCommentContent"] = "Approved" });
            Assert.Contains("<input name=\"DATA_1\" />", html);
            Assert.Contains("<a href=\"/mobile/web/flow/diagram?id=" + id + "\">", html);
            // The delete and data_finish buttons submit the comment form to those actions through
            // formaction.
            Assert.Contains("<button type=\"submit\" form=\"comment\" formaction=\"/mobile/web/flow/list/delete?run_id=" + id + "\">", html);
            Assert.Contains("<button type=\"submit\" form=\"comment\" formaction=\"/mobile/web/flow/list/data_finish?run_id=" + id + "\">", html);
            // The comment is saved under the signed-in admin, USER_ID '1'.
            Assert.Equal("Approved", SqlDb.Scalar("SELECT CONTENT FROM flow_run_feedback WHERE RUN_ID = @0 AND USER_ID = '1'", id));
        }

        [Fact]
        public async Task GetOfAMissingRunSaysSo()
        {
            // Run id 0 matches no run, so the page reports the_workflow_does_not_exist.
            Assert.Contains("the_workflow_does_not_exist", await (await web.SignIn("user", "user123")).GetStringAsync(Url + "get?id=0"));
        }

        [Fact]
        public async Task EsignButtonsOpens()
        {
            // The page is expected to show the heading esign.
            Assert.Contains("<h1>esign</h1>", await (await web.SignIn("user", "user123")).GetStringAsync(Url + "esign_buttons?id=1"));
        }
    }
}
