using FenraNia.Code;
using Xunit;
using static FenraNia.Tests.FlowListTests;

namespace FenraNia.Tests
{
    [Collection("web")]
    public class MobileFlowTests(WebFactory web)
    {
        const string Open = "0000-00-00 00:00:00";
        const string Url = "/mobile/web/flow/list/";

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
            Assert.Contains("only_the_user_who_created", await admin.GetStringAsync(Url + "callback?run_id=" + id));
            Assert.Contains("operation_success", await user.GetStringAsync(Url + "callback?run_id=" + id));
            Assert.Equal(1L, SqlDb.Scalar("SELECT COUNT(*) FROM flow_run_process WHERE RUN_ID = @0", id));
        }

        [Fact]
        public async Task DataFinishEndsTheRun()
        {
            (_, HttpClient admin) = await SignInBoth();
            long id = NewRun(3, Open, null, (1, "2", 2, 4), (2, "1", 1, 2));
            Assert.Contains("the_workflow_was_forced_to_end", await admin.GetStringAsync(Url + "data_finish?run_id=" + id));
            Assert.Equal(4, SqlDb.Scalar("SELECT PRCS_FLAG FROM flow_run WHERE RUN_ID = @0", id));
        }

        [Fact]
        public async Task DeleteRemovesAFinishedFlaggedRun()
        {
            (HttpClient user, _) = await SignInBoth();
            long id = NewRun(4, DateTime.Now, 1, (1, "2", 1, 4));
            Assert.Contains("operation_success", await user.GetStringAsync(Url + "delete?run_id=" + id));
            Assert.Equal(0L, SqlDb.Scalar("SELECT COUNT(*) FROM flow_run WHERE RUN_ID = @0", id));
        }

        [Fact]
        public async Task CommentDoneEndsTheCountersign()
        {
            (_, HttpClient admin) = await SignInBoth();
            long id = NewRun(2, Open, null, (1, "2", 2, 4), (2, "1", 1, 12));
            Assert.Contains("operation_success", await admin.GetStringAsync(Url + "fixup_comment_done?run_id=" + id));
            Assert.Equal(4, SqlDb.Scalar("SELECT PRCS_FLAG FROM flow_run_process WHERE RUN_ID = @0 AND PRCS_ID = 2", id));
        }
    }
}
