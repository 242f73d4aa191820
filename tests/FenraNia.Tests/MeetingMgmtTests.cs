/*
 * Tests the meeting management pages as the administrator uses them: rooms, bookings, time slots,
 * attached files, minutes and editor pictures. AdminWithRoom signs in and adds a room, Book posts
 * a booking on a fixed future date, and Booked combines the two, giving each meeting its own room
 * so that the fixed date never clashes across tests. Outcomes are checked in the tbm_meeting
 * tables, on disk through tbm_meetingMgmt.FilePath and in sys_email_inbox, which is polled because
 * mail can arrive after the response. Delete handlers are first requested with GET to show they
 * change nothing, and only then posted.
 */
using FenraNia.Code;
using Xunit;

namespace FenraNia.Tests
{
    /// <summary>office/mgmt/meeting: rooms, bookings, slots, files and minutes, as the administrator keeps them.</summary>
    [Collection("web")]
    public class MeetingMgmtTests(WebFactory web)
    {
        /// <summary>
        /// Base path of the booking pages; the page names below are appended to it.
        /// </summary>
        const string Mgmt = "/office/mgmt/meeting/mgmt/";

        static async Task<string> Post(HttpClient client, string url, Dictionary<string, string> fields, string from = null) =>
            await (await WebFactory.PostForm(client, url, fields, from)).Content.ReadAsStringAsync();

        static object Scalar(string sql, params object[] args) => SqlDb.Scalar(sql, args);

        async Task<(HttpClient, int)> AdminWithRoom(string name)
        {
            HttpClient client = await web.SignIn("admin", "admin123");
            // AddRoom is posted with the room page's token.
            Assert.Contains("Successfully Added", await Post(client, "/office/mgmt/meeting/room/index?handler=AddRoom", new() { ["strRoomName"] = name, ["strCapacity"] = "8", ["strLocation"] = "Floor 2" }, "/office/mgmt/meeting/room/index"));
            // MAX picks the newest room with this name in case rows from earlier runs share it.
            return (client, Convert.ToInt32(Scalar("SELECT MAX(room_id) FROM tbm_meeting_room WHERE room_name = @0", name)));
        }

        /// <summary>
        /// By default this books 2030-01-15 from 10:00 to 11:00 for addressee 2, published.
        /// </summary>
        static async Task<string> Book(HttpClient client, int room, string title, string start = "10:00", string end = "11:00", string to = "2") =>
            await Post(client, Mgmt + "new", new() { ["ToId"] = to, ["intRoomId"] = room.ToString(), ["strStartDate"] = "2030-01-15", ["strStartTime"] = start, ["strEndTime"] = end, ["strTitle"] = title, ["strMeetingContent"] = "About " + title, ["isPublished"] = "true" });

        /// <summary>
        /// MAX picks this run's meeting in case a title repeats from earlier runs.
        /// </summary>
        static long MeetingId(string title) => Convert.ToInt64(Scalar("SELECT MAX(meeting_id) FROM tbm_meeting_mgmt WHERE title = @0", title));

        async Task<(HttpClient, long)> Booked(string title)
        {
            // A room named after the title keeps this meeting's fixed date and time from clashing
            // with other tests' bookings.
            var (client, room) = await AdminWithRoom("Room of " + title);
            await Book(client, room, title);
            return (client, MeetingId(title));
        }

        static async Task<long> Mail(string subject)
        {
            // Checks up to 120 times, 500 ms apart, for about 60 seconds in all; the delay runs
            // only after a miss, and 0 means no mail arrived.
            for (int i = 0; i < 120; i++, await Task.Delay(500))
                if (Scalar("SELECT id FROM sys_email_inbox WHERE to_id = 2 AND subject = @0", subject) is object id)
                    return Convert.ToInt64(id);
            return 0;
        }

        [Fact]
        public async Task RoomListOpens()
        {
            Assert.Contains("Meeting rooms", await (await web.SignIn("admin", "admin123")).GetStringAsync("/office/mgmt/meeting/room_list"));
        }

