/*
 * Drives the office calendar page's JSON handlers over HTTP as signed-in users, then checks the
 * answers and the rows in the calendar_events table. Get and Post parse each handler's answer into
 * a JsonElement. AddEvent builds on Post to create an all-day event and hand back its id. The
 * tests chain these helpers to add, list, select, update and delete events, and check that one
 * account can't reach another's events. The last test reads the managed calendar page as HTML
 * instead.
 */
using System.Text.Json;
using FenraNia.Code;
using Xunit;

namespace FenraNia.Tests
{
    /// <summary>
    /// Sharing the "web" collection gives every test the one WebFactory instance. It also keeps
    /// these tests from running in parallel with the other classes in that collection, which use
    /// the same database.
    /// </summary>
    [Collection("web")]
    public class CalendarTests(WebFactory web)
    {
        /// <summary>
        /// The handler name travels in the query string, so extra parameters such as an event id
        /// are appended to it with '&amp;'.
        /// </summary>
        static async Task<JsonElement> Get(HttpClient client, string handler) =>
            JsonDocument.Parse(await client.GetStringAsync("/office/calendar?handler=" + handler)).RootElement;

        /// <summary>
        /// The fields are posted as a form through WebFactory.PostForm, with the calendar page path
        /// passed as its last argument, and the response body is parsed as JSON.
        /// </summary>
        static async Task<JsonElement> Post(HttpClient client, string handler, Dictionary<string, string> fields) =>
            JsonDocument.Parse(await (await WebFactory.PostForm(client, "/office/calendar?handler=" + handler, fields, "/office/calendar")).Content.ReadAsStringAsync()).RootElement;

        /// <summary>
        /// GetProperty throws when the answer has no newEventId, so a failed add fails the calling
        /// test here rather than yielding an id.
        /// </summary>
        static async Task<long> AddEvent(HttpClient client, string title) =>
            (await Post(client, "AddEvent", new() { ["strEventTitle"] = title, ["IsAllDay"] = "true", ["strInitialDate"] = "2026-12-20" })).GetProperty("newEventId").GetInt64();

        static string[] Titles(JsonElement events) => events.EnumerateArray().Select(e => e.GetProperty("title").GetString()).ToArray();

        [Fact]
        public async Task CalendarListsAndSelectsTheOwnEvents()
        {
            HttpClient user = await web.SignIn("user", "user123");
            long id = await AddEvent(user, "Listed event");
            Assert.Contains("Listed event", Titles(await Get(user, "EventsList")));
            JsonElement selected = await Get(user, "SelectEvent&longEventId=" + id);
            Assert.Equal("Listed event", selected.GetProperty("title").GetString());
            Assert.True(selected.GetProperty("allDay").GetBoolean());
            // An all-day event's start comes back as midnight of the posted date, with no time
            // zone suffix.
            Assert.Equal("2026-12-20T00:00:00", selected.GetProperty("start").GetString());
        }

        [Fact]
        public async Task EventsAreAddedEditedAndDeleted()
        {
            HttpClient user = await web.SignIn("user", "user123");
            // The title is posted with surrounding spaces. The check below expects it stored
            // trimmed and owned by user id 2, the signed-in account.
            long id = await AddEvent(user, " Added event ");
            Assert.Equal("Added event", SqlDb.Scalar("SELECT Title FROM calendar_events WHERE Id = @0 AND UserId = '2'", id));
            // An empty title is still stored, as an empty string, rather than refused.
            Assert.Equal("", SqlDb.Scalar("SELECT Title FROM calendar_events WHERE Id = @0", await AddEvent(user, "")));
            JsonElement saved = await Post(user, "UpdateEvent", new() { ["longEventId"] = id.ToString(), ["strEventTitle"] = "Timed event", ["IsAllDay"] = "false", ["strStartTime"] = "2026-12-21T10:00", ["strEndTime"] = "2026-12-21T11:30" });
            Assert.True(saved.GetProperty("success").GetBoolean());
            // The end time is read back as a DateTime, so the posted local time must be stored as
            // given. The update must also have switched the event to AllDay = 0.
            Assert.Equal(new DateTime(2026, 12, 21, 11, 30, 0), SqlDb.Scalar("SELECT EndTime FROM calendar_events WHERE Id = @0 AND Title = 'Timed event' AND AllDay = 0", id));
            Assert.Equal("#delete_success", (await Post(user, "DeleteEvent", new() { ["longEventId"] = id.ToString() })).GetProperty("msg").GetString());
            Assert.Null(SqlDb.Scalar("SELECT Id FROM calendar_events WHERE Id = @0", id));
        }

        [Fact]
        public async Task AnEventWithoutADateIsNotKept()
        {
            HttpClient user = await web.SignIn("user", "user123");
            JsonElement result = await Post(user, "AddEvent", new() { ["strEventTitle"] = "Undated event", ["IsAllDay"] = "true", ["strInitialDate"] = "someday" });
            // A date that can't be parsed yields the failure message, and the query below proves
            // no row was written.
            Assert.Equal("#failure_occured", result.GetProperty("msg").GetString());
            Assert.Null(SqlDb.Scalar("SELECT Id FROM calendar_events WHERE Title = 'Undated event'"));
        }

        [Fact]
        public async Task OneUsersEventsAreNotTheOthers()
        {
            HttpClient user = await web.SignIn("user", "user123");
            HttpClient admin = await web.SignIn("admin", "admin123");
            long id = await AddEvent(user, "Private event");
            Assert.DoesNotContain("Private event", Titles(await Get(admin, "EventsList")));
            // Selecting another user's event answers JSON null rather than an error.
            Assert.Equal(JsonValueKind.Null, (await Get(admin, "SelectEvent&longEventId=" + id)).ValueKind);
            // Update and delete by another account report success false, and the last query proves
            // the row and its title are untouched.
            Assert.False((await Post(admin, "UpdateEvent", new() { ["longEventId"] = id.ToString(), ["strEventTitle"] = "Taken", ["strInitialDate"] = "2026-12-22" })).GetProperty("success").GetBoolean());
            Assert.False((await Post(admin, "DeleteEvent", new() { ["longEventId"] = id.ToString() })).GetProperty("success").GetBoolean());
            Assert.Equal("Private event", SqlDb.Scalar("SELECT Title FROM calendar_events WHERE Id = @0", id));
        }

        [Fact]
        public async Task ManagedCalendarShowsTheDepartmentTreeWithItsUsers()
        {
            string html = await (await web.SignIn("admin", "admin123")).GetStringAsync("/office/calendar/managed");
            // The department tree is expected as nested list items, with each department's users
            // in an inner list.
            Assert.Contains("<li id='1'>Administration<ul><li>Administrator</li></ul><li id='2'>Sales<ul><li>Ordinary User</li></ul></li></li>", html);
            Assert.Contains("Class level: 1", html);
        }
    }
}
