/*
 * Tests of the meeting pages under /office/meeting, run against the shared web host as the
 * signed-in "user" account. Each test seeds its own room and meetings straight into the database
 * through the static helpers, requests a page or posts a form, and then checks the rendered HTML
 * or the stored rows. The minutes tests imitate an upload by writing a file into the temp folder
 * named by the form's strTempGuid before posting. Those tests also rely on the order record, then
 * info or record_edit, because the minutes must exist first.
 */
using System.Text.RegularExpressions;
using Brasator.Framework;
using FenraNia.Code;
using Xunit;

namespace FenraNia.Tests
{
    /// <summary>office/meeting: the meetings that meeting management keeps, as the users see them, and their minutes.</summary>
    [Collection("web")]
    public class MeetingTests(WebFactory web)
    {
        /// <summary>
        /// Inserts a room and returns its new id; the INSERT and LAST_INSERT_ID run as one command,
        /// so the id comes from the same connection.
        /// </summary>
        static int Room(string name) =>
            Convert.ToInt32(SqlDb.Scalar("INSERT INTO tbm_meeting_room (room_name) VALUES (@0); SELECT LAST_INSERT_ID()", name));

        /// <summary>A meeting booked by the administrator for the users (attendee) and departments (to) listed "1-2".</summary>
        static long Book(string title, int room, string begin, string attendee = "2", string to = "") =>
            Convert.ToInt64(SqlDb.Scalar("INSERT INTO tbm_meeting_mgmt (room_id, attendee, to_content, start_date, start_time, end_time, title, from_user_id, from_dept_id)"
                + " VALUES (@0, @1, @2, @3, @3, DATE_ADD(@3, INTERVAL 1 HOUR), @4, 'U1', 1); SELECT LAST_INSERT_ID()", room, attendee, to, DateTime.Parse(begin), title));