        [Fact]
        public async Task SettingsKeepTheLockTime()
        {
            HttpClient client = await web.SignIn("admin", "admin123");
            await Post(client, "/office/mgmt/meeting/settings/index", new() { ["intLockTime"] = "15" });
            // When the page is read again, the saved lock time shows as the field's value.
            Assert.Contains("name=\"intLockTime\" value=\"15\"", await client.GetStringAsync("/office/mgmt/meeting/settings/index"));
        }

        [Fact]
        public async Task RoomIsAddedOpenedChangedAndDeleted()
        {
            var (client, room) = await AdminWithRoom("Blue room");
            // SelectRoom returns the room as JSON.
            Assert.Contains("\"room_name\":\"Blue room\"", await client.GetStringAsync("/office/mgmt/meeting/room/index?handler=SelectRoom&intRoomId=" + room));
            await Post(client, "/office/mgmt/meeting/room/index?handler=UpdateRoom", new() { ["intRoomId"] = room.ToString(), ["strRoomName"] = "Green room", ["strCapacity"] = "12" }, "/office/mgmt/meeting/room/index");
            Assert.Equal("Green room", Scalar("SELECT room_name FROM tbm_meeting_room WHERE room_id = @0", room));
            // A GET on DeleteRoom must leave the room in place.
            await client.GetStringAsync("/office/mgmt/meeting/room/index?handler=DeleteRoom&intRoomId=" + room);
            Assert.Equal("Green room", Scalar("SELECT room_name FROM tbm_meeting_room WHERE room_id = @0", room));
            // The room is deleted through SendForm, with handler=DeleteRoom and the room id as a
            // form field.
            Assert.Contains("Successfully Deleted", await (await WebFactory.SendForm(client, "/office/mgmt/meeting/room/index", "handler=DeleteRoom", new() { ["intRoomId"] = room.ToString() })).Content.ReadAsStringAsync());
            Assert.Null(Scalar("SELECT room_id FROM tbm_meeting_room WHERE room_id = @0", room));
        }

        [Fact]
        public async Task IndexListsMeetingsWithAttendeesAndSlots()
        {
            var (client, id) = await Booked("Listed meeting");
            // Counts the meetings in rooms with lower ids. If the index lists ten a page, ordered
            // by room id, with pages counted from 0, then before / 10 is the page holding this
            // meeting; for example, 25 earlier meetings give page 2.
            object before = Scalar("SELECT COUNT(*) FROM tbm_meeting_mgmt WHERE room_id < (SELECT room_id FROM tbm_meeting_mgmt WHERE meeting_id = @0)", id);
            string html = await client.GetStringAsync(Mgmt + "index?pager=" + Convert.ToInt64(before) / 10);
            Assert.Contains("Listed meeting</a>", html);
            // Addressee 2 appears as Ordinary User in the attendee column.
            Assert.Contains("<td>Ordinary User</td>", html);
            // The slot data is embedded as HTML-encoded JSON, hence the &quot; entities.
            Assert.Contains("&quot;start_time&quot;:&quot;10:00&quot;", html);
            Assert.Contains("Room of Listed meeting", await client.GetStringAsync(Mgmt + "index?handler=SelectRoom"));
        }

        [Fact]
        public async Task OverlappingBookingIsRefusedAndUnsaved()
        {
            var (client, room) = await AdminWithRoom("Busy room");
            await Book(client, room, "First booking");
            // HtmlEncoder.Default turns the non-ASCII message into character references, the form
            // in which it is expected in the page.
            Assert.Contains(System.Text.Encodings.Web.HtmlEncoder.Default.Encode("會議室資源牴觸!!"), await Book(client, room, "Clashing booking", "10:30", "11:30"));
            // The clashing booking, 10:30 to 11:30 against 10:00 to 11:00, must not be saved.
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM tbm_meeting_mgmt WHERE title = 'Clashing booking'"));
            // 11:00 to 12:00 starts just as the first booking ends and is accepted, so bookings
            // that only touch do not clash.
            Assert.Contains(System.Text.Encodings.Web.HtmlEncoder.Default.Encode("會議申請成功!!"), await Book(client, room, "Later booking", "11:00", "12:00"));
        }

