/*
 * Checks the flow run query, delete, bin and restore pages end to end. Each test seeds runs
 * straight into the database with NewRun, drives the pages through a signed-in client, and reads
 * the outcome back with SQL counts or from the returned HTML. Every run belongs to seeded flow 1
 * and has one step whose del_flag matches the run's, so "in the bin" means both rows are flagged.
 * Each state-changing link is first requested with GET to show it changes nothing, and only then
 * posted with a token through Click.
 */
using FenraNia.Code;
using Xunit;

namespace FenraNia.Tests
{
    [Collection("web")]
    public class FlowQueryTests(WebFactory web)
    {
        /// <summary>A run of the seeded flow named name (made unique), begun by user at time, in the bin or not, with one step.</summary>
        static (long id, string name) NewRun(string name, string user = "2", int binned = 0, DateTime? time = null)
        {
            // Eight hex digits of a new GUID make the name unique, so name searches and Contains
            // checks match only this run even though the database keeps rows from other tests.
            name += " " + Guid.NewGuid().ToString("N")[..8];
            // The INSERT and LAST_INSERT_ID run in one batch, so the id read back is this run's
            // own key.
            long id = Convert.ToInt64(SqlDb.Scalar("INSERT INTO flow_run (RUN_NAME, FLOW_ID, BEGIN_USER, BEGIN_TIME, TO_ID, del_flag) VALUES (@0, 1, @1, @2, '1', @3); SELECT LAST_INSERT_ID()",
                name, user, time ?? DateTime.Now, binned));
            // The step gets the same del_flag as its run, which Binned and the restore checks rely
            // on.
            SqlDb.Execute("INSERT INTO flow_run_process (RUN_ID, PRCS_ID, FLOW_ID, USER_ID, del_flag) VALUES (@0, 1, 1, @1, @2)", id, user, binned);
            return (id, name);
        }

        static long Count(string strSql, long id) => Convert.ToInt64(SqlDb.Scalar(strSql, id));

        /// <summary>
        /// With NewRun's single step this counts 1 only when the run and its step are both flagged,
        /// and 0 if either is not, so a half-binned run reads as not binned.
        /// </summary>
        static long Binned(long id) => Count("SELECT COUNT(*) FROM flow_run R JOIN flow_run_process P ON P.RUN_ID = R.RUN_ID WHERE R.RUN_ID = @0 AND R.del_flag = 1 AND P.del_flag = 1", id);

        static Task<HttpResponseMessage> Search(HttpClient client, Dictionary<string, string> fields) => WebFactory.PostForm(client, "/flow/query", fields);

        /// <summary>The post of a run's button (Delete, Move to the bin, Restore), with the token of the page that shows it.</summary>
        static async Task<string> Click(HttpClient client, string url) => await (await WebFactory.PostForm(client, url, new(), "/flow/query")).Content.ReadAsStringAsync();

        [Fact]
        public async Task SearchFindsRunsByPartOfTheirNameOutsideTheBin()
        {
            HttpClient user = await web.SignIn("user", "user123");
            (long id, string name) = NewRun("Trip to Oslo");
            (_, string binned) = NewRun("Trip to Oslo", binned: 1);
            // The query page is expected to show today's date in the yyyy-M-d form, with month and
            // day unpadded.
            Assert.Contains(DateTime.Today.ToString("yyyy-M-d"), await user.GetStringAsync("/flow/query"));
            // "Trip to Oslo" has 12 characters, so name[9..] drops "Trip to O" and searches for
            // "slo " plus the unique suffix, a middle part of the name that only this run has.
            string html = await (await Search(user, new() { ["run_name"] = name[9..], ["flow_id"] = "1" })).Content.ReadAsStringAsync();
            Assert.Contains("<td>" + id + "</td><td>" + name + "</td>", html);
            // The binned run shares the prefix but not the suffix, so exactly one match is
            // expected.
            Assert.Contains("1 run(s) found", html);
            // "to Oslo" matches both runs' names, so the binned run's absence shows that the
            // search leaves out binned runs.
            Assert.DoesNotContain(binned, await (await Search(user, new() { ["run_name"] = "to Oslo" })).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TheDeleteLinkShowsToTheAdministratorAndTheCreatorOnly()
        {
            HttpClient user = await web.SignIn("user", "user123");
            HttpClient admin = await web.SignIn("admin", "admin123");
            (long id, _) = NewRun("Admin run", user: "1");
            Dictionary<string, string> fields() => new() { ["run_id"] = id.ToString() };
            Assert.DoesNotContain("/flow/query/delete?run_id=" + id, await (await Search(user, fields())).Content.ReadAsStringAsync());
            Assert.Contains("/flow/query/delete?run_id=" + id, await (await Search(admin, fields())).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task DeleteRemovesTheRunWithItsStepsAndKeepsTheFlowsSteps()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            (long id, _) = NewRun("Expenses");
            // A step copied for this run (run_id set), which must be removed together with the
            // run.
            SqlDb.Execute("INSERT INTO flow_process (FLOW_ID, PRCS_ID, PRCS_NAME, run_id) VALUES (1, 1, 'Apply', @0)", id);
            // A plain GET on the delete link must leave the run in place; only the post below
            // deletes it.
            await admin.GetStringAsync("/flow/query/delete?run_id=" + id);
            Assert.Equal(1, Count("SELECT COUNT(*) FROM flow_run WHERE RUN_ID = @0", id));
            await Click(admin, "/flow/query/delete?run_id=" + id);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM flow_run WHERE RUN_ID = @0", id) + Count("SELECT COUNT(*) FROM flow_run_process WHERE RUN_ID = @0", id)
                + Count("SELECT COUNT(*) FROM flow_process WHERE run_id = @0", id));
            // Flow 1's own steps, those with no run_id, are expected to number three and to
            // survive when a run is deleted.
            Assert.Equal(3, Count("SELECT COUNT(*) FROM flow_process WHERE FLOW_ID = @0 AND run_id IS NULL", 1));
        }

        [Fact]
        public async Task DeleteRefusesAUserWhoNeitherBeganTheRunNorIsAnAdministrator()
        {
            HttpClient user = await web.SignIn("user", "user123");
            (long id, _) = NewRun("Admin's trip", user: "1");
            // The refusal comes back as this text key, and the run's step row is counted to show
            // that nothing was deleted.
            Assert.Contains("you_do_not_have_permission_to_delete_flows", await Click(user, "/flow/query/delete?run_id=" + id));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM flow_run_process WHERE RUN_ID = @0", id));
        }

        [Fact]
        public async Task DeleteWithoutARunDeletesNoRun()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            (long id, _) = NewRun("Kept");
            // A post with no run_id must not delete any run; the run seeded above shows this by
            // surviving.
            await Click(admin, "/flow/query/delete");
            Assert.Equal(1, Count("SELECT COUNT(*) FROM flow_run WHERE RUN_ID = @0", id));
        }

        [Fact]
        public async Task ARunOfAnAttendanceRecordIsNeitherDeletedNorBinned()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            (long id, _) = NewRun("Leave for attendance");
            // An attendance record pointing at the run must block both deleting it and putting it
            // in the bin.
            SqlDb.Execute("INSERT INTO attendance_manage (run_id) VALUES (@0)", id);
            await Click(admin, "/flow/query/delete?run_id=" + id);
            await Click(admin, "/flow/recover/delete?id_str=" + id);
            Assert.Equal(1, Count("SELECT COUNT(*) FROM flow_run WHERE RUN_ID = @0 AND del_flag = 0", id));
        }

