/*
 * Exercises the flow monitor pages, where a run is watched, completed, entrusted or forwarded from
 * outside its normal handling, using one signed-in client per user. Runs are seeded through
 * FlowListTests.NewRun and then set to FLOW_MODEL 1 or 2, so each action is tried on both its
 * fixup_ page and its free_ page. Posts go through Post. Results are checked both in the returned
 * text and with Value queries on flow_run, flow_run_process, flow_run_log and the mail inbox.
 */
using FenraNia.Code;
using Xunit;

namespace FenraNia.Tests
{
    /// <summary>
    /// Shares the WebFactory and its database with FlowListTests, so runs seeded by other tests
    /// appear in the same lists; Row therefore picks out one run by id.
    /// </summary>
    [Collection("web")]
    public class FlowMonitorTests(WebFactory web)
    {
        const string Open = "0000-00-00 00:00:00";

        /// <summary>An open run of the seeded flow at step 1, held by the ordinary user; FLOW_MODEL 1 fixed, 2 free.</summary>
        internal static long NewRun(int intFlowModel)
        {
            // The run is open at PRCS_FLAG 1, and its single step is held by user "2".
            long id = FlowListTests.NewRun(1, Open, null, (1, "2", 1, 1));
            // The parameters are id then model, matching @0 for RUN_ID and @1 for FLOW_MODEL.
            SqlDb.Execute("UPDATE flow_run SET FLOW_MODEL = @1 WHERE RUN_ID = @0", id, intFlowModel);
            return id;
        }

        static object Value(string strSql, params object[] args) => SqlDb.Scalar(strSql, args);

        /// <summary>
        /// Returns the body whatever the status code, so a refusal shows up as a message key that
        /// assertions can match.
        /// </summary>
        internal static async Task<string> Post(HttpClient client, string url, Dictionary<string, string> fields) =>
            await (await WebFactory.PostForm(client, url, fields)).Content.ReadAsStringAsync();

        /// <summary>The row of a run in the monitor's list.</summary>
        static async Task<string> Row(HttpClient client, long id)
        {
            string html = await client.GetStringAsync("/flow/monitor?handler=List&flow_id=1");
            // Looks for the run's id cell. The row text runs from that cell to the next "</tr>",
            // and the method returns "" when the run is not listed.
            int start = html.IndexOf("<td>" + id + "</td>");
            return start < 0 ? "" : html.Substring(start, html.IndexOf("</tr>", start) - start);
        }

        [Fact]
        public async Task MonitorListsTheOpenRunsOfTheChosenFlow()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            long id = NewRun(1);
            string html = await admin.GetStringAsync("/flow/monitor?flow_id=1");
            // Flow 1 is preselected, and the page reloads its rows every 60 × 1000 ms.
            Assert.Contains("<option selected=\"selected\" value=\"1\">Leave request</option>", html);
            Assert.Contains("setInterval(loadRows, 60 * 1000)", html);
            Assert.Contains("<td>Run " + id + "</td><td>1 Apply</td>", await Row(admin, id));
        }

        [Fact]
        public async Task AFlowTheUserMayNotWatchFallsBackToTheFirstHeMay()
        {
            HttpClient user = await web.SignIn("user", "user123");
            // The new flow type names user "2" in MANAGE_USER_ID, which gives the ordinary user
            // one flow to watch, but not flow 1.
            long flowId = Convert.ToInt64(Value("INSERT INTO flow_type (FLOW_NAME, FLOW_SORT, MANAGE_USER_ID) VALUES ('Watched', 1, '2'); SELECT LAST_INSERT_ID()"));
            string html = await user.GetStringAsync("/flow/monitor?flow_id=1");
            Assert.Contains("the_flow_type_will_be_defaulted_because_there_is_no_permission_for_the_current_flow_type", html);
            // The page switches its list to the flow the user may watch and omits flow 1 from the
            // choices.
            Assert.Contains("handler=List&flow_id=" + flowId, html);
            Assert.DoesNotContain("<option value=\"1\">", html);
            // Flow 1's rows stay hidden from this user, so a fresh run there has no row.
            Assert.Equal("", await Row(user, NewRun(1)));
        }