        [Fact]
        public async Task MultiDayBookingRunsToItsEndAndMeetsClashes()
        {
            var (client, room) = await AdminWithRoom("Long room");
            await Book(client, room, "Day meeting");
            // In multi-day mode strEndTime carries both a date and a time; the 14th at 09:00 to
            // the 16th at 17:00 covers the day meeting on the 15th.
            Dictionary<string, string> fields = new() { ["ToId"] = "2", ["intRoomId"] = room.ToString(), ["IsMultiDay"] = "true", ["strStartDate"] = "2030-01-14", ["strStartTime"] = "09:00", ["strEndTime"] = "2030-01-16 17:00", ["strTitle"] = "Long meeting" };
            Assert.Contains(System.Text.Encodings.Web.HtmlEncoder.Default.Encode("會議室資源牴觸!!"), await Post(client, Mgmt + "new", fields));
            // Moving it to the 20th through the 22nd clears the day meeting.
            fields["strStartDate"] = "2030-01-20";
            fields["strEndTime"] = "2030-01-22 17:00";
            Assert.Contains(System.Text.Encodings.Web.HtmlEncoder.Default.Encode("會議申請成功!!"), await Post(client, Mgmt + "new", fields));
            // The end is stored as the full date and time from strEndTime.
            Assert.Equal(new DateTime(2030, 1, 22, 17, 0, 0), Scalar("SELECT end_time FROM tbm_meeting_mgmt WHERE title = 'Long meeting'"));
        }

        [Fact]
        public async Task BookingMailsItsAddressees()
        {
            await Booked("Mailed meeting");
            // Booking sends addressee 2 a mail with this subject.
            Assert.NotEqual(0, await Mail("Meeting minutes: Mailed meeting"));
        }

        [Fact]
        public async Task EditShowsTheMeetingAndSavesIt()
        {
            var (client, id) = await Booked("Edited meeting");
            string html = await client.GetStringAsync(Mgmt + "edit?id=" + id + "&pager=0");
            Assert.Contains("name=\"strTitle\" value=\"Edited meeting\"", html);
            Assert.Contains("name=\"Attendee\" value=\"2\" /> Ordinary User", html);
            // The slot id read from the edit page must be the meeting's only schedule row.
            string slot = System.Text.RegularExpressions.Regex.Match(html, "name=\"intScheduleId\" value=\"(\\d+)\"").Groups[1].Value;
            Assert.Equal(Scalar("SELECT schedule_id FROM tbm_meeting_mgmt_Schedule WHERE meeting_id = @0", id).ToString(), slot);
            // The edit moves the meeting to 09:15–10:45 on a new day and posts the slot with the
            // same times.
            await Post(client, Mgmt + "edit?id=" + id + "&pager=0", new() { ["Attendee"] = "1-2", ["ToId"] = "2", ["intRoomId"] = "0", ["IsMultiDay"] = "false", ["strStartDate"] = "2030-02-01",
                ["strStartTime"] = "09:15", ["strEndTime"] = "10:45", ["intScheduleId"] = slot, ["strScheduleStartDate"] = "2030-02-01", ["strScheduleStartTime"] = "09:15", ["strScheduleEndTime"] = "10:45",
                ["strTitle"] = "Renamed meeting", ["isPublished"] = "true" }, Mgmt + "edit?id=" + id);
            // end_time combines the new date with the new end time.
            Assert.Equal(new DateTime(2030, 2, 1, 10, 45, 0), Scalar("SELECT end_time FROM tbm_meeting_mgmt WHERE meeting_id = @0", id));
            Assert.Equal("09:15", Scalar("SELECT start_time FROM tbm_meeting_mgmt_Schedule WHERE schedule_id = @0", slot));
            // ToId 2 is expected to be stored by the name Sales.
            Assert.Equal("Sales", Scalar("SELECT to_name FROM tbm_meeting_mgmt WHERE meeting_id = @0", id));
        }

