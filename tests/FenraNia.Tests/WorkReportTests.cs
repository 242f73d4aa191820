/*
 * Integration tests for the work report pages, run through a signed-in HttpClient against the web
 * fixture, with each result checked in the page HTML, a redirect Location or the OaSocial and
 * OaFile rows read back by SqlDb. Send is the shared setup: admin posts the new-report form to the
 * user and gets back the new OaSocial id. The tests then hit the list, query, read, sent and
 * delete URLs as admin (the sender) or user (the receiver). Deletes are checked through the two
 * per-side flags and through which lists still show the report.
 */
using System.Text.RegularExpressions;
using FenraNia.Code;
using Xunit;

namespace FenraNia.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share the WebFactory fixture and do not run in parallel with
    /// each other, so they all work on the same database.
    /// </summary>
    [Collection("web")]
    public class WorkReportTests(WebFactory web)
    {
        /// <summary>Sends a report through office/workreport/new, with the files put in OaFile under its temp id.</summary>
        async Task<long> Send(string strTitle, string strType = "4", params string[] files)
        {
            // The form is fetched first because the post needs its antiforgery token and the temp
            // id that the page hands out.
            HttpClient admin = await web.SignIn("admin", "admin123");
            string html = await admin.GetStringAsync("/office/workreport/new");
            string strGuid = Regex.Match(html, "name=\"strTempGuid\" value=\"([^\"]+)\"").Groups[1].Value;
            // Files are inserted under the temp id before the post, so that saving the report can
            // find them and link them to the new row.
            foreach (string strFile in files)
                SqlDb.Execute("INSERT INTO OaFile (OaTitle, OaMemo1, AIOaGuid, OaFrameId) VALUES (@0, '2048', @1, 'frame')", strFile, strGuid);
            HttpResponseMessage response = await admin.PostAsync("/office/workreport/new", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["__RequestVerificationToken"] = WebFactory.Token(html), ["ToId"] = "2", ["strReportTitle"] = strTitle,
                ["strReportType"] = strType, ["strReportContent"] = "Body of " + strTitle, ["strTempGuid"] = strGuid
            }));
            // A successful send redirects to the query page; any other outcome fails here instead
            // of returning a wrong id.
            Assert.Equal("/office/workreport/query", response.Headers.Location.ToString());
            // MAX(OaId) resolves a title sent more than once in the shared database to a single
            // row.
            return Convert.ToInt64(SqlDb.Scalar("SELECT MAX(OaId) FROM OaSocial WHERE OaTitle = @0", strTitle));
        }

        static async Task<string> Query(HttpClient client, string strUrl, string strReadFlag = "", string strSender = "")
        {
            // strType 0, empty dates and the given read flag and sender are posted as the query
            // form; an empty read flag still lists unread reports, as later tests rely on.
            HttpResponseMessage response = await WebFactory.PostForm(client, strUrl, new() { ["strType"] = "0", ["strReadFlag"] = strReadFlag, ["strBeginDate"] = "", ["strEndDate"] = "", ["ToId"] = strSender });
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>The post of a list's Delete button, with the token of the user's list.</summary>
        static Task<HttpResponseMessage> Delete(HttpClient client, string url) => WebFactory.PostForm(client, url, new(), "/office/workreport");

        /// <summary>
        /// admin sends every report in these tests and user, with ToId 2, receives it.
        /// </summary>
        Task<HttpClient> Admin() => web.SignIn("admin", "admin123");
        Task<HttpClient> User() => web.SignIn("user", "user123");

        [Fact]
        public async Task IndexListsTheUsersOwnReportsNewestFirst()
        {
            long id = await Send("Older own report");
            // This sets a fixed creation time on the first report; the assertion below expects it
            // to list after the second one.
            SqlDb.Execute("UPDATE OaSocial SET OaCreateTime = '250101080000' WHERE OaId = @0", id);
            await Send("Newer own report");
            string html = await (await Admin()).GetStringAsync("/office/workreport");
            Assert.True(html.IndexOf("Body of Newer own report") < html.IndexOf("Body of Older own report"));
            // The index page offers a delete link that carries the report id.
            Assert.Contains("/office/workreport/delete?id=" + id, html);
        }

        [Fact]
        public async Task NewSendsTheReportAndLinksTheFilesOfItsTempId()
        {
            long id = await Send("Report with files", "5", "notes.txt", "plan.pdf");
            // The row reads sender 1 (admin), receiver 2, the posted type 5 in OaAction, and read
            // flag 0.
            Assert.Equal("1 2 5 0", string.Join(" ", SqlDb.Query("SELECT OaFromUser, OaToUser, OaAction, OaReadFlag FROM OaSocial WHERE OaId = @0", id).Rows[0].ItemArray));
            // Both temp files now point at the report through ColumnKey.
            Assert.Equal(2L, SqlDb.Scalar("SELECT COUNT(*) FROM OaFile WHERE ColumnKey = @0", id));
            // The caption ends with one file entry whose size comes from OaMemo1 and whose face2
            // comes from OaFrameId; the trailing $ checks only the last entry, which may be either
            // file.
            Assert.Matches(@"\[file:(notes\.txt|plan\.pdf);size:2048;rfid:\d+;face1:00000001;face2:frame\|\]$", SqlDb.Scalar("SELECT OaCaption FROM OaSocial WHERE OaId = @0", id).ToString());
            string html = await Query(await User(), "/office/workreport/query");
            // 2048 bytes show as 2 KB next to the file name in the receiver's list.
            Assert.Contains("notes.txt(2 KB)", html);
        }

        [Fact]
        public async Task AFileNameShowsAsWrittenInTheReceivedAndTheSentList()
        {
            await Send("Report with a named file", "4", "R&D <draft>.txt");
            // The name's &, < and > come out HTML-encoded, so it shows as typed in both lists.
            Assert.Contains("R&amp;D &lt;draft&gt;.txt(2 KB)", await Query(await User(), "/office/workreport/query"));
            Assert.Contains("R&amp;D &lt;draft&gt;.txt(2 KB)", await (await Admin()).GetStringAsync("/office/workreport/sent"));
        }

        [Fact]
        public async Task QueryShowsTheFilterThenFindsReceivedReportsBySenderAndDate()
        {
            await Send("Found by sender");
            HttpClient user = await User();
            // A GET with readStatus=0 shows the filter form rather than results.
            Assert.Contains("Unread reports", await user.GetStringAsync("/office/workreport/query?readStatus=0"));
            // The sender filter also takes the display name, and the date window from one day back
            // to one day ahead in UTC covers a report sent now.
            string html = await (await WebFactory.PostForm(user, "/office/workreport/query", new() { ["strBeginDate"] = DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd"), ["strEndDate"] = DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-dd"), ["ToId"] = "Administrator" })).Content.ReadAsStringAsync();
            Assert.Contains("Found by sender", html);
            // ToId 2 filters on the user, who did not send the report, so it drops out.
            Assert.DoesNotContain("Found by sender", await Query(user, "/office/workreport/query", strSender: "2"));
            // A begin date two days ahead excludes a report created today.
            Assert.DoesNotContain("Found by sender", await (await WebFactory.PostForm(user, "/office/workreport/query", new() { ["strBeginDate"] = DateTime.UtcNow.AddDays(2).ToString("yyyy-MM-dd") })).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ReadMarksTheReportReadAndGoesToTheQuery()
        {
            long id = await Send("Report to read");
            HttpResponseMessage response = await (await User()).GetAsync("/office/workreport/read?id=" + id + "&pager=1");
            // The read redirect keeps the pager value and appends readArticle with the id.
            Assert.EndsWith("&pager=1&readArticle=" + id, response.Headers.Location.ToString());
            Assert.Equal("1", SqlDb.Scalar("SELECT OaReadFlag FROM OaSocial WHERE OaId = @0", id));
        }

        [Fact]
        public async Task DeleteHidesTheReportOnTheUsersSideAndGoesBackToTheList()
        {
            long id = await Send("Report to delete");
            HttpClient admin = await Admin();
            // A plain GET of the delete URL leaves both flags unchanged; only the posted form sets
            // one.
            await admin.GetAsync("/office/workreport/delete?id=" + id + "&pager=2");
            Assert.Equal("0 0", string.Join(" ", SqlDb.Query("SELECT OaDeleteFromFlag, OaDeleteToFlag FROM OaSocial WHERE OaId = @0", id).Rows[0].ItemArray));
            HttpResponseMessage response = await Delete(admin, "/office/workreport/delete?id=" + id + "&pager=2");
            // After the post the user returns to the same page of their list.
            Assert.Equal("/office/workreport?pager=2", response.Headers.Location.ToString());
            // Only OaDeleteFromFlag is set, because admin is this report's sender.
            Assert.Equal("1 0", string.Join(" ", SqlDb.Query("SELECT OaDeleteFromFlag, OaDeleteToFlag FROM OaSocial WHERE OaId = @0", id).Rows[0].ItemArray));
            Assert.DoesNotContain("Body of Report to delete", await admin.GetStringAsync("/office/workreport"));
        }

        [Fact]
        public async Task SentListsTheUsersSentReportsAndReadGoesToTheQuery()
        {
            await Send("Listed as sent");
            HttpClient admin = await Admin();
            Assert.Contains("Listed as sent", await admin.GetStringAsync("/office/workreport/sent"));
            HttpResponseMessage response = await admin.GetAsync("/office/workreport/sent?read=7&pager=2");
            // Reading from the sent list redirects to the query page in send mode, keeping pager
            // and adding a #list anchor with the id.
            Assert.Equal("/office/workreport/query?send=1&pager=2#list7", response.Headers.Location.ToString());
        }

        [Fact]
        public async Task SentReadOpensTheReportThroughSent()
        {
            // sent/read turns id into the read parameter of the sent list, which then redirects as
            // in the test above.
            HttpResponseMessage response = await (await Admin()).GetAsync("/office/workreport/sent/read?id=7&pager=2");
            Assert.Equal("/office/workreport/sent?read=7&pager=2", response.Headers.Location.ToString());
        }

        [Fact]
        public async Task SentDeleteSetsTheSendersFlag()
        {
            long id = await Send("Sent and deleted");
            HttpClient admin = await Admin();
            // Here too a GET changes no flag.
            await admin.GetAsync("/office/workreport/sent/delete?id=" + id + "&pager=1");
            Assert.Equal("0 0", string.Join(" ", SqlDb.Query("SELECT OaDeleteFromFlag, OaDeleteToFlag FROM OaSocial WHERE OaId = @0", id).Rows[0].ItemArray));
            // The delete form on the sent page is submitted; its action is written with &amp; as
            // it stands in the markup.
            await WebFactory.SendForm(admin, "/office/workreport/sent", "/office/workreport/sent/delete?id=" + id + "&amp;", new());
            Assert.Equal("1 0", string.Join(" ", SqlDb.Query("SELECT OaDeleteFromFlag, OaDeleteToFlag FROM OaSocial WHERE OaId = @0", id).Rows[0].ItemArray));
            Assert.DoesNotContain("Sent and deleted", await admin.GetStringAsync("/office/workreport/sent"));
        }

        [Fact]
        public async Task AReportShowsInTheReceiversAndTheSendersListsOnly()
        {
            await Send("Seen by two");
            HttpClient admin = await Admin(), user = await User();
            Assert.Contains("Seen by two", await Query(user, "/office/workreport/query"));
            // send=1 makes the query list reports the signed-in user sent, not received.
            Assert.Contains("Seen by two", await Query(admin, "/office/workreport/query?send=1"));
            Assert.Contains("Seen by two", await admin.GetStringAsync("/office/workreport/sent"));
            Assert.Contains("Body of Seen by two", await admin.GetStringAsync("/office/workreport"));
            // These four checks confirm that neither party sees the report on the other side's
            // pages.
            Assert.DoesNotContain("Seen by two", await Query(admin, "/office/workreport/query"));
            Assert.DoesNotContain("Seen by two", await Query(user, "/office/workreport/query?send=1"));
            Assert.DoesNotContain("Seen by two", await user.GetStringAsync("/office/workreport/sent"));
            Assert.DoesNotContain("Seen by two", await user.GetStringAsync("/office/workreport"));
        }

        [Fact]
        public async Task OnceReadTheReadFilterListsItAndTheUnreadOneDoesNot()
        {
            long id = await Send("Read filter report");
            HttpClient user = await User();
            Assert.Contains("Read filter report", await Query(user, "/office/workreport/query", "0"));
            Assert.DoesNotContain("Read filter report", await Query(user, "/office/workreport/query", "1"));
            // Reading the report sets OaReadFlag to 1, which moves it from the "0" result set to
            // the "1" set.
            await user.GetAsync("/office/workreport/read?id=" + id + "&pager=1");
            Assert.Contains("Read filter report", await Query(user, "/office/workreport/query", "1"));
            Assert.DoesNotContain("Read filter report", await Query(user, "/office/workreport/query", "0"));
        }

        [Fact]
        public async Task ATypeOtherThanDailyToYearlyIsStoredAsZero()
        {
            // Type 7 is stored as sent, while 9 and the non-numeric "x" both end up as 0 in
            // OaAction.
            Assert.Equal("7", SqlDb.Scalar("SELECT OaAction FROM OaSocial WHERE OaId = @0", await Send("Yearly report", "7")));
            Assert.Equal("0", SqlDb.Scalar("SELECT OaAction FROM OaSocial WHERE OaId = @0", await Send("Odd type report", "9")));
            Assert.Equal("0", SqlDb.Scalar("SELECT OaAction FROM OaSocial WHERE OaId = @0", await Send("Text type report", "x")));
        }

        [Fact]
        public async Task ADeleteOnOneSideLeavesTheReportInTheOthersList()
        {
            long id = await Send("Deleted by the receiver");
            HttpClient admin = await Admin(), user = await User();
            // The receiver's delete flags only their side, so the report stays in the sender's
            // sent list.
            await Delete(user, "/office/workreport/delete?id=" + id + "&pager=1");
            Assert.DoesNotContain("Deleted by the receiver", await Query(user, "/office/workreport/query"));
            Assert.Contains("Deleted by the receiver", await admin.GetStringAsync("/office/workreport/sent"));
            long other = await Send("Deleted by the sender");
            // The sender's delete from the sent list likewise leaves the report in the receiver's
            // query results.
            await Delete(admin, "/office/workreport/sent/delete?id=" + other + "&pager=1");
            Assert.Contains("Deleted by the sender", await Query(user, "/office/workreport/query"));
        }
    }
}