        [Fact]
        public async Task AFinishedStepPastItsTimeoutShowsLimitedTimeExceeded()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            long late = NewRun(1), inTime = NewRun(1);
            // The two runs differ only in how long the finished step took, 9 hours against 7, so
            // the limit that TIMEOUT 1 sets lies between them.
            SqlDb.Execute("UPDATE flow_run_process SET TIMEOUT = 1, CREATE_TIME = NOW() - INTERVAL 9 HOUR, END_TIME = NOW() WHERE RUN_ID = @0", late);
            SqlDb.Execute("UPDATE flow_run_process SET TIMEOUT = 1, CREATE_TIME = NOW() - INTERVAL 7 HOUR, END_TIME = NOW() WHERE RUN_ID = @0", inTime);
            Assert.Contains("limited_time_exceeded", await Row(admin, late));
            Assert.DoesNotContain("limited_time_exceeded", await Row(admin, inTime));
        }

        [Fact]
        public async Task CompleteEndsAFixedAndAFreeRun()
        {
            HttpClient user = await web.SignIn("user", "user123");
            // FLOW_MODEL 1 goes to fixup_complete and 2 to free_complete; both must end the same
            // way.
            foreach ((string page, long id) in new[] { ("fixup_complete", NewRun(1)), ("free_complete", NewRun(2)) })
            {
                Assert.Contains("Complete Run " + id, await user.GetStringAsync($"/flow/monitor/{page}?run_id={id}"));
                Assert.Contains("operation_success", await Post(user, $"/flow/monitor/{page}?run_id={id}", new()));
                // Both the run and its step end with PRCS_FLAG 4 and an END_TIME.
                Assert.Equal(4, Value("SELECT PRCS_FLAG FROM flow_run WHERE RUN_ID = @0 AND END_TIME > NOW() - INTERVAL 1 DAY", id));
                Assert.Equal(4, Value("SELECT PRCS_FLAG FROM flow_run_process WHERE RUN_ID = @0 AND END_TIME IS NOT NULL", id));
            }
        }

        [Fact]
        public async Task AnEndedRunIsNeitherCompletedNorForwarded()
        {
            HttpClient user = await web.SignIn("user", "user123");
            long id = NewRun(1);
            // The token is read while the run is still open and is reused for both posts.
            string token = WebFactory.Token(await user.GetStringAsync("/flow/monitor/fixup_forward?run_id=" + id));
            SqlDb.Execute("UPDATE flow_run SET END_TIME = NOW() WHERE RUN_ID = @0", id);
            foreach (string page in new[] { "fixup_complete", "fixup_forward" })
            {
                // The form carries everything a forward needs, so the refusal can only come from
                // the run's END_TIME.
                HttpResponseMessage response = await user.PostAsync($"/flow/monitor/{page}?run_id={id}", new FormUrlEncodedContent(new Dictionary<string, string>
                    { ["__RequestVerificationToken"] = token, ["prcs_to"] = "2", ["strToUserId"] = "1" }));
                Assert.Contains("execution_failed", await response.Content.ReadAsStringAsync());
            }
            // The step is still pending after both refusals.
            Assert.Equal(1, Value("SELECT PRCS_FLAG FROM flow_run_process WHERE RUN_ID = @0", id));
        }

        [Fact]
        public async Task EntrustHandsTheUsersStepOfAFixedAndAFreeRunToAnother()
        {
            HttpClient user = await web.SignIn("user", "user123");
            long fixedId = NewRun(1), freeId = NewRun(2);
            // The fixed page takes the target as strToUserId, while the free page takes it as
            // ToId.
            Assert.Contains("operation_success", await Post(user, "/flow/monitor/fixup_entrust?run_id=" + fixedId, new() { ["strToUserId"] = "1" }));
            Assert.Contains("operation_success", await Post(user, "/flow/monitor/free_entrust?run_id=" + freeId, new() { ["ToId"] = "1" }));
            Assert.Equal(2L, Value("SELECT COUNT(*) FROM flow_run_process WHERE RUN_ID IN (@0, @1) AND USER_ID = '1'", fixedId, freeId));
            // Each entrust is logged with OP_FLAG 3 and the new holder in TO_USER.
            Assert.Equal(2L, Value("SELECT COUNT(*) FROM flow_run_log WHERE RUN_ID IN (@0, @1) AND OP_FLAG = 3 AND TO_USER = '1'", fixedId, freeId));
        }

        [Fact]
        public async Task ForwardHandsTheRunToTheNextStepAndMailsItsHandler()
        {
            HttpClient user = await web.SignIn("user", "user123");
            long fixedId = NewRun(1), freeId = NewRun(2);
            string url = "/flow/monitor/fixup_forward?run_id=" + fixedId;
            // The fixed page offers the next step, "Approve", as number 2.
            Assert.Contains("<option value=\"2\">Approve</option>", await user.GetStringAsync(url));
            Assert.Contains("operation_success", await Post(user, url, new()
                { ["prcs_to"] = "2", ["strToUserId"] = "1", ["strHostUserId"] = "1", ["isNotification"] = "true", ["isWorkflowNoticeCreateUser"] = "false", ["isWorkflowNoticeAllUser"] = "false" }));
            Assert.Contains("operation_success", await Post(user, "/flow/monitor/free_forward?run_id=" + freeId, new() { ["ToId"] = "1" }));
            foreach (long id in new[] { fixedId, freeId })
            {
                // After either forward, step 2 on flow node 2 is pending for user "1", and step 1
                // is closed at PRCS_FLAG 4.
                Assert.Equal(1L, Value("SELECT COUNT(*) FROM flow_run_process WHERE RUN_ID = @0 AND PRCS_ID = 2 AND FLOW_PRCS = 2 AND USER_ID = '1' AND OP_FLAG = 1 AND PRCS_FLAG = 1", id));
                Assert.Equal(4, Value("SELECT PRCS_FLAG FROM flow_run_process WHERE RUN_ID = @0 AND PRCS_ID = 1", id));
                Assert.Equal("1", Value("SELECT TO_ID FROM flow_run WHERE RUN_ID = @0 AND PRCS_ID = 2 AND FLOW_PRCS = 2", id));
                // The log records the hand-over from step 1 to step 2 with OP_FLAG 1.
                Assert.Equal("1", Value("SELECT TO_USER FROM flow_run_log WHERE RUN_ID = @0 AND OP_FLAG = 1 AND FROM_PRCS = 1 AND FLOW_PRCS = 2", id));
            }
            Assert.Equal(1L, Value("SELECT COUNT(*) FROM sys_email_inbox WHERE to_id = 1 AND from_id = 2 AND subject = @0", "Run " + fixedId + ": forwarded"));
        }

        [Fact]
        public async Task UserSelectListsTheHandlersTheStepAllows()
        {
            HttpClient user = await web.SignIn("user", "user123");
            long id = NewRun(1);
            // prcs_to chooses the step whose allowed handlers are listed.
            string html = await user.GetStringAsync($"/flow/monitor/fixup_user_select?run_id={id}&prcs_to=2");
            Assert.Contains("Handlers of Approve", html);
            Assert.Contains("value=\"1\" /> Administrator", html);
            // User "2" is not among step 2's handlers, so only the administrator is offered.
            Assert.DoesNotContain("value=\"2\" /> Ordinary User", html);
        }
    }
}