        [Fact]
        public async Task SlotsAreAddedOpenedChangedListedAndDeleted()
        {
            var (client, id) = await Booked("Slotted meeting");
            await Post(client, Mgmt + "edit?handler=AddSchedule&id=" + id, new() { ["strScheduleStartDate"] = "2030-01-16", ["strScheduleStartTime"] = "14:00", ["strScheduleEndTime"] = "15:00", ["strMeetingAgenda"] = "Day two" }, Mgmt + "edit?id=" + id);
            // The new slot is found by its agenda text.
            long slot = Convert.ToInt64(Scalar("SELECT schedule_id FROM tbm_meeting_mgmt_Schedule WHERE schedule_agenda = 'Day two'"));
            Assert.Contains("\"schedule_agenda\":\"Day two\"", await client.GetStringAsync(Mgmt + "edit?handler=SelectSchedule&intScheduleId=" + slot));
            await Post(client, Mgmt + "edit?handler=UpdateSchedule&id=" + id, new() { ["intScheduleId"] = slot.ToString(), ["strScheduleStartDate"] = "2030-01-16", ["strScheduleStartTime"] = "14:30", ["strScheduleEndTime"] = "15:30", ["strMeetingAgenda"] = "Day two b" }, Mgmt + "edit?id=" + id);
            // The schedule list shows the updated times and agenda.
            Assert.Contains("<td>14:30 - 15:30</td><td>Day two b</td>", await client.GetStringAsync(Mgmt + "schedule_list?id=" + id));
            // A GET on DeleteSchedule leaves the slot in place.
            await client.GetStringAsync(Mgmt + "edit?handler=DeleteSchedule&intScheduleId=" + slot);
            Assert.NotNull(Scalar("SELECT schedule_id FROM tbm_meeting_mgmt_Schedule WHERE schedule_id = @0", slot));
            // Posting the slot id to the schedule list deletes the slot.
            await WebFactory.SendForm(client, Mgmt + "schedule_list?id=" + id, "intScheduleId=" + slot + "&", new());
            Assert.Null(Scalar("SELECT schedule_id FROM tbm_meeting_mgmt_Schedule WHERE schedule_id = @0", slot));
        }

        [Fact]
        public async Task OneMeetingsSlotsStayOutOfAnothers()
        {
            var (client, id) = await Booked("Own slots");
            var (_, other) = await Booked("Other slots");
            await Post(client, Mgmt + "edit?handler=AddSchedule&id=" + other, new() { ["strScheduleStartDate"] = "2030-01-17", ["strScheduleStartTime"] = "08:00", ["strScheduleEndTime"] = "09:00", ["strMeetingAgenda"] = "Foreign slot" }, Mgmt + "edit?id=" + other);
            // A slot added to the other meeting must not appear in this meeting's list.
            Assert.DoesNotContain("Foreign slot", await client.GetStringAsync(Mgmt + "schedule_list?id=" + id));
            Assert.Contains("Foreign slot", await client.GetStringAsync(Mgmt + "schedule_list?id=" + other));
        }

        [Fact]
        public async Task FileIsUploadedAndDeleted()
        {
            var (client, id) = await Booked("Filed meeting");
            string html = await client.GetStringAsync(Mgmt + "edit?id=" + id);
            // Each call builds the edit form from the page's token, the meeting's fields, a fresh
            // strTempGuid and one file with the given name.
            MultipartFormDataContent Form(string name) => new MultipartFormDataContent
            {
                { new StringContent(WebFactory.Token(html)), "__RequestVerificationToken" }, { new StringContent("Filed meeting"), "strTitle" }, { new StringContent("2030-01-15"), "strStartDate" },
                { new StringContent("10:00"), "strStartTime" }, { new StringContent("11:00"), "strEndTime" }, { new StringContent(Guid.NewGuid().ToString("N")), "strTempGuid" },
                { new ByteArrayContent("agenda"u8.ToArray()), "files", name }
            };
            await client.PostAsync(Mgmt + "edit?id=" + id, Form("tool.exe"));
            // A file named tool.exe is refused and leaves no attach row.
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM tbm_meeting_mgmt_attach WHERE foreign_id = @0", id));
            await client.PostAsync(Mgmt + "edit?id=" + id, Form("agenda.txt"));
            Assert.Contains("<li>agenda.txt", await client.GetStringAsync(Mgmt + "edit?id=" + id));
            object attach = Scalar("SELECT attach_id FROM tbm_meeting_mgmt_attach WHERE foreign_id = @0", id);
            // FilePath gives the place on disk of the stored file_id for fenrania.
            string path = global::Code.tbm_meetingMgmt.FilePath("fenrania", Scalar("SELECT file_id FROM tbm_meeting_mgmt_attach WHERE foreign_id = @0", id).ToString());
            Assert.True(File.Exists(path));
            // A GET on DeleteFile leaves the file in place.
            await client.GetStringAsync(Mgmt + "edit?handler=DeleteFile&id=" + id + "&attach_id=" + attach);
            // Posting the attach id under the next meeting's id answers Data not found, and the
            // file stays on disk.
            Assert.Contains("Data not found", await Post(client, Mgmt + "edit?handler=DeleteFile&id=" + (id + 1) + "&attach_id=" + attach, new(), Mgmt + "edit?id=" + (id + 1)));
            Assert.True(File.Exists(path));
            // Only this post, made under the meeting that owns the file, removes it from disk.
            Assert.Contains("Successfully deleted", await (await WebFactory.SendForm(client, Mgmt + "edit?id=" + id, "handler=DeleteFile", new())).Content.ReadAsStringAsync());
            Assert.False(File.Exists(path));
        }

