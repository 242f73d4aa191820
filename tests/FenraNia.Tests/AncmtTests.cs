/*
 * Exercises the announcement pages of the office area and the mobile site over HTTP, signed in as
 * the administrator (user 1) or the ordinary user (user 2). The outcome is checked in the rendered
 * HTML, in redirect targets, in the announcement tables through SqlDb and in files under
 * WebFactory.RootPath. Publish fills the new-announcement form with the token and temp guid
 * scraped from that page, and Create wraps it for tests that expect success. Several tests show
 * that a GET on a handler or on the delete address changes nothing and only the form's post acts.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using FenraNia.Code;
using Xunit;

namespace FenraNia.Tests
{
    /// <summary>
    /// Tests in the xUnit collection named web run one at a time and receive the same WebFactory
    /// fixture, so site, database and configuration carry over between them.
    /// </summary>
    [Collection("web")]
    public class AncmtTests(WebFactory web)
    {
        /// <summary>
        /// Formats today shifted by intDays as year/month/day with slashes in the invariant
        /// culture, the form the begin and end date fields take; Day(-1) is yesterday.
        /// </summary>
        static string Day(int intDays) => DateTime.Today.AddDays(intDays).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);

        /// <summary>Posts office/mgmt/ancmt/new as the administrator: its message, and the new id (0 when none was kept).</summary>
        async Task<(string, long)> Publish(string strSubject, string strToUser = "D", string strToId = "2", string strBegin = null, string strEnd = null, string strFile = null)
        {
            // The defaults address department 2 with a window from yesterday to thirty days ahead,
            // so a default announcement is current and reaches the ordinary user's department.
            HttpClient admin = await web.SignIn("admin", "admin123");
            string html = await admin.GetStringAsync("/office/mgmt/ancmt/new");
            // The temp guid comes from the hidden strTempGuid field of the fetched page; when the
            // pattern finds nothing, an empty string is posted.
            MultipartFormDataContent form = new MultipartFormDataContent
            {
                { new StringContent(WebFactory.Token(html)), "__RequestVerificationToken" },
                { new StringContent(strToUser), "ToUser" },
                { new StringContent(strToId), "ToId" },
                { new StringContent(strSubject), "strSubject" },
                { new StringContent(strBegin ?? Day(-1)), "strBeginDate" },
                { new StringContent(strEnd ?? Day(30)), "strEndDate" },
                { new StringContent("<p>Body of " + strSubject + "</p>"), "strAnnouncementContent" },
                { new StringContent(Regex.Match(html, "name=\"strTempGuid\" value=\"(\\w+)\"").Groups[1].Value), "strTempGuid" }
            };
            // The file goes in a part named files, with strFile as its file name and a fixed short
            // text as its content.
            if (strFile != null)
                form.Add(new StringContent("attached text"), "files", strFile);
            // The message is the first paragraph after the New announcement heading in the
            // answered page; it is empty when that markup is absent.
            string strMessage = Regex.Match(await (await admin.PostAsync("/office/mgmt/ancmt/new", form)).Content.ReadAsStringAsync(), "<h1>New announcement</h1>\\s*<p>(.*?)</p>").Groups[1].Value;
            // The highest id with this subject is the newest row when a subject repeats, and
            // COALESCE turns no row into 0, which the refused-input test relies on.
            return (strMessage, Convert.ToInt64(SqlDb.Scalar("SELECT COALESCE(MAX(AnnouncementId), 0) FROM announcements WHERE Subject = @0", strSubject)));
        }

        /// <summary>
        /// Begin is left null so it falls back to yesterday; any other outcome message fails the
        /// calling test here.
        /// </summary>
        async Task<long> Create(string strSubject, string strToUser = "D", string strToId = "2", string strEnd = null, string strFile = null)
        {
            (string strMessage, long id) = await Publish(strSubject, strToUser, strToId, null, strEnd, strFile);
            Assert.Equal("Announcement published.", strMessage);
            return id;
        }

        /// <summary>
        /// Reads one column of one announcement as the raw database value, so callers compare
        /// against the value's own type.
        /// </summary>
        static object Column(long id, string strColumn) => SqlDb.Scalar("SELECT " + strColumn + " FROM announcements WHERE AnnouncementId = @0", id);

        [Fact]
        public async Task NewKeepsTheAnnouncementAndItsAttachment()
        {
            long id = await Create("New notice", strFile: "plan.txt");
            // The stored Attachment value names the folder under upload/attachment, and the
            // uploaded file keeps its original name inside it.
            Assert.Equal("attached text", File.ReadAllText(Path.Combine(WebFactory.RootPath, "upload/attachment", Column(id, "Attachment").ToString(), "plan.txt")));
            // The administrator publishes, so PublisherId is 1, compared here as a string.
            Assert.Equal("1", Column(id, "PublisherId"));
        }

        [Fact]
        public async Task IndexListsAnnouncementsWithTheirAddressees()
        {
            await Create("Listed notice");
            string html = await (await web.SignIn("admin", "admin123")).GetStringAsync("/office/mgmt/ancmt?pager=1");
            // The subject cell is followed by the addressee cell, where department 2 shows as
            // Sales.
            Assert.Matches("Listed notice</a></td>\\s*<td>Sales</td>", html);
        }

        [Fact]
        public async Task QueryFindsBySubjectAndMarksTheUnread()
        {
            await Create("Searched notice");
            HttpClient admin = await web.SignIn("admin", "admin123");
            // The search dates use dashes, unlike the slashes of the publish form, and both ends
            // are today.
            string html = await (await WebFactory.PostForm(admin, "/office/mgmt/ancmt/query", new() { ["strSubject"] = "Searched", ["strBeginTime"] = DateTime.Today.ToString("yyyy-MM-dd"), ["strEndTime"] = DateTime.Today.ToString("yyyy-MM-dd") })).Content.ReadAsStringAsync();
            // The new.gif image right after the link marks an announcement the administrator has
            // not read.
            Assert.Contains("Searched notice</a> <img src=\"/images/new.gif\"", html);
        }

        [Fact]
        public async Task EditLoadsThenSavesAndGoesBackToTheList()
        {
            long id = await Create("Edited notice");
            HttpClient admin = await web.SignIn("admin", "admin123");
            Assert.Contains("value=\"Edited notice\"", await admin.GetStringAsync("/office/mgmt/ancmt/edit?id=" + id));
            // The pager value on the edit address comes back in the redirect to the list: pager=2
            // gives ./index?pager=2.
            HttpResponseMessage response = await WebFactory.PostForm(admin, "/office/mgmt/ancmt/edit?id=" + id + "&pager=2", new() { ["ToUser"] = "U", ["ToId"] = "2", ["strSubject"] = "Edited notice, saved", ["strBeginDate"] = Day(0), ["strEndDate"] = Day(5), ["strAnnouncementContent"] = "<p>New body</p>" });
            Assert.Equal("./index?pager=2", response.Headers.Location.ToString());
            // One query checks subject, addressee type and body together, so a null result means
            // one of them was not saved.
            Assert.Equal("Edited notice, saved", SqlDb.Scalar("SELECT Subject FROM announcements WHERE AnnouncementId = @0 AND ToTypeCode = 'U' AND Richtext = '<p>New body</p>'", id));
        }

        [Fact]
        public async Task DeleteFileDropsTheTempFileAndAnswersItsText()
        {
            // The temp file is written straight to disk, with no upload first.
            Directory.CreateDirectory(Path.Combine(WebFactory.RootPath, "upload/temp"));
            File.WriteAllText(Path.Combine(WebFactory.RootPath, "upload/temp/draft.txt"), "draft text");
            HttpClient admin = await web.SignIn("admin", "admin123");
            string url = "/office/mgmt/ancmt/edit?handler=DeleteFile&strAttachment=draft.txt";
            await admin.GetStringAsync(url);
            // A GET on the DeleteFile handler leaves the file in place.
            Assert.True(File.Exists(Path.Combine(WebFactory.RootPath, "upload/temp/draft.txt")));
            // The post answers JSON that holds the file's text, and it removes the file.
            string json = await (await WebFactory.PostForm(admin, url, new())).Content.ReadAsStringAsync();
            Assert.Contains("draft text", json);
            Assert.False(File.Exists(Path.Combine(WebFactory.RootPath, "upload/temp/draft.txt")));
        }

        [Fact]
        public async Task DeleteFileAnswersTheTextWithItsQuotesOrNoneWhenNotRead()
        {
            string strDraft = Path.Combine(WebFactory.RootPath, "upload/temp/quoted.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(strDraft));
            HttpClient admin = await web.SignIn("admin", "admin123");
            // Posts the DeleteFile handler for quoted.txt and returns the content property of its
            // JSON answer.
            async Task<string> Content() => System.Text.Json.JsonDocument.Parse(await (await WebFactory.PostForm(admin, "/office/mgmt/ancmt/edit?handler=DeleteFile&strAttachment=quoted.txt", new())).Content.ReadAsStringAsync()).RootElement.GetProperty("content").GetString();
            File.WriteAllText(strDraft, "say \"hi\"");
            // The answer carries the quotes escaped with backslashes: the file text say "hi" comes
            // back as say \"hi\".
            Assert.Equal("say \\\"hi\\\"", await Content());
            File.WriteAllText(strDraft, "unread");
            string strPath = ConfigService.Configuration["app:office:attachment:path"];
            // With the attachment path setting blank, the handler answers an empty content instead
            // of the file's text.
            ConfigService.Configuration["app:office:attachment:path"] = "";
            try
            {
                Assert.Equal("", await Content());
            }
            finally
            {
                // Restored in finally because the configuration is shared with the other tests of
                // the collection.
                ConfigService.Configuration["app:office:attachment:path"] = strPath;
            }
        }

        [Fact]
        public async Task EditOpensAnAnnouncementToSeveralUsers()
        {
            // Addressed to users 1 and 2 at once, the edit page must still open with the subject
            // filled in.
            long id = await Create("Several users notice", "U", "1,2");
            Assert.Contains("value=\"Several users notice\"", await (await web.SignIn("admin", "admin123")).GetStringAsync("/office/mgmt/ancmt/edit?id=" + id));
        }

        [Fact]
        public async Task DeleteIsTheListsButtonNotAGet()
        {
            long id = await Create("Kept notice");
            HttpClient admin = await web.SignIn("admin", "admin123");
            // A GET on the delete address leaves the row, so the count stays 1.
            await admin.GetAsync("/office/mgmt/ancmt/delete?id=" + id);
            Assert.Equal(1L, SqlDb.Scalar("SELECT COUNT(*) FROM announcements WHERE AnnouncementId = @0", id));
            // Posting the delete form of the list page is what removes the row.
            await WebFactory.SendForm(admin, "/office/mgmt/ancmt/index", "/office/mgmt/ancmt/delete?id=" + id + "&amp;", new());
            Assert.Equal(0L, SqlDb.Scalar("SELECT COUNT(*) FROM announcements WHERE AnnouncementId = @0", id));
        }

        [Fact]
        public async Task HomePictureRedirectsToTheChosenImageOrTheDefault()
        {
            Directory.CreateDirectory(Path.Combine(WebFactory.RootPath, "uploader/fenrania/7"));
            File.WriteAllText(Path.Combine(WebFactory.RootPath, "uploader/fenrania/7/b.png"), "image");
            HttpClient admin = await web.SignIn("admin", "admin123");
            // With strAttachs a.png;b.png, i=1 picks b.png, which exists under
            // uploader/fenrania/7, so the redirect goes to it; i=0 picks a.png, which is not on
            // disk, so the redirect falls back to the no-image picture.
            Assert.Equal("/uploader/fenrania/7/b.png", (await admin.GetAsync("/office/mgmt/ancmt/edit?handler=HomePicture&id=7&strAttachs=a.png;b.png&i=1")).Headers.Location.ToString());
            Assert.Equal("/images/no-image.png", (await admin.GetAsync("/office/mgmt/ancmt/edit?handler=HomePicture&id=7&strAttachs=a.png;b.png&i=0")).Headers.Location.ToString());
        }

        [Fact]
        public async Task DeleteRemovesTheAnnouncementAndGoesBackToTheList()
        {
            long id = await Create("Deleted notice");
            HttpResponseMessage response = await WebFactory.PostForm(await web.SignIn("admin", "admin123"), "/office/mgmt/ancmt/delete?id=" + id + "&pager=3", new());
            // pager=3 from the delete address returns in the redirect.
            Assert.Equal("./index?pager=3", response.Headers.Location.ToString());
            Assert.Equal(0L, SqlDb.Scalar("SELECT COUNT(*) FROM announcements WHERE AnnouncementId = @0", id));
        }

        [Fact]
        public async Task TheGateRefusesTheOtherUserInEditAndDelete()
        {
            long id = await Create("Guarded notice");
            HttpClient user = await web.SignIn("user", "user123");
            // The ordinary user's edit post is refused with msgNoPermission, and so is the delete
            // post; the final subject check shows nothing changed.
            HttpResponseMessage response = await WebFactory.PostForm(user, "/office/mgmt/ancmt/edit?id=" + id, new() { ["ToUser"] = "D", ["ToId"] = "2", ["strSubject"] = "Changed", ["strBeginDate"] = Day(0), ["strEndDate"] = Day(5) });
            Assert.Contains("msgNoPermission", await response.Content.ReadAsStringAsync());
            Assert.Contains("msgNoPermission", await (await WebFactory.PostForm(user, "/office/mgmt/ancmt/delete?id=" + id, new())).Content.ReadAsStringAsync());
            Assert.Equal("Guarded notice", Column(id, "Subject"));
        }

        [Fact]
        public async Task ADateOutOfRangeOrALongSubjectIsRefusedUnsaved()
        {
            (string strMessage, long id) = await Publish("Ancient notice", strBegin: "1899/12/31");
            // A begin date before 1900 is refused with the out-of-range date message and no row is
            // kept, so the id is 0.
            Assert.StartsWith("開始日期的日期時間格式不在取值範圍", strMessage);
            Assert.Equal(0L, id);
            (strMessage, id) = await Publish(new string('x', 51));
            Assert.Equal("主旨長度不得超過50字元", strMessage);
            Assert.Equal(0L, id);
        }

        [Fact]
        public async Task AnEmptySubjectAndBodyArePublishedAndSaved()
        {
            // An empty subject still publishes, and its row is found by the empty Subject.
            long id = await Create("");
            HttpResponseMessage response = await WebFactory.PostForm(await web.SignIn("admin", "admin123"), "/office/mgmt/ancmt/edit?id=" + id, new() { ["ToUser"] = "U", ["ToId"] = "2", ["strSubject"] = "", ["strBeginDate"] = Day(0), ["strEndDate"] = Day(5), ["strAnnouncementContent"] = "" });
            // Without a pager in the edit address, the redirect carries pager=0.
            Assert.Equal("./index?pager=0", response.Headers.Location.ToString());
            Assert.Equal("U", Column(id, "ToTypeCode"));
            // The empty body is saved as an empty string, not null.
            Assert.Equal("", Column(id, "Richtext"));
        }

        [Fact]
        public async Task ReadCountsTheViewAndAddsTheReader()
        {
            long id = await Create("Read notice", strFile: "notes.txt");
            HttpClient admin = await web.SignIn("admin", "admin123");
            // Two reads by the same user bring the view count to 2, while Readers holds the
            // administrator's id only once.
            await admin.GetStringAsync("/office/mgmt/ancmt/read?id=" + id);
            string html = await admin.GetStringAsync("/office/mgmt/ancmt/read?id=" + id);
            Assert.Contains("Body of Read notice", html);
            Assert.Contains("notes.txt", html);
            Assert.Contains("Views: 2", html);
            Assert.Equal("1", Column(id, "Readers"));
        }

        [Fact]
        public async Task ReadPostKeepsTheComment()
        {
            long id = await Create("Commented notice");
            HttpClient admin = await web.SignIn("admin", "admin123");
            // The post returns the reloaded page, which lists the comment with its author's name.
            string html = await (await WebFactory.PostForm(admin, "/office/mgmt/ancmt/read?id=" + id, new() { ["strContent"] = "First comment" })).Content.ReadAsStringAsync();
            Assert.Contains("<td>Administrator</td>", html);
            Assert.Contains("First comment", html);
            // The comment row is stored under UserId 1, the administrator.
            Assert.Equal("First comment", SqlDb.Scalar("SELECT Content FROM announcement_comments WHERE AnnouncementId = @0 AND UserId = '1'", id));
        }

        [Fact]
        public async Task DeleteReplyDropsTheCommentAndGoesBackToRead()
        {
            long id = await Create("Answered notice");
            // A reply by user 2 is inserted directly, and its new id is read back with
            // LAST_INSERT_ID.
            object replyId = SqlDb.Scalar("INSERT INTO announcement_comments (AnnouncementId, UserId, Content, CreateTime) VALUES (@0, '2', 'Reply', NOW()); SELECT LAST_INSERT_ID()", id);
            HttpClient admin = await web.SignIn("admin", "admin123");
            // A GET on the DeleteReply handler deletes nothing, as the next count shows.
            await admin.GetAsync("/office/mgmt/ancmt/read?handler=DeleteReply&id=" + id + "&reply_id=" + replyId);
            Assert.Equal(1L, SqlDb.Scalar("SELECT COUNT(*) FROM announcement_comments WHERE AnnouncementId = @0", id));
            // Posting the read page's delete form removes the reply and redirects to read?id= with
            // the same id.
            HttpResponseMessage response = await WebFactory.SendForm(admin, "/office/mgmt/ancmt/read?id=" + id, "?id=" + id + "&amp;reply_id=" + replyId + "&amp;handler=DeleteReply", new());
            Assert.Equal("read?id=" + id, response.Headers.Location.ToString());
            Assert.Equal(0L, SqlDb.Scalar("SELECT COUNT(*) FROM announcement_comments WHERE AnnouncementId = @0", id));
        }

        [Fact]
        public async Task ReaderCountsTheDepartmentsReaders()
        {
            long id = await Create("Department notice");
            // The ordinary user, in department 2, opens it on the mobile site, which records the
            // read.
            await (await web.SignIn("user", "user123")).GetStringAsync("/mobile/web/office/ancmt/read?id=" + id);
            string html = await (await web.SignIn("admin", "admin123")).GetStringAsync("/office/mgmt/ancmt/reader?id=" + id);
            // One department member has read it, none is left unread, and one is counted in total;
            // the line lists Sales with that reader and an empty unread part.
            Assert.Contains("Read: 1, unread: 0, total: 1", html);
            Assert.Contains("<li>- Sales: Read Ordinary User; Unread </li>", html);
        }

        [Fact]
        public async Task ReaderReadAndUnreadMakeTheTotal()
        {
            // Addressed to users 1 and 2 and read only by the administrator, it counts 1 read, 1
            // unread and 2 in total.
            long id = await Create("Two users notice", "U", "1,2");
            await (await web.SignIn("admin", "admin123")).GetStringAsync("/mobile/web/office/ancmt/read?id=" + id);
            string html = await (await web.SignIn("admin", "admin123")).GetStringAsync("/office/mgmt/ancmt/reader?id=" + id);
            Assert.Contains("Read: 1, unread: 1, total: 2", html);
        }

        [Fact]
        public async Task UploadImageKeepsTheFileAndAnswersTheEditorItsUrl()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            // The editor's callback number 3 goes in the query string, and the answer calls
            // callFunction with that number and the stored file's URL.
            HttpResponseMessage response = await admin.PostAsync("/office/mgmt/ancmt/upload_image?CKEditorFuncNum=3", new MultipartFormDataContent { { new ByteArrayContent(new byte[] { 1, 2, 3 }), "upload", "pic.png" } });
            string strUrl = Regex.Match(await response.Content.ReadAsStringAsync(), "callFunction\\(3, '([^']+)'").Groups[1].Value;
            // Fetching that URL returns the same three bytes that were uploaded.
            Assert.Equal(new byte[] { 1, 2, 3 }, await admin.GetByteArrayAsync(strUrl));
        }

        [Fact]
        public async Task MobileListsWhatIsAddressedToTheUserOrTheirDepartment()
        {
            // Both are addressed to the ordinary user, one through department 2 and one by user id
            // 2.
            await Create("To my department");
            await Create("To me", "U", "2");
            string html = await (await web.SignIn("user", "user123")).GetStringAsync("/mobile/web/office/ancmt?pager=1");
            Assert.Contains("To my department", html);
            Assert.Contains("To me", html);
        }

        [Fact]
        public async Task MobileLeavesOutWhatIsForOthersOrPastItsEndDate()
        {
            // Department 1, user 1, and an end date of yesterday each keep an announcement off the
            // ordinary user's list.
            await Create("To administration", "D", "1");
            await Create("To the administrator", "U", "1");
            await Create("Ended yesterday", strEnd: Day(-1));
            string html = await (await web.SignIn("user", "user123")).GetStringAsync("/mobile/web/office/ancmt");
            Assert.DoesNotContain("To administration", html);
            Assert.DoesNotContain("To the administrator", html);
            Assert.DoesNotContain("Ended yesterday", html);
        }

        [Fact]
        public async Task MobileReadShowsItAndAddsTheReader()
        {
            long id = await Create("Mobile notice");
            Assert.Contains("Body of Mobile notice", await (await web.SignIn("user", "user123")).GetStringAsync("/mobile/web/office/ancmt/read?id=" + id));
            // Reading on the mobile site as the ordinary user puts id 2 into Readers.
            Assert.Equal("2", Column(id, "Readers"));
        }
    }
}