        [Fact]
        public async Task BinPutsTheRunsAndTheirStepsInTheBin()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            (long first, _) = NewRun("Purchase");
            (long second, _) = NewRun("Purchase");
            // The id list ends with a comma, as the page builds it; the GET must not bin anything.
            await admin.GetStringAsync("/flow/recover/delete?id_str=" + first + "," + second + ",");
            Assert.Equal(0, Binned(first) + Binned(second));
            await Click(admin, "/flow/recover/delete?id_str=" + first + "," + second + ",");
            Assert.Equal(2, Binned(first) + Binned(second));
        }

        [Fact]
        public async Task TheBinListsThisMonthsBinnedRunsAndSearchesOtherDates()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            (_, string now) = NewRun("Binned now", binned: 1);
            (_, string open) = NewRun("Not binned");
            // Going to the 1st of this month and then three days back always lands in the previous
            // month, whatever today's day is.
            DateTime lastMonth = DateTime.Today.AddDays(1 - DateTime.Today.Day).AddDays(-3);
            (_, string old) = NewRun("Binned last month", binned: 1, time: lastMonth);
            // With no query the bin page lists only this month's binned runs, so the run binned
            // now appears and the unbinned run and last month's run do not.
            string html = await admin.GetStringAsync("/flow/recover");
            Assert.Contains(now, html);
            Assert.DoesNotContain(open, html);
            Assert.DoesNotContain(old, html);
            // Setting both dates to last month's day narrows the Query handler to that single day,
            // and the post carries the bin page's token.
            html = await (await WebFactory.PostForm(admin, "/flow/recover?handler=Query", new()
            {
                ["begin_date"] = lastMonth.ToString("yyyy-M-d"), ["end_date"] = lastMonth.ToString("yyyy-M-d"), ["run_name"] = "Binned", ["flow_id"] = "1"
            }, "/flow/recover")).Content.ReadAsStringAsync();
            Assert.Contains(old, html);
            Assert.DoesNotContain(now, html);
        }

        [Fact]
        public async Task RestoreTakesTheChosenRunsOutOfTheBin()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            (long id, _) = NewRun("Restore me", binned: 1);
            // Recove is the handler's name as the page spells it; here the id list has no trailing
            // comma.
            string html = await (await WebFactory.PostForm(admin, "/flow/recover?handler=Recove", new() { ["id_str"] = id.ToString() }, "/flow/recover")).Content.ReadAsStringAsync();
            Assert.Contains("Restored.", html);
            // The count is 1 only if the run and its one step are both back at del_flag 0.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM flow_run R JOIN flow_run_process P ON P.RUN_ID = R.RUN_ID WHERE R.RUN_ID = @0 AND R.del_flag = 0 AND P.del_flag = 0", id));
        }

        [Fact]
        public async Task RestoreByLinkTakesAnIdListWithATrailingComma()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            (long id, _) = NewRun("Restore by link", binned: 1);
            // As with binning, the GET leaves the run in the bin; the post then restores it even
            // with a trailing comma in the list.
            await admin.GetStringAsync("/flow/recover/recover?id_str=" + id + ",");
            Assert.Equal(1, Binned(id));
            await Click(admin, "/flow/recover/recover?id_str=" + id + ",");
            Assert.Equal(0, Binned(id));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM flow_run WHERE RUN_ID = @0 AND del_flag = 0", id));
        }
    }
}