        [Fact]
        public async Task HomePictureIsTheRoomsPhoto()
        {
            HttpResponseMessage response = await (await web.SignIn("user", "user123")).GetAsync(Mgmt + "edit?handler=HomePicture&id=4");
            Assert.Equal("image/png", response.Content.Headers.ContentType.MediaType);
            // The response must match, byte for byte, the image under the output directory's
            // ../uploads folder.
            Assert.Equal(File.ReadAllBytes(AppContext.BaseDirectory + "../uploads/homepath/meetingPhoto/meetingRoomSmallC.png"), await response.Content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task DeleteRemovesTheMeetingWithItsSlots()
        {
            var (client, id) = await Booked("Deleted meeting");
            // A GET on delete leaves the meeting in place.
            await client.GetStringAsync(Mgmt + "delete?id=" + id + "&pager=2");
            Assert.NotNull(Scalar("SELECT meeting_id FROM tbm_meeting_mgmt WHERE meeting_id = @0", id));
            HttpResponseMessage response = await WebFactory.PostForm(client, Mgmt + "delete?id=" + id + "&pager=2", new(), Mgmt + "index");
            // After deleting, the redirect keeps the pager value the delete was called with.
            Assert.Equal("./index?pager=2", response.Headers.Location.OriginalString);
            // The meeting's slots are removed along with it.
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM tbm_meeting_mgmt_Schedule WHERE meeting_id = @0", id));
            Assert.Null(Scalar("SELECT meeting_id FROM tbm_meeting_mgmt WHERE meeting_id = @0", id));
        }

        [Fact]
        public async Task QueryFindsByTitleAndRoom()
        {
            var (client, room) = await AdminWithRoom("Queried room");
            // Booked with ToId "2-D1", for which the query is expected to show Administration.
            await Book(client, room, "Queried meeting", to: "2-D1");
            // The query dates use slashes, and the range covers the booking on 2030-01-15.
            Dictionary<string, string> fields = new() { ["strTitle"] = "Queried", ["intRoomId"] = room.ToString(), ["strBeginTime"] = "2030/01/01", ["strEndTime"] = "2030/01/31" };
            string html = await Post(client, Mgmt + "query", fields);
            Assert.Contains("Queried meeting</a>", html);
            Assert.Contains("<td>Administration</td>", html);
            // After a re-save with ToId "1-", the query must still show Administration.
            await Post(client, Mgmt + "edit?id=" + MeetingId("Queried meeting"), new() { ["ToId"] = "1-", ["intRoomId"] = room.ToString(), ["strStartDate"] = "2030-01-15", ["strStartTime"] = "10:00", ["strEndTime"] = "11:00", ["strTitle"] = "Queried meeting" });
            Assert.Contains("<td>Administration</td>", await Post(client, Mgmt + "query", fields));
            // A room id 100 higher is assumed to hold no such booking, so the meeting drops out.
            fields["intRoomId"] = (room + 100).ToString();
            Assert.DoesNotContain("Queried meeting</a>", await Post(client, Mgmt + "query", fields));
            // The query page's room list gives each room's name under strTitle.
            Assert.Contains("\"strTitle\":\"Queried room\"", await client.GetStringAsync(Mgmt + "query?handler=SelectRoom"));
        }

        [Fact]
        public async Task InfoShowsWhoCalledTheMeeting()
        {
            var (client, id) = await Booked("Informed meeting");
            string html = await client.GetStringAsync(Mgmt + "info?id=" + id);
            Assert.Contains("<h1>Informed meeting</h1>", html);
            // The caller line shows the creator, their department and the day the booking was
            // made, not the meeting's date.
            Assert.Contains("<p>Administrator, Administration, " + DateTime.Now.ToString("yyyy-MM-dd"), html);
        }

        [Fact]
        public async Task MinutesAreWrittenEditedShownAndMailed()
        {
            var (client, id) = await Booked("Minuted meeting");
            // Before any minutes exist, the edit page's textarea is empty.
            Assert.Contains("<textarea name=\"strRecordContent\"></textarea>", await client.GetStringAsync(Mgmt + "record_edit?id=" + id));
            // Editing minutes that do not exist yet fails with this message.
            Assert.Contains(System.Text.Encodings.Web.HtmlEncoder.Default.Encode("編輯會議記錄失敗~請在試一次!!"), await Post(client, Mgmt + "record_edit?id=" + id, new() { ["strRecordContent"] = "<p>No minutes yet</p>\n" }));
            // Empty content is refused when adding minutes.
            Assert.Contains(System.Text.Encodings.Web.HtmlEncoder.Default.Encode("新增會議記錄內容錯誤!!"), await Post(client, Mgmt + "record?id=" + id, new() { ["strRecordContent"] = "" }));
            await Post(client, Mgmt + "record?id=" + id, new() { ["strRecordContent"] = "<p>First minutes</p>\n" });
            // The trailing newline is not stored.
            Assert.Equal("<p>First minutes</p>", Scalar("SELECT content FROM tbm_meeting_minutes WHERE foreign_id = @0", id));
            // The edit page shows the stored HTML encoded inside the textarea.
            Assert.Contains("&lt;p&gt;First minutes&lt;/p&gt;</textarea>", await client.GetStringAsync(Mgmt + "record_edit?id=" + id));
            Assert.Contains(System.Text.Encodings.Web.HtmlEncoder.Default.Encode("編輯會議記錄內容錯誤!!"), await Post(client, Mgmt + "record_edit?id=" + id, new() { ["strRecordContent"] = "" }));
            await Post(client, Mgmt + "record_edit?id=" + id, new() { ["strRecordContent"] = "<p>Edited minutes</p>\n" });
            // The info page renders the minutes as HTML, not encoded.
            Assert.Contains("<div><p>Edited minutes</p></div>", await client.GetStringAsync(Mgmt + "info?id=" + id));
            // Waits up to 60 seconds for three mails with the minutes subject, expected from the
            // booking, the first minutes and the edit; the Equal below then checks that no further
            // mail came.
            for (int i = 0; i < 120 && Convert.ToInt64(Scalar("SELECT COUNT(*) FROM sys_email_inbox WHERE to_id = 2 AND subject = 'Meeting minutes: Minuted meeting'")) < 3; i++)
                await Task.Delay(500);
            Assert.Equal(3L, Scalar("SELECT COUNT(*) FROM sys_email_inbox WHERE to_id = 2 AND subject = 'Meeting minutes: Minuted meeting'"));
        }

        static async Task<string> Picture(HttpClient client, string name)
        {
            MultipartFormDataContent form = new MultipartFormDataContent { { new ByteArrayContent("png"u8.ToArray()), "upload", name } };
            string script = await (await client.PostAsync(Mgmt + "upload_image?CKEditorFuncNum=7", form)).Content.ReadAsStringAsync();
            // The upload answers with a script that calls CKEditor callback 7; the image URL is
            // its first quoted argument.
            return System.Text.RegularExpressions.Regex.Match(script, "callFunction\\(7, '([^']+)'").Groups[1].Value;
        }

        static async Task PictureKept(HttpClient client, long id, string name)
        {
            // Once the minutes are saved, the picture is an attachment of the meeting under its
            // file name.
            string file = Scalar("SELECT file_id FROM tbm_meeting_mgmt_attach WHERE foreign_id = @0 AND file_name = @1", id, name).ToString();
            // The minutes' img src now points to the meeting's own storage path for that file.
            Assert.Contains("<img src=\"/data/userdata/fenrania/office/meeting_mgmt/" + file + "\"", Scalar("SELECT content FROM tbm_meeting_minutes WHERE foreign_id = @0", id).ToString());
            // The file is served at that path and is also on disk.
            Assert.Equal("png", await client.GetStringAsync("/data/userdata/fenrania/office/meeting_mgmt/" + file));
            Assert.Equal("png", File.ReadAllText(global::Code.tbm_meetingMgmt.FilePath("fenrania", file)));
        }

        [Fact]
        public async Task MinutesKeepTheirTextAndPictures()
        {
            var (client, id) = await Booked("Pictured meeting");
            // The text before and after the picture must survive.
            await Post(client, Mgmt + "record?id=" + id, new() { ["strRecordContent"] = "<p>Written before</p><p><img src=\"" + await Picture(client, "one.png") + "\" /></p><p>Written after</p>\n" });
            Assert.Contains("<p>Written before", Scalar("SELECT content FROM tbm_meeting_minutes WHERE foreign_id = @0", id).ToString());
            await PictureKept(client, id, "one.png");
            string guid = Guid.NewGuid().ToString("N");
            // A temp folder named by a new GUID holds notes.txt; when posted as strTempGuid with
            // the edit, its file becomes an attachment of the meeting.
            Directory.CreateDirectory(WebFactory.RootPath + "/data/userdata/temp/" + guid);
            File.WriteAllText(WebFactory.RootPath + "/data/userdata/temp/" + guid + "/notes.txt", "x");
            await Post(client, Mgmt + "record_edit?id=" + id, new() { ["strRecordContent"] = "<p>Edited before</p><p><img src=\"" + await Picture(client, "two.png") + "\" /></p>\n", ["strTempGuid"] = guid });
            Assert.Contains("<p>Edited before", Scalar("SELECT content FROM tbm_meeting_minutes WHERE foreign_id = @0", id).ToString());
            await PictureKept(client, id, "two.png");
            // The attachment's file on disk keeps the temp file's content.
            Assert.Equal("x", File.ReadAllText(global::Code.tbm_meetingMgmt.FilePath("fenrania", Scalar("SELECT file_id FROM tbm_meeting_mgmt_attach WHERE foreign_id = @0 AND file_name = 'notes.txt'", id).ToString())));
        }

        [Fact]
        public async Task RecordEditClearsTheWaitingFiles()
        {
            var (client, id) = await Booked("Cleared meeting");
            await Post(client, Mgmt + "record?id=" + id, new() { ["strRecordContent"] = "<p>Minutes</p>" });
            string guid = Guid.NewGuid().ToString("N");
            string folder = WebFactory.RootPath + "/data/userdata/temp/" + guid;
            Directory.CreateDirectory(folder);
            File.WriteAllText(folder + "/waiting.txt", "x");
            // A GET on DeleteFile leaves the waiting folder in place.
            await client.GetStringAsync(Mgmt + "record_edit?handler=DeleteFile&id=" + id + "&strTempGuid=" + guid);
            Assert.True(File.Exists(folder + "/waiting.txt"));
            HttpResponseMessage response = await WebFactory.SendForm(client, Mgmt + "record_edit?id=" + id, "handler=DeleteFile", new() { ["strTempGuid"] = guid });
            // The post redirects back to this meeting's minutes edit page and removes the whole
            // temp folder.
            Assert.Equal("/office/mgmt/meeting/mgmt/record_edit?id=" + id, response.Headers.Location.OriginalString);
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public async Task EditorImageIsUploadedAndServed()
        {
            HttpClient client = await web.SignIn("admin", "admin123");
            MultipartFormDataContent form = new MultipartFormDataContent { { new ByteArrayContent("png"u8.ToArray()), "upload", "shot.png" } };
            string script = await (await client.PostAsync(Mgmt + "upload_image?CKEditorFuncNum=7", form)).Content.ReadAsStringAsync();
            string url = System.Text.RegularExpressions.Regex.Match(script, "callFunction\\(7, '([^']+)'").Groups[1].Value;
            // The served URL ends with the uploaded file's name.
            Assert.EndsWith("/shot.png", url);
            Assert.Equal("png", await client.GetStringAsync(url));
        }
    }
}
