/*
 * Drives the office mail pages end to end through signed-in HttpClients and checks the results in
 * the sys_email_inbox and sys_email_outbox tables and in the temp folder. Most tests begin with
 * Send, which signs in as admin, posts the compose form to user id 2 through Post and finds the
 * new inbox row by its HTML-encoded subject. Later steps sign in again as either account, then
 * read pages, post forms or read columns of that row by id. Post always loads the form page first,
 * because the anti-forgery token and the strTempGuid temp-area key come from that page's HTML.
 * Every test shares the same database, so each test uses its own subjects and row lookups take
 * MAX(id).
 */
using System.Text.RegularExpressions;
using Brasator.Framework;
using FenraNia.Code;
using Xunit;

namespace FenraNia.Tests
{
    [Collection("web")]
    public class EmailTests(WebFactory web)
    {
        /// <summary>
        /// Returns the value attribute of the input whose name attribute equals name, and needs
        /// value to follow name directly in the markup; for name="strTempGuid" value="abc" it gives
        /// abc, and with no match Groups[1].Value is the empty string.
        /// </summary>
        static string Field(string html, string name) => Regex.Match(html, "name=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value;

        /// <summary>
        /// Builds the path of a file named strName in the temp folder that FileManager keys by the
        /// compose page's strTempGuid, so tests can check whether an attachment is still waiting
        /// there.
        /// </summary>
        static string TempFile(string strGuid, string strName) => Path.Combine(FileManager.TempFolder(strGuid), strName);

        /// <summary>Posts the form of office/email/new (or of from) as the browser does, with a file.</summary>
        static async Task<string> Post(HttpClient client, string toId, string subject, string strFile = null, byte[] bytes = null, string from = "/office/email/new")
        {
            // The GET comes first so that the posted token and strTempGuid come from the same page
            // load; when from is a reply or forward page, the temp GUID is the one that page
            // filled in.
            string html = await client.GetStringAsync(from);
            // The field names match the form's inputs, and the body wraps the subject in a
            // paragraph, which later tests look for as "Body of" plus the subject.
            MultipartFormDataContent form = new MultipartFormDataContent
            {
                { new StringContent(WebFactory.Token(html)), "__RequestVerificationToken" }, { new StringContent(toId), "ToId" }, { new StringContent(subject), "strSubject" },
                { new StringContent("<p>Body of " + subject + "</p>"), "strEmailContent" }, { new StringContent(Field(html, "strTempGuid")), "strTempGuid" }
            };
            // A file part is added only when a name is given, and bytes must then be non-null,
            // because ByteArrayContent does not accept null.
            if (strFile != null)
                form.Add(new ByteArrayContent(bytes), "files", strFile);
            // Posts back to the same address the form was loaded from and returns the response
            // body as text for the caller's assertions.
            return await (await client.PostAsync(from, form)).Content.ReadAsStringAsync();
        }

        /// <summary>The admin sends to the user; gives the user's inbox id.</summary>
        async Task<long> Send(string subject, string strFile = null, byte[] bytes = null)
        {
            // Recipient "2" is the user account, as the to_id = 2 checks show, and the send must
            // answer with PageText0092.
            Assert.Contains("PageText0092", await Post(await web.SignIn("admin", "admin123"), "2", subject, strFile, bytes));
            // The subject is HTML-encoded before the lookup because it is stored encoded: "New &
            // sent" is stored as "New &amp; sent". MAX(id) takes the newest row when a subject
            // repeats.
            return Convert.ToInt64(SqlDb.Scalar("SELECT MAX(id) FROM sys_email_inbox WHERE subject = @0", System.Net.WebUtility.HtmlEncode(subject)));
        }

        /// <summary>
        /// Reads one column of the inbox row with this id and returns it untyped, so callers
        /// compare with 2L or 0 to match each column's type.
        /// </summary>
        static object Inbox(string column, long id) => SqlDb.Scalar("SELECT " + column + " FROM sys_email_inbox WHERE id = @0", id);

        /// <summary>
        /// Posts the search form with the given fields and returns the result page's HTML.
        /// </summary>
        static async Task<string> Query(HttpClient client, Dictionary<string, string> fields) =>
            await (await WebFactory.PostForm(client, "/office/email/query", fields)).Content.ReadAsStringAsync();

        /// <summary>Posts the Delete form that the page shows for the mail.</summary>
        static async Task<string> Delete(HttpClient client, string page, object id, int boxType) =>
            await (await WebFactory.SendForm(client, page, "/office/email/delete?id=" + id + "&amp;box_type=" + boxType, new())).Content.ReadAsStringAsync();

        [Fact]
        public async Task NewSendsAnInboxAndAnOutboxRow()
        {
            // The & in the subject tests how the subject is encoded on storage.
            long id = await Send("New & sent");
            Assert.Equal("New &amp; sent", Inbox("subject", id));
            Assert.Equal(2L, Inbox("to_id", id));
            // The inbox row links to its outbox row through outbox_id, and that row's from_id is
            // 1, the administrator who sent it.
            Assert.Equal(1L, SqlDb.Scalar("SELECT from_id FROM sys_email_outbox WHERE id = @0", Inbox("outbox_id", id)));
        }

        [Fact]
        public async Task InboxListsTheMailWithTheUnreadCount()
        {
            await Send("Listed mail");
            string html = await (await web.SignIn("user", "user123")).GetStringAsync("/office/email?pager=1");
            Assert.Contains("Listed mail</a> (unread)", html);
            // The expected count comes from the database instead of a fixed number, because mail
            // that other tests send to user 2 counts too; readflag -1 marks unread mail.
            Assert.Contains("Unread: " + SqlDb.Scalar("SELECT COUNT(*) FROM sys_email_inbox WHERE to_id = 2 AND deleted = 0 AND readflag = -1"), html);
        }

        [Fact]
        public async Task ItemShowsTheMailAndMarksItRead()
        {
            long id = await Send("Item mail");
            string html = await (await web.SignIn("user", "user123")).GetStringAsync("/office/email/item?id=" + id);
            Assert.Contains("Body of Item mail", html);
            // Opening the item as the addressee sets readflag to 0 on both the inbox row and its
            // outbox row.
            Assert.Equal(0, Inbox("readflag", id));
            Assert.Equal(0, SqlDb.Scalar("SELECT readflag FROM sys_email_outbox WHERE id = @0", Inbox("outbox_id", id)));
        }

        [Fact]
        public async Task ReadShowsTheNamesAndOnlyTheAddresseesOpeningMarksItRead()
        {
            long id = await Send("Read mail", "read.txt", [1]);
            await (await web.SignIn("admin", "admin123")).GetStringAsync("/office/email/read?id=" + id);
            // When the sender opens the mail, readflag stays at -1.
            Assert.Equal(-1, Inbox("readflag", id));
            string html = await (await web.SignIn("user", "user123")).GetStringAsync("/office/email/read?id=" + id);
            // The sender shows as the name followed by the department in brackets.
            Assert.Contains("From: Administrator(Administration)", html);
            Assert.Contains(">read.txt</a>", html);
            Assert.Equal(0, Inbox("readflag", id));
        }

        [Fact]
        public async Task ReplyIsPrefilledFromTheMailAndSent()
        {
            long id = await Send("Asked mail");
            HttpClient user = await web.SignIn("user", "user123");
            string html = await user.GetStringAsync("/office/email/new2?id=" + id + "&action=reply");
            // A reply preselects the original sender, id 1, and starts the subject with
            // PageText0354 and a colon.
            Assert.Contains("<option value=\"1\" selected=\"selected\">", html);
            Assert.Contains("value=\"PageText0354:Asked mail\"", html);
            // Posting from the reply address sends the answer back to the administrator.
            Assert.Contains("PageText0092", await Post(user, "1", "Answered mail", from: "/office/email/new2?id=" + id + "&action=reply"));
            Assert.Equal(1L, SqlDb.Scalar("SELECT to_id FROM sys_email_inbox WHERE subject = 'Answered mail'"));
        }

        [Fact]
        public async Task DeleteFileDropsTheFileFromTheTempArea()
        {
            long id = await Send("Forwarded twice", "drop.txt", [1]);
            HttpClient user = await web.SignIn("user", "user123");
            string html = await user.GetStringAsync("/office/email/new2?id=" + id + "&action=forward");
            // A forward copies the original attachment into a new temp area under this page's
            // strTempGuid.
            string strGuid = Field(html, "strTempGuid");
            Assert.True(File.Exists(TempFile(strGuid, "drop.txt")));
            string url = "/office/email/new2?handler=DeleteFile&guid=" + strGuid + "&name=drop.txt";
            await user.GetStringAsync(url);
            // A plain GET to the DeleteFile handler leaves the file where it is.
            Assert.True(File.Exists(TempFile(strGuid, "drop.txt")));
            // The post that a click on the file's Delete link makes, the page's token in the header.
            Assert.Contains("onclick=\"fetch(this.href, { method: 'POST', headers: { RequestVerificationToken: ", html);
            // The same address, posted with the page's token in the header, removes the file and
            // answers {"status":1}.
            HttpRequestMessage request = new(HttpMethod.Post, url) { Headers = { { "RequestVerificationToken", WebFactory.Token(html) } } };
            Assert.Equal("{\"status\":1}", await (await user.SendAsync(request)).Content.ReadAsStringAsync());
            Assert.False(File.Exists(TempFile(strGuid, "drop.txt")));
        }

        [Fact]
        public async Task SentListsTheSendersMail()
        {
            await Send("Sent mail item");
            Assert.Contains("Sent mail item", await (await web.SignIn("admin", "admin123")).GetStringAsync("/office/email/sent?pager=1"));
            // Only the sender's sent list shows the mail; the addressee's sent list does not.
            Assert.DoesNotContain("Sent mail item", await (await web.SignIn("user", "user123")).GetStringAsync("/office/email/sent"));
        }

        [Fact]
        public async Task SentPagesTwentyMailsAPage()
        {
            await Send("Oldest of a page");
            // Twenty newer outbox rows from admin push the earlier mail to page 2, which shows
            // that a page holds twenty mails, newest first.
            for (int i = 0; i < 20; i++)
                SqlDb.Execute("INSERT INTO sys_email_outbox (subject, content, send_time, attachmentinfo, to_id, to_deptname, from_id, from_deptname) VALUES ('Filler', '', NOW(), '', 2, '', 1, '')");
            HttpClient admin = await web.SignIn("admin", "admin123");
            Assert.DoesNotContain("Oldest of a page", await admin.GetStringAsync("/office/email/sent"));
            Assert.Contains("Oldest of a page", await admin.GetStringAsync("/office/email/sent?pager=2"));
        }

        [Fact]
        public async Task QueryListsUnreadMailAndSearchesTheOutbox()
        {
            await Send("Queried mail", "queried.txt", [1]);
            // With no fields, the query page lists the user's unread mail.
            Assert.Contains("Queried mail", await (await web.SignIn("user", "user123")).GetStringAsync("/office/email/query"));
            // strType out searches the administrator's outbox. strReadFlag -2 is the value these
            // tests use when the read state should not narrow the search. Recipient, subject,
            // attachment name and a begin date of yesterday narrow it.
            string html = await Query(await web.SignIn("admin", "admin123"), new() { ["strType"] = "out", ["strReadFlag"] = "-2", ["ToId"] = "2", ["strSubject"] = "Queried", ["strAttachmentName"] = "queried", ["strBeginDate"] = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd") });
            Assert.Contains("Queried mail", html);
            Assert.Contains("queried.txt", html);
        }

        [Fact]
        public async Task DeleteRecyclesInboxMailThenDeletesItAndDeletesOutboxMail()
        {
            long id = await Send("Deleted mail");
            HttpClient user = await web.SignIn("user", "user123");
            // Deleting from the inbox (box_type 1) only sets deleted to 1 and keeps the row.
            Assert.Contains("PageText0092", await Delete(user, "/office/email/read?id=" + id, id, 1));
            Assert.Equal(1, Inbox("deleted", id));
            Assert.Contains("PageText0092", await (await WebFactory.PostForm(user, "/office/email/delete?id=" + id + "&box_type=2", new())).Content.ReadAsStringAsync());
            // box_type 2 removes the row, so reading its column gives null.
            Assert.Null(Inbox("deleted", id));
            object outboxId = SqlDb.Scalar("SELECT MAX(id) FROM sys_email_outbox WHERE subject = 'Deleted mail'");
            // The addressee cannot delete the sender's outbox row; the page answers that the mail
            // was not found.
            Assert.Contains("The mail was not found.", await (await WebFactory.PostForm(user, "/office/email/delete?id=" + outboxId + "&box_type=3", new())).Content.ReadAsStringAsync());
            Assert.Contains("PageText0092", await Delete(await web.SignIn("admin", "admin123"), "/office/email/sent", outboxId, 3));
            // The sender can delete it from the sent list, and the outbox row is marked deleted
            // instead of removed.
            Assert.Equal(1, SqlDb.Scalar("SELECT deleted FROM sys_email_outbox WHERE id = @0", outboxId));
        }

        [Fact]
        public async Task DownloadGivesTheStoredFileUnderItsName()
        {
            // Bytes 0, 7 and 255 check that the content comes back unchanged.
            long id = await Send("Downloaded mail", "notes.bin", [0, 7, 255]);
            // The inbox row's attachment column holds the file id that the download address takes.
            HttpResponseMessage response = await (await web.SignIn("user", "user123")).GetAsync("/file/download?id=" + Inbox("attachment", id) + "&mo=2");
            Assert.Equal("notes.bin", response.Content.Headers.ContentDisposition.FileName);
            Assert.Equal(new byte[] { 0, 7, 255 }, await response.Content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task ASendPastTheQuotaIsRefusedUnsaved()
        {
            // A file row of 1000000000000 bytes for user 1 pushes the administrator's stored total
            // past the quota.
            SqlDb.Execute("INSERT INTO sys_file (file_name, file_size, file_path, sys_user_id, work_type, create_time) VALUES ('quota', 1000000000000, '', 1, 1, NOW())");
            // The finally block removes the row even when an assertion fails, so later sends are
            // not refused.
            try
            {
                Assert.Contains("PageText0204", await Post(await web.SignIn("admin", "admin123"), "2", "Past the quota"));
                // When the send is refused, no outbox row is written.
                Assert.Equal(0L, SqlDb.Scalar("SELECT COUNT(*) FROM sys_email_outbox WHERE subject = 'Past the quota'"));
            }
            finally
            {
                SqlDb.Execute("DELETE FROM sys_file WHERE file_name = 'quota'");
            }
        }

        [Fact]
        public async Task AnOpenedMailIsFoundAsReadNoLongerAsUnread()
        {
            long id = await Send("Opened mail");
            HttpClient user = await web.SignIn("user", "user123");
            await user.GetStringAsync("/office/email/read?id=" + id);
            // Once the addressee has read the mail, the unread search (-1) misses it and the read
            // search (0) finds it.
            Assert.DoesNotContain("Opened mail", await Query(user, new() { ["strType"] = "in", ["strReadFlag"] = "-1", ["strSubject"] = "Opened" }));
            Assert.Contains("Opened mail", await Query(user, new() { ["strType"] = "in", ["strReadFlag"] = "0", ["strSubject"] = "Opened" }));
        }

        [Fact]
        public async Task OneUsersMailIsNotInTheOthersInbox()
        {
            long id = await Send("Private mail");
            HttpClient admin = await web.SignIn("admin", "admin123");
            // The administrator sent the mail but is not its addressee, so the inbox list, the
            // item page and an inbox search all leave it out.
            Assert.DoesNotContain("Private mail", await admin.GetStringAsync("/office/email"));
            Assert.DoesNotContain("Body of Private mail", await admin.GetStringAsync("/office/email/item?id=" + id));
            Assert.DoesNotContain("Private mail", await Query(admin, new() { ["strType"] = "in", ["strReadFlag"] = "-2" }));
        }

        [Fact]
        public async Task AForwardedAttachmentDownloadsWithTheSameBytes()
        {
            long id = await Send("Original mail", "data.bin", [3, 1, 4, 1, 5]);
            HttpClient user = await web.SignIn("user", "user123");
            Assert.Contains("PageText0092", await Post(user, "1", "Forwarded mail", from: "/office/email/new2?id=" + id + "&action=forward"));
            object attachment = SqlDb.Scalar("SELECT attachment FROM sys_email_inbox WHERE subject = 'Forwarded mail'");
            // The forward gets its own file id, yet it downloads the same bytes.
            Assert.NotEqual(Inbox("attachment", id), attachment);
            Assert.Equal(new byte[] { 3, 1, 4, 1, 5 }, await (await web.SignIn("admin", "admin123")).GetByteArrayAsync("/file/download?id=" + attachment + "&mo=2"));
        }

        [Fact]
        public async Task ADeleteAddressOpenedAsAGetKeepsTheMail()
        {
            long id = await Send("Kept mail");
            // A GET on the delete address must not delete anything, so deleted stays 0.
            await (await web.SignIn("user", "user123")).GetStringAsync("/office/email/delete?id=" + id + "&box_type=1");
            Assert.Equal(0, Inbox("deleted", id));
        }

        [Fact]
        public async Task ReadShowsNoOtherUsersMailNorLinksToIt()
        {
            long before = await Send("Mail before");
            Assert.Contains("PageText0092", await Post(await web.SignIn("user", "user123"), "1", "Mail to the administrator"));
            // The user's mail to the administrator gets an inbox id between before and after.
            long other = Convert.ToInt64(SqlDb.Scalar("SELECT MAX(id) FROM sys_email_inbox WHERE subject = 'Mail to the administrator'"));
            long after = await Send("Mail after");
            HttpClient user = await web.SignIn("user", "user123");
            Assert.DoesNotContain("Body of Mail to the administrator", await user.GetStringAsync("/office/email/read?id=" + other));
            string html = await user.GetStringAsync("/office/email/read?id=" + before);
            // The page for before links to after and not to other, even though other lies between
            // them by id.
            Assert.Contains("read?id=" + after + "'", html);
            Assert.DoesNotContain("read?id=" + other + "'", html);
        }

        [Fact]
        public async Task AnAttachmentsNameShowsAsText()
        {
            long id = await Send("Named file mail", "R&D <draft>.txt", [1]);
            // The name must appear HTML-encoded on the read page, in the query results and on the
            // sent list, where a space and a bracket follow it.
            const string strShown = ">R&amp;D &lt;draft&gt;.txt";
            HttpClient user = await web.SignIn("user", "user123");
            Assert.Contains(strShown + "</a>", await user.GetStringAsync("/office/email/read?id=" + id));
            Assert.Contains(strShown + " (", await Query(user, new() { ["strType"] = "in", ["strReadFlag"] = "-2", ["strSubject"] = "Named file" }));
            Assert.Contains(strShown + " (", await (await web.SignIn("admin", "admin123")).GetStringAsync("/office/email/sent"));
        }
    }
}