        /// <summary>
        /// Reads a hidden input's value from the page, but only where the markup has name="…"
        /// directly before value="…"; if nothing matches, the group yields an empty string.
        /// </summary>
        static string Field(string html, string name) =>
            Regex.Match(html, "name=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value;

        /// <summary>
        /// Posts the fields as a form through WebFactory.PostForm and returns the response body as
        /// text.
        /// </summary>
        static async Task<string> Post(HttpClient client, string url, Dictionary<string, string> fields) =>
            await (await WebFactory.PostForm(client, url, fields)).Content.ReadAsStringAsync();

        [Fact]
        public async Task IndexListsTheMeetingsOfTheUserAndTheirDepartmentOnly()
        {
            HttpClient user = await web.SignIn("user", "user123");
            int room = Room("Index room");
            long mine = Book("Addressed to user", room, "2031-01-10 10:00");
            // Has no attendee and is addressed only to department 2, so it can appear only through
            // the user's department, shown in the Sales column below.
            Book("Addressed to Sales", room, "2031-01-11 10:00", "", "2");
            Book("Addressed to admin only", room, "2031-01-12 10:00", "1", "1");
            string html = await user.GetStringAsync("/office/meeting");
            Assert.Contains("Addressed to user", html);
            Assert.Contains("Index room", html);
            Assert.Contains("Addressed to Sales", html);
            Assert.Contains("<td>Sales</td>", html);
            // Addressed to user 1 and department 1 only, so it must not reach the signed-in user.
            Assert.DoesNotContain("Addressed to admin only", html);
            // query_id narrows the list to that single meeting, so the department meeting
            // disappears.
            html = await user.GetStringAsync("/office/meeting?query_id=" + mine);
            Assert.Contains("Addressed to user", html);
            Assert.DoesNotContain("Addressed to Sales", html);
        }

        [Fact]
        public async Task AllPagesEveryMeeting()
        {
            HttpClient user = await web.SignIn("user", "user123");
            // Addressed away from this user, yet the all pages list still shows it.
            Book("Paged meeting", Room("All room"), "2031-02-01 09:00", "1", "1");
            string html = await user.GetStringAsync("/office/meeting/all?pager=1");
            Assert.Contains("Paged meeting", html);
            // The bold 1 is the pager marking page 1 as current.
            Assert.Contains("<b>1</b>", html);
        }

        [Fact]
        public async Task QueryFindsByDateRangeAndRoom()
        {
            HttpClient user = await web.SignIn("user", "user123");
            int room = Room("Query room A"), other = Room("Query room B");
            // 2032 dates keep these meetings apart from the 2031 meetings of the other tests.
            Book("Query in range", room, "2032-03-10 10:00");
            Book("Query before range", room, "2032-03-01 10:00");
            Book("Query other room", other, "2032-03-10 11:00");
            Assert.Contains("\"text\":\"Query room B\"", await user.GetStringAsync("/office/meeting/query?handler=SelectRoom"));
            // The range 03-05 to 03-10 keeps both meetings of 03-10 (10:00 and 11:00), so the end
            // day counts in full, and drops the one on 03-01.
            string html = await Post(user, "/office/meeting/query", new() { ["strTitle"] = "Query", ["strBeginTime"] = "2032-03-05", ["strEndTime"] = "2032-03-10" });
            Assert.Contains("Query in range", html);
            Assert.Contains("Query other room", html);
            Assert.DoesNotContain("Query before range", html);
            // With only a room given, the result is limited to that room.
            html = await Post(user, "/office/meeting/query", new() { ["strTitle"] = "Query", ["intRoomId"] = other.ToString() });
            Assert.Contains("Query other room", html);
            Assert.DoesNotContain("Query in range", html);
        }

        [Fact]
        public async Task MinutesWrittenShowOnInfoAndLoadIntoRecordEdit()
        {
            HttpClient user = await web.SignIn("user", "user123");
            long id = Book("Minutes meeting", Room("Minutes room"), "2031-04-01 10:00");
            string html = await user.GetStringAsync("/office/meeting/record?id=" + id);
            Assert.Contains("Minutes meeting", html);
            string guid = Field(html, "strTempGuid");
            // Creating the folder and file stands in for an upload tied to this form's guid, so
            // the post below finds them.
            Directory.CreateDirectory(FileManager.TempFolder(guid));
            File.WriteAllText(Path.Combine(FileManager.TempFolder(guid), "agenda.txt"), "agenda");
            html = await Post(user, "/office/meeting/record?id=" + id, new() { ["strRecordContent"] = "<p>We agreed.</p>", ["strTempGuid"] = guid });
            // After a successful save the editing form is no longer rendered.
            Assert.DoesNotContain("<textarea", html);
            // The minutes are stored against the meeting and the writer, whose id is kept as 'U2'.
            Assert.Equal("<p>We agreed.</p>", SqlDb.Scalar("SELECT content FROM tbm_meeting_minutes WHERE foreign_id = @0 AND from_user_id = 'U2'", id));
            html = await user.GetStringAsync("/office/meeting/info?id=" + id);
            Assert.Contains("<p>We agreed.</p>", html);
            Assert.Contains("Minutes room", html);
            html = await user.GetStringAsync("/office/meeting/record_edit?id=" + id);
            // record_edit shows the stored HTML encoded inside the textarea and lists the uploaded
            // file, so the file was kept with the minutes.
            Assert.Contains("&lt;p&gt;We agreed.&lt;/p&gt;</textarea>", html);
            Assert.Contains("Files: agenda.txt", html);
        }

        [Fact]
        public async Task RecordRefusesEmptyMinutes()
        {
            HttpClient user = await web.SignIn("user", "user123");
            long id = Book("Empty minutes", Room("Empty room"), "2031-04-02 10:00");
            // Whitespace-only content is refused with the page text PageText0268, and no row is
            // written.
            Assert.Contains("PageText0268", await Post(user, "/office/meeting/record?id=" + id, new() { ["strRecordContent"] = " " }));
            Assert.Equal(0L, Convert.ToInt64(SqlDb.Scalar("SELECT COUNT(*) FROM tbm_meeting_minutes WHERE foreign_id = @0", id)));
        }

        [Fact]
        public async Task RecordEditUpdatesTheUsersMinutesAndDropsATempFile()
        {
            HttpClient user = await web.SignIn("user", "user123");
            long id = Book("Edited minutes", Room("Edit room"), "2031-04-03 10:00");
            // Editing before any minutes exist gives "no minutes" instead of saving.
            Assert.Contains("no minutes", await Post(user, "/office/meeting/record_edit?id=" + id, new() { ["strRecordContent"] = "none yet" }));
            await Post(user, "/office/meeting/record?id=" + id, new() { ["strRecordContent"] = "First draft" });
            string guid = Field(await user.GetStringAsync("/office/meeting/record_edit?id=" + id), "strTempGuid");
            Directory.CreateDirectory(FileManager.TempFolder(guid));
            File.WriteAllText(Path.Combine(FileManager.TempFolder(guid), "old.txt"), "old");
            string url = "/office/meeting/record_edit?handler=DeleteFile&id=" + id + "&guid=" + guid + "&name=old.txt";
            // A GET of the DeleteFile handler must leave the file in place, as the next assertion
            // checks.
            await user.GetStringAsync(url);
            Assert.True(File.Exists(Path.Combine(FileManager.TempFolder(guid), "old.txt")));
            // Only the POST, sent through PostForm with the edit page as its extra argument,
            // deletes the file and answers with status 1.
            Assert.Equal("{\"status\":1}", await (await WebFactory.PostForm(user, url, new(), "/office/meeting/record_edit?id=" + id)).Content.ReadAsStringAsync());
            Assert.False(File.Exists(Path.Combine(FileManager.TempFolder(guid), "old.txt")));
            // A successful update answers with PageText0092 and replaces the first draft in place.
            Assert.Contains("PageText0092", await Post(user, "/office/meeting/record_edit?id=" + id, new() { ["strRecordContent"] = "Final text", ["strTempGuid"] = guid }));
            Assert.Equal("Final text", SqlDb.Scalar("SELECT content FROM tbm_meeting_minutes WHERE foreign_id = @0", id));
        }
    }
}
