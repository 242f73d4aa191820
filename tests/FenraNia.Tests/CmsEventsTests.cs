/*
 * Exercises the CMS event pages end to end: the reader side under /office/cms/events and the
 * management side under /office/mgmt/cms/events. CreateEvent is the shared setup. It opens the
 * new-event form as the administrator and takes the hidden temp guid and antiforgery token from
 * it. It then uploads one file into that guid's temp folder and posts the form; the upload must
 * come first, or the page answers msgNoTemp. The tests then check the cmsPost, cmsAttachment,
 * cmsComment, cmsViewRecord and cmsReply tables and the post's folder on disk. Several tests first
 * send a plain GET to a handler and check that nothing changed, then post the form and check the
 * change.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using FenraNia.Code;
using Xunit;

namespace FenraNia.Tests
{
    [Collection("web")]
    public class CmsEventsTests(WebFactory web)
    {
        /// <summary>
        /// Base path of the management pages. The helpers and tests append sub-pages and query
        /// strings to it.
        /// </summary>
        const string Mgmt = "/office/mgmt/cms/events";

        /// <summary>
        /// Captures the value of the hidden strTempGuid input, made only of word characters and
        /// hyphens. With no match, Groups[1].Value is the empty string, not null.
        /// </summary>
        static string TempGuid(string html) => Regex.Match(html, "name=\"strTempGuid\" value=\"([\\w-]+)\"").Groups[1].Value;

        /// <summary>
        /// A stored post's files live in a folder named by its CmsPostId under the site root. The
        /// new, edit and delete tests inspect that folder.
        /// </summary>
        static string PostFolder(long id) => Path.Combine(WebFactory.RootPath, "upload/attachment/cmsPosts", id.ToString());

        /// <summary>Uploads a file into the temp folder of guid as office/mgmt/cms/events/upload_image; answers its URL.</summary>
        static async Task<string> Upload(HttpClient client, string strGuid, string strText)
        {
            // The file part is named "upload" with the file name notes.txt. The strTempType value
            // "cms" is sent along with the guid.
            MultipartFormDataContent form = new MultipartFormDataContent
            {
                { new StringContent(strGuid), "strTempGuid" },
                { new StringContent("cms"), "strTempType" },
                { new StringContent(strText), "upload", "notes.txt" }
            };
            HttpResponseMessage response = await client.PostAsync(Mgmt + "/upload_image", form);
            // GetProperty throws when the answer has no url, so a refused upload fails the calling
            // test at this point.
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("url").GetString();
        }

        /// <summary>Creates an event to user toId through office/mgmt/cms/events/new, with one file, signed in as the administrator.</summary>
        async Task<long> CreateEvent(string strTitle, string strToId)
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            string html = await admin.GetStringAsync(Mgmt + "/new");
            // The upload and the posted form use the same guid read from the page, which ties the
            // uploaded file to this event.
            await Upload(admin, TempGuid(html), "file of " + strTitle);
            // ToId is the recipient's user id, and the token comes from the same page the guid was
            // read from.
            HttpResponseMessage response = await admin.PostAsync(Mgmt + "/new", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["__RequestVerificationToken"] = WebFactory.Token(html), ["strTempGuid"] = TempGuid(html), ["ToId"] = strToId,
                ["strPostTitle"] = strTitle, ["strPostContent"] = "<p>Body of " + strTitle + "</p>", ["isPublished"] = "true", ["isAllowComment"] = "true"
            }));
            // MAX picks the newest post with this subject, since posts with the same title can
            // pile up in the shared database.
            long id = Convert.ToInt64(SqlDb.Scalar("SELECT MAX(CmsPostId) FROM cmsPost WHERE Subject = @0", strTitle));
            // A successful save redirects to the reader page of the new post, relative to the
            // new-event page.
            Assert.Equal("read?id=" + id, response.Headers.Location.ToString());
            return id;
        }

        /// <summary>
        /// The comment is posted as the strContent field to the reading page at url, and the answer
        /// body is returned for the caller to search.
        /// </summary>
        static async Task<string> Comment(HttpClient client, string url, string strContent) =>
            await (await WebFactory.PostForm(client, url, new() { ["strContent"] = strContent })).Content.ReadAsStringAsync();

        [Fact]
        public async Task EventsListsTheEventsToTheUserAsNew()
        {
            // One event goes to user 2 and one to user 1. The signed-in user must see only the one
            // addressed to them, marked New because it is unread.
            await CreateEvent("Listed event", "2");
            await CreateEvent("Event to the manager", "1");
            string html = await (await web.SignIn("user", "user123")).GetStringAsync("/office/cms/events");
            Assert.Contains("Listed event</a> <b>New</b>", html);
            Assert.DoesNotContain("Event to the manager", html);
        }

        [Fact]
        public async Task EventsQueryFindsByTitleWithinTheDays()
        {
            await CreateEvent("Searched event", "2");
            HttpClient user = await web.SignIn("user", "user123");
            // Today is used as both bounds, so the query must treat a one-day range as including
            // posts created that day. A range in the past must exclude the post.
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            Assert.Contains("Searched event", await (await WebFactory.PostForm(user, "/office/cms/events/query", new() { ["strPostTitle"] = "Searched", ["strBeginTime"] = today, ["strEndTime"] = today })).Content.ReadAsStringAsync());
            Assert.DoesNotContain("Searched event", await (await WebFactory.PostForm(user, "/office/cms/events/query", new() { ["strPostTitle"] = "Searched", ["strBeginTime"] = "2020-01-01", ["strEndTime"] = "2020-01-31" })).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task EventsReadCountsTheViewAndShowsTheFiles()
        {
            long id = await CreateEvent("Read event", "2");
            string html = await (await web.SignIn("user", "user123")).GetStringAsync("/office/cms/events/read?id=" + id);
            Assert.Contains("Body of Read event", html);
            // A first read by the user shows a view count of 1 and writes one cmsViewRecord row
            // for user id 2.
            Assert.Contains("Views: 1", html);
            // The attachment links point into the post's own folder, which shows the file was
            // moved out of the temp area.
            Assert.Contains("/upload/attachment/cmsPosts/" + id + "/", html);
            Assert.Equal("2", SqlDb.Scalar("SELECT UserId FROM cmsViewRecord WHERE CmsPostId = @0", id));
            // Id 0 matches no post, so the page shows the not-found text instead of failing.
            Assert.Contains("post_data_not_found", await (await web.SignIn("user", "user123")).GetStringAsync("/office/cms/events/read?id=0"));
        }

        [Fact]
        public async Task EventsReadPostStoresTheComment()
        {
            long id = await CreateEvent("Commented event", "2");
            Assert.Contains("A comment of the reader", await Comment(await web.SignIn("user", "user123"), "/office/cms/events/read?id=" + id, "A comment of the reader"));
            // The stored comment carries the reader's UserId, not the author's.
            Assert.Equal("2", SqlDb.Scalar("SELECT UserId FROM cmsComment WHERE CmsPostId = @0", id));
        }

        [Fact]
        public async Task ManageListShowsTheManagersEventsAPageAtATime()
        {
            await CreateEvent("Managed event", "1");
            HttpClient admin = await web.SignIn("admin", "admin123");
            // Page 1 includes the newest event, while page 99, past the last page, lists none of
            // them.
            Assert.Contains("Managed event", await admin.GetStringAsync(Mgmt + "?pager=1"));
            Assert.DoesNotContain("Managed event", await admin.GetStringAsync(Mgmt + "?pager=99"));
            // The ordinary user has no access to the management list and gets the msgNoPermission
            // text.
            Assert.Contains("msgNoPermission", await (await web.SignIn("user", "user123")).GetStringAsync(Mgmt));
        }

        [Fact]
        public async Task ManageQueryKeepsTheRowsThatTheFilterMatches()
        {
            await CreateEvent("Filtered in", "1");
            await CreateEvent("Filtered out", "1");
            // Each filter object names a column label, an input type, a condition and its value.
            // Here "contains" with "in" keeps "Filtered in" and drops "Filtered out", whose
            // subject lacks those letters.
            string filter = "[{\"controlLabel\":\"subject\",\"htmlType\":\"text\",\"condSelect\":\"contains\",\"data\":\"in\",\"condValue2\":\"\"}]";
            string html = await (await WebFactory.PostForm(await web.SignIn("admin", "admin123"), Mgmt + "/query", new() { ["start"] = "0", ["length"] = "50", ["filter"] = filter })).Content.ReadAsStringAsync();
            Assert.Contains("Filtered in", html);
            Assert.DoesNotContain("Filtered out", html);
        }

        [Fact]
        public async Task ManageQueryKeepsTheRowsThatEveryFilterMatchesAndCountsThem()
        {
            await CreateEvent("Twice filtered kept", "1");
            await CreateEvent("Twice filtered dropped", "1");
            // The filters are combined with AND: one keeps subjects containing "kept", the other
            // "Twice filtered". Only "Twice filtered kept" passes both, so the count line must
            // read 1.
            string filter = "[{\"controlLabel\":\"subject\",\"htmlType\":\"text\",\"condSelect\":\"contains\",\"data\":\"kept\",\"condValue2\":\"\"},"
                + "{\"controlLabel\":\"subject\",\"htmlType\":\"text\",\"condSelect\":\"contains\",\"data\":\"Twice filtered\",\"condValue2\":\"\"}]";
            string html = await (await WebFactory.PostForm(await web.SignIn("admin", "admin123"), Mgmt + "/query", new() { ["start"] = "0", ["length"] = "50", ["filter"] = filter })).Content.ReadAsStringAsync();
            Assert.Contains("Twice filtered kept", html);
            Assert.DoesNotContain("Twice filtered dropped", html);
            Assert.Contains("<p>1 items.</p>", html);
        }

        [Fact]
        public async Task UploadImageKeepsTheFileInTheTempFolder()
        {
            // A fresh guid gives a temp folder that no other test writes into.
            string strGuid = Guid.NewGuid().ToString();
            string url = await Upload(await web.SignIn("admin", "admin123"), strGuid, "uploaded text");
            // The url places the file in the temp area, in a folder for user id 1 (the
            // administrator), then the type cms, then the guid.
            Assert.StartsWith("/upload/temp/1/cms/" + strGuid + "/", url);
            Assert.Equal("uploaded text", File.ReadAllText(WebFactory.RootPath + url));
            // A second upload to the same guid gets its own file name, so the first file keeps its
            // text.
            string second = await Upload(await web.SignIn("admin", "admin123"), strGuid, "second text");
            Assert.Equal("uploaded text", File.ReadAllText(WebFactory.RootPath + url));
            Assert.Equal("second text", File.ReadAllText(WebFactory.RootPath + second));
        }

        [Fact]
        public async Task NewStoresTheEventAndMovesItsFilesIn()
        {
            long id = await CreateEvent("New event", "2");
            // The event is stored in channel 1, published, with PostToId set to the user posted as
            // ToId.
            Assert.Equal("2", SqlDb.Scalar("SELECT PostToId FROM cmsPost WHERE CmsPostId = @0 AND CmsChannelId = 1 AND isPublished = 1", id));
            // Attachments holds the file name inside the post folder. Its text proves the temp
            // upload was moved there.
            string strFile = SqlDb.Scalar("SELECT Attachments FROM cmsAttachment WHERE CmsPostId = @0", id).ToString();
            Assert.Equal("file of New event", File.ReadAllText(Path.Combine(PostFolder(id), strFile)));
        }

        [Fact]
        public async Task NewBeforeAnyUploadAnswersMsgNoTempAndStoresNothing()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            // Nothing was uploaded under this fresh guid, so it has no temp folder; the page
            // answers msgNoTemp and writes no post row.
            string html = await (await WebFactory.PostForm(admin, Mgmt + "/new", new() { ["strTempGuid"] = Guid.NewGuid().ToString(), ["ToId"] = "2", ["strPostTitle"] = "Never stored" })).Content.ReadAsStringAsync();
            Assert.Contains("msgNoTemp", html);
            // COUNT comes back boxed as a long, so the expected value is 0L; a boxed int would not
            // compare equal.
            Assert.Equal(0L, SqlDb.Scalar("SELECT COUNT(*) FROM cmsPost WHERE Subject = 'Never stored'"));
        }

        [Fact]
        public async Task ManageReadKeepsOneViewRecordAndListsTheComments()
        {
            long id = await CreateEvent("Read by the manager", "1");
            HttpClient admin = await web.SignIn("admin", "admin123");
            // The comment goes through the read page, which records a view. The following read
            // must not add a second record for the same user.
            await Comment(admin, Mgmt + "/read?id=" + id, "A comment of the manager");
            string html = await admin.GetStringAsync(Mgmt + "/read?id=" + id);
            Assert.Contains("Body of Read by the manager", html);
            Assert.Contains("A comment of the manager", html);
            // However many times the administrator opens the page, only one view record is kept
            // for them.
            Assert.Equal(1L, SqlDb.Scalar("SELECT COUNT(*) FROM cmsViewRecord WHERE CmsPostId = @0 AND UserId = '1'", id));
        }

        [Fact]
        public async Task ManageReadByOneWhoIsNotTheRecipientAnswersMsgNoPermission()
        {
            long id = await CreateEvent("Someone else's event", "2");
            // The administrator created this event, but it is addressed to user 2, so the
            // management read page refuses it and keeps the body hidden.
            string html = await (await web.SignIn("admin", "admin123")).GetStringAsync(Mgmt + "/read?id=" + id);
            Assert.Contains("msgNoPermission", html);
            Assert.DoesNotContain("Body of Someone else's event", html);
        }

        [Fact]
        public async Task DeletingACommentRemovesItsRepliesAndTheirFolders()
        {
            long id = await CreateEvent("Event with replies", "1");
            HttpClient admin = await web.SignIn("admin", "admin123");
            await Comment(admin, Mgmt + "/read?id=" + id, "Replied comment");
            object commentId = SqlDb.Scalar("SELECT CmsCommentId FROM cmsComment WHERE CmsPostId = @0", id);
            // A reply row is inserted straight under the comment. A folder named by the reply's
            // id, with a file in it, is created so the deletion can be seen to clear both.
            SqlDb.Execute("INSERT INTO cmsReply (CmsCommentId) VALUES (@0)", commentId);
            string replyFolder = Path.Combine(WebFactory.RootPath, "upload/attachment/cmsReplies", SqlDb.Scalar("SELECT MAX(CmsReplyId) FROM cmsReply").ToString());
            Directory.CreateDirectory(replyFolder);
            File.WriteAllText(Path.Combine(replyFolder, "reply.txt"), "reply file");
            // A GET to the handler must leave the comment in place.
            await admin.GetAsync(Mgmt + "/read?handler=DeleteReply&commentId=" + commentId + "&postId=" + id + "&action=delete");
            Assert.Equal(1L, SqlDb.Scalar("SELECT COUNT(*) FROM cmsComment WHERE CmsPostId = @0", id));
            // The form post with handler=DeleteReply deletes the comment, its replies and their
            // folders, then redirects back to the read page.
            HttpResponseMessage response = await WebFactory.SendForm(admin, Mgmt + "/read?id=" + id, "handler=DeleteReply", new());
            Assert.Equal("./read?id=" + id, response.Headers.Location.ToString());
            Assert.Equal(0L, SqlDb.Scalar("SELECT COUNT(*) FROM cmsComment WHERE CmsPostId = @0", id));
            Assert.Equal(0L, SqlDb.Scalar("SELECT COUNT(*) FROM cmsReply WHERE CmsCommentId = @0", commentId));
            Assert.False(Directory.Exists(replyFolder));
        }

        [Fact]
        public async Task EditLoadsThenSavesTheEventWithItsNewFiles()
        {
            long id = await CreateEvent("Edited event", "1");
            HttpClient admin = await web.SignIn("admin", "admin123");
            // The edit page is loaded with the current title in its form, and the pager value is
            // carried along.
            string html = await admin.GetStringAsync(Mgmt + "/edit?id=" + id + "&pager=1");
            Assert.Contains("value=\"Edited event\"", html);
            // The new file goes into the edit page's temp guid, and the save then moves it into
            // the post folder.
            await Upload(admin, TempGuid(html), "added file");
            HttpResponseMessage response = await WebFactory.PostForm(admin, Mgmt + "/edit?id=" + id + "&pager=1", new()
            {
                ["strTempGuid"] = TempGuid(html), ["ToId"] = "2", ["strPostTitle"] = "Edited event, saved", ["strPostContent"] = "<p>New body</p>", ["isPublished"] = "true", ["isAllowComment"] = "false"
            });
            // Saving redirects to the list page named by the pager value the edit page received.
            Assert.Equal("index?pager=1", response.Headers.Location.ToString());
            Assert.Equal("2", SqlDb.Scalar("SELECT PostToId FROM cmsPost WHERE CmsPostId = @0 AND Subject = 'Edited event, saved' AND AllowComment = 0", id));
            string strFiles = SqlDb.Scalar("SELECT Attachments FROM cmsAttachment WHERE CmsPostId = @0", id).ToString();
            // Attachments is a comma-separated list of file names, and one of those files must
            // hold the text added during the edit.
            Assert.Contains("added file", strFiles.Split(',').Select(f => File.ReadAllText(Path.Combine(PostFolder(id), f))));
        }

        [Fact]
        public async Task EditDeleteFileRemovesTheFileFromTheFolderAndTheList()
        {
            long id = await CreateEvent("Event losing a file", "1");
            string strFile = SqlDb.Scalar("SELECT Attachments FROM cmsAttachment WHERE CmsPostId = @0", id).ToString();
            HttpClient admin = await web.SignIn("admin", "admin123");
            // The file is named in the query string, and the same URL serves both the GET and the
            // form post.
            string url = Mgmt + "/edit?handler=DeleteFile&id=" + id + "&file=" + strFile;
            // The GET alone leaves the file on disk.
            await admin.GetAsync(url);
            Assert.True(File.Exists(Path.Combine(PostFolder(id), strFile)));
            // The post's answer mentions the removed file's name. Afterwards the file is gone, and
            // the list is empty because the event had only that one file.
            Assert.Contains(strFile, await (await WebFactory.PostForm(admin, url, new(), Mgmt + "/edit?id=" + id)).Content.ReadAsStringAsync());
            Assert.False(File.Exists(Path.Combine(PostFolder(id), strFile)));
            Assert.Equal("", SqlDb.Scalar("SELECT Attachments FROM cmsAttachment WHERE CmsPostId = @0", id));
        }

        [Fact]
        public async Task EditHomePictureOnlyChecksThatThePostHasTheFile()
        {
            long id = await CreateEvent("Event with a picture", "1");
            string strFile = SqlDb.Scalar("SELECT Attachments FROM cmsAttachment WHERE CmsPostId = @0", id).ToString();
            HttpClient admin = await web.SignIn("admin", "admin123");
            // HomePicture answers with the file name when the post lists that file. It answers
            // status 500 for a name the post doesn't list, and leaves the file on disk either way.
            Assert.Contains(strFile, await admin.GetStringAsync(Mgmt + "/edit?handler=HomePicture&id=" + id + "&file=" + strFile));
            Assert.Equal(500, (int)(await admin.GetAsync(Mgmt + "/edit?handler=HomePicture&id=" + id + "&file=missing.jpg")).StatusCode);
            Assert.True(File.Exists(Path.Combine(PostFolder(id), strFile)));
        }

        [Fact]
        public async Task DeleteRemovesTheEventWithItsCommentsFilesAndFolder()
        {
            long id = await CreateEvent("Deleted event", "1");
            HttpClient admin = await web.SignIn("admin", "admin123");
            await Comment(admin, Mgmt + "/read?id=" + id, "Comment to go");
            // A GET to the delete page only shows it, so the post row is still there.
            await admin.GetAsync(Mgmt + "/delete?id=" + id + "&pager=2");
            Assert.Equal(1L, SqlDb.Scalar("SELECT COUNT(*) FROM cmsPost WHERE CmsPostId = @0", id));
            // Posting the form deletes the event and redirects to the list page with the same
            // pager value.
            HttpResponseMessage response = await WebFactory.PostForm(admin, Mgmt + "/delete?id=" + id + "&pager=2", new(), Mgmt);
            Assert.Equal("index?pager=2", response.Headers.Location.ToString());
            // One query sums the three counts, so a single zero proves the post, its comments and
            // its attachment rows are all gone. The folder check covers the files.
            Assert.Equal(0L, SqlDb.Scalar("SELECT (SELECT COUNT(*) FROM cmsPost WHERE CmsPostId = @0) + (SELECT COUNT(*) FROM cmsComment WHERE CmsPostId = @0) + (SELECT COUNT(*) FROM cmsAttachment WHERE CmsPostId = @0)", id));
            Assert.False(Directory.Exists(PostFolder(id)));
        }
    }
}
