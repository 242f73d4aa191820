/*
 * Drives the CMS regulation pages over HTTP as signed-in users, then checks the database rows and
 * upload folders the pages leave behind. Submit rebuilds a page's multipart form from the page's
 * own HTML. It copies the antiforgery token and the strTempGuid hidden field, so the post is
 * accepted and tied to the files sent with that page. CreateRegulation and RegulationWithFile
 * build on Submit to give later tests a published row and an attached file. All tests share one
 * WebFactory through the "web" collection, so they find their rows by a unique title or by an id
 * rather than by counts.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using FenraNia.Code;
using Xunit;

namespace FenraNia.Tests
{
    [Collection("web")]
    public class CmsRegulationTests(WebFactory web)
    {
        /// <summary>
        /// The index is this path itself; new, edit, query, read, delete and upload_image are
        /// addressed beneath it.
        /// </summary>
        const string Regulation = "/office/mgmt/cms/regulation";

        /// <summary>
        /// Each post gets its own attachment folder under the web root; for example, id 42 gives
        /// RootPath/upload/attachment/cmsPosts/42.
        /// </summary>
        static string PostFolder(long id) => Path.Combine(WebFactory.RootPath, "upload/attachment/cmsPosts", id.ToString());

        /// <summary>Posts the form of the page (html) as a browser sends it, published, with a file when one is named.</summary>
        static async Task<HttpResponseMessage> Submit(HttpClient client, string url, string html, string title, string file = null)
        {
            MultipartFormDataContent form = new MultipartFormDataContent();
            // The array is flat: even slots hold field names and odd slots hold their values.
            // strTempGuid is copied from the page's hidden input, so two posts built from the same
            // html share one temporary upload key.
            string[] fields = ["__RequestVerificationToken", WebFactory.Token(html), "strTempGuid", Regex.Match(html, "name=\"strTempGuid\" value=\"([\\w-]*)\"").Groups[1].Value,
                "ToId", "AllUsers", "strPostTitle", title, "strPostContent", "<p>Body of " + title + "</p>", "isPublished", "true", "isAllowComment", "true"];
            // The loop steps by two so each name is paired with the value after it; i = 0 adds the
            // token under "__RequestVerificationToken".
            for (int i = 0; i < fields.Length; i += 2)
                form.Add(new StringContent(fields[i + 1]), fields[i]);
            if (file != null)
                form.Add(new StringContent("text of " + file), "files", file);
            return await client.PostAsync(url, form);
        }

        /// <summary>Publishes a regulation through new as the administrator; answers its id.</summary>
        async Task<long> CreateRegulation(string title)
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            // The form is read from this same client's GET of new, so the token belongs to this
            // signed-in session.
            HttpResponseMessage response = await Submit(admin, Regulation + "/new", await admin.GetStringAsync(Regulation + "/new"), title);
            // A saved regulation redirects to the relative "query/". Any other answer fails here,
            // before the database lookup.
            Assert.Equal("query/", response.Headers.Location.ToString());
            // Only rows in channel 3 with this title are counted, and when the title exists more
            // than once, MAX takes the newest id.
            return Convert.ToInt64(SqlDb.Scalar("SELECT MAX(PostId) FROM CmsPost WHERE PostTitle = @0 AND CmsChannelId = 3", title));
        }

        /// <summary>A regulation that edit gave a file: the administrator's client, the regulation's id and the file's id.</summary>
        async Task<(HttpClient, long, string)> RegulationWithFile(string title)
        {
            long id = await CreateRegulation(title);
            HttpClient admin = await web.SignIn("admin", "admin123");
            string url = Regulation + "/edit?id=" + id + "&pager=1";
            // The title is changed so the saved edit can be seen in the row, and rules.txt is
            // attached.
            HttpResponseMessage response = await Submit(admin, url, await admin.GetStringAsync(url), title + ", edited", "rules.txt");
            // An edit with a file answers with a redirect to the alert path; the test judges the
            // edit by the row and the folder instead.
            Assert.StartsWith("/security/flow/alert/", response.Headers.Location.OriginalString);
            // The Attachment column holds entries shaped like "file:<digits>;" and the first one's
            // digits are taken; "file:17;" gives "17".
            return (admin, id, Regex.Match(SqlDb.Scalar("SELECT Attachment FROM CmsPost WHERE PostId = @0", id).ToString(), "file:(\\d+);").Groups[1].Value);
        }

        static Task<HttpResponseMessage> Query(HttpClient client, string title, string begin, string end) =>
            WebFactory.PostForm(client, Regulation + "/query", new() { ["strPostTitle"] = title, ["strBeginTime"] = begin, ["strEndTime"] = end, ["pager"] = "1" });

        [Fact]
        public async Task NewCreatesTheRegulationThatQueryAndIndexList()
        {
            long id = await CreateRegulation("Listed regulation");
            HttpClient user = await web.SignIn("user", "user123");
            // Index links carry &pager=1 and query links do not, which is why the two expected
            // fragments differ.
            Assert.Contains("read?id=" + id + "&pager=1\">Listed regulation</a>", await user.GetStringAsync(Regulation + "?pager=1"));
            // Today's date in yyyy-MM-dd form bounds the query on both ends, so the new regulation
            // must fall inside a one-day range.
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            Assert.Contains("read?id=" + id + "\">Listed regulation</a>", await (await Query(user, "Listed", today, today)).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task IndexShowsTenRegulationsAPage()
        {
            // Eleven rows go straight into channel 3, one more than the ten a page shows, so a
            // second page must exist and hold the row left over.
            for (int i = 1; i <= 11; i++)
                SqlDb.Execute("INSERT INTO cmsPost (CmsChannelId, CategoryId, Subject, isPublished, AllowComment, CreateTime) VALUES (3, 0, @0, 1, 1, NOW())", "Paged regulation " + i);
            HttpClient user = await web.SignIn("user", "user123");
            string html = await user.GetStringAsync(Regulation + "?pager=1");
            // The count also matches "Paged regulation 10" and "11", so it counts every listed row
            // of this batch.
            Assert.Equal(10, Regex.Matches(html, ">Paged regulation ").Count);
            Assert.Contains("pager=2\">2</a>", html);
            Assert.Contains(">Paged regulation 1<", await user.GetStringAsync(Regulation + "?pager=2"));
        }

        [Fact]
        public async Task QueryFindsByTitleWithinTheDays()
        {
            await CreateRegulation("Searched regulation");
            HttpClient admin = await web.SignIn("admin", "admin123");
            // Empty dates put no bound on the query. The January 2020 range leaves out today's
            // row, and a different title leaves it out too.
            Assert.Contains(">Searched regulation</a>", await (await Query(admin, "Searched", "", "")).Content.ReadAsStringAsync());
            Assert.DoesNotContain(">Searched regulation</a>", await (await Query(admin, "Searched", "2020-01-01", "2020-01-31")).Content.ReadAsStringAsync());
            Assert.DoesNotContain(">Searched regulation</a>", await (await Query(admin, "Other title", "", "")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task NewSendsAUserWithoutIsAddCmsPostToTheAlert()
        {
            // The plain user lacks the right to add posts, so even the GET of new is redirected to
            // the alert.
            HttpResponseMessage response = await (await web.SignIn("user", "user123")).GetAsync(Regulation + "/new");
            Assert.StartsWith("/security/flow/alert/", response.Headers.Location.OriginalString);
        }

        [Fact]
        public async Task NewKeepsASubmittedFileAndCreatesNoPostUntilSavedWithoutOne()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            string html = await admin.GetStringAsync(Regulation + "/new");
            // A submit that carries a file is not saved: the page answers with its upload message
            // and no row is created.
            HttpResponseMessage response = await Submit(admin, Regulation + "/new", html, "Regulation with a file", "kept.txt");
            Assert.Contains("上传成功！", WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync()));
            Assert.Null(SqlDb.Scalar("SELECT 1 FROM cmsPost WHERE Subject = 'Regulation with a file'"));
            // This second submit reuses the same html and therefore the same strTempGuid, so the
            // file kept by the first submit attaches to the post that is now saved.
            await Submit(admin, Regulation + "/new", html, "Regulation with a file");
            long id = Convert.ToInt64(SqlDb.Scalar("SELECT CmsPostId FROM cmsPost WHERE Subject = 'Regulation with a file'"));
            Assert.Equal("text of kept.txt", File.ReadAllText(Directory.GetFiles(PostFolder(id)).Single()));
        }

        [Fact]
        public async Task UploadImageKeepsTheEditorsImageInATempFolder()
        {
            // The image is sent under the field "upload"; the answer is JSON holding fileName and
            // url.
            MultipartFormDataContent form = new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes("image bytes")), "upload", "photo.png" } };
            string json = await (await (await web.SignIn("admin", "admin123")).PostAsync(Regulation + "/upload_image", form)).Content.ReadAsStringAsync();
            Assert.Contains("\"fileName\":\"photo.png\"", json);
            string url = Regex.Match(json, "\"url\":\"([^\"]+)\"").Groups[1].Value;
            Assert.StartsWith("/upload/temp/1/cms/", url);
            // The url is rooted at the web root, so appending it to RootPath gives the file on
            // disk.
            Assert.Equal("image bytes", File.ReadAllText(WebFactory.RootPath + url));
        }

        [Fact]
        public async Task ReadShowsTheRegulationAndCountsTheView()
        {
            long id = await CreateRegulation("Read regulation");
            string html = await (await web.SignIn("user", "user123")).GetStringAsync(Regulation + "/read?id=" + id + "&pager=1");
            Assert.Contains("<p>Body of Read regulation</p>", html);
            Assert.Contains("Administrator, Administration", html);
            // Only the user's read is counted; creating the post through the form leaves ViewCount
            // at zero, so one read gives 1.
            Assert.Equal(1L, SqlDb.Scalar("SELECT ViewCount FROM cmsPost WHERE CmsPostId = @0", id));
        }

        [Fact]
        public async Task ReadOfARegulationWithoutADateShowsItToTheManagerOnly()
        {
            // The row is inserted without CreateTime, and LAST_INSERT_ID in the same batch returns
            // its id.
            long id = Convert.ToInt64(SqlDb.Scalar("INSERT INTO cmsPost (CmsChannelId, CategoryId, Subject, Content, isPublished, AllowComment) VALUES (3, 0, 'Undated regulation', '<p>Undated</p>', 1, 1); SELECT LAST_INSERT_ID()"));
            string url = Regulation + "/read?id=" + id + "&pager=1";
            Assert.Contains("<p>Undated</p>", await (await web.SignIn("admin", "admin123")).GetStringAsync(url));
            Assert.StartsWith("/security/flow/alert/", (await (await web.SignIn("user", "user123")).GetAsync(url)).Headers.Location.OriginalString);
        }

        [Fact]
        public async Task CommentIsShownAndADeletedCommentIsGoneFromRead()
        {
            long id = await CreateRegulation("Commented regulation");
            HttpClient user = await web.SignIn("user", "user123");
            string url = Regulation + "/read?id=" + id + "&pager=1";
            // Posting strContent to the read page adds a comment, and the answer already shows it.
            Assert.Contains("A comment of the reader", await (await WebFactory.PostForm(user, url, new() { ["strContent"] = "A comment of the reader" })).Content.ReadAsStringAsync());
            object code = SqlDb.Scalar("SELECT CmsCommentId FROM cmsComment WHERE CmsPostId = @0", id);
            // A GET that names the DeleteReply handler deletes nothing; the comment is still there
            // on the next read.
            await user.GetAsync(Regulation + "/read?handler=DeleteReply&id=" + id + "&code=" + code + "&pager=1");
            Assert.Contains("A comment of the reader", await user.GetStringAsync(url));
            // Only the form post with handler=DeleteReply removes the comment.
            await WebFactory.SendForm(user, url, "handler=DeleteReply", new());
            Assert.DoesNotContain("A comment of the reader", await user.GetStringAsync(url));
        }

        [Fact]
        public async Task EditSavesTheRegulationWithTheFormsFile()
        {
            (_, long id, string code) = await RegulationWithFile("Edited regulation");
            Assert.Equal("Edited regulation, edited", SqlDb.Scalar("SELECT Subject FROM cmsPost WHERE CmsPostId = @0", id));
            Assert.Equal("text of rules.txt", File.ReadAllText(Directory.GetFiles(PostFolder(id), code + ".*").Single()));
        }

        [Fact]
        public async Task DeleteFileRemovesTheFileFromThePost()
        {
            (HttpClient admin, long id, string code) = await RegulationWithFile("Regulation losing a file");
            // A GET of DeleteFile leaves the single stored file in place.
            await admin.GetAsync(Regulation + "/edit?handler=DeleteFile&id=" + id + "&code=" + code);
            Assert.Single(Directory.GetFiles(PostFolder(id)));
            // The form post of DeleteFile does the removal. It must empty the post's Attachment
            // entries, its folder and the cmsAttachment rows.
            HttpResponseMessage response = await WebFactory.SendForm(admin, Regulation + "/edit?id=" + id + "&pager=1", "handler=DeleteFile", new());
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.DoesNotContain("file:", SqlDb.Scalar("SELECT Attachment FROM CmsPost WHERE PostId = @0", id).ToString());
            Assert.Empty(Directory.GetFiles(PostFolder(id)));
            Assert.Equal("", SqlDb.Scalar("SELECT GROUP_CONCAT(Attachments SEPARATOR '') FROM cmsAttachment WHERE CmsPostId = @0", id));
        }

        [Fact]
        public async Task DeleteRemovesTheRegulationOnlyAndReturnsToTheIndex()
        {
            long id = await CreateRegulation("Deleted regulation");
            HttpClient admin = await web.SignIn("admin", "admin123");
            // A GET of delete leaves the row; only the post that follows removes it.
            await admin.GetAsync(Regulation + "/delete?id=" + id + "&pager=2");
            Assert.NotNull(SqlDb.Scalar("SELECT 1 FROM cmsPost WHERE CmsPostId = @0", id));
            HttpResponseMessage response = await WebFactory.PostForm(admin, Regulation + "/delete?id=" + id + "&pager=2", new(), Regulation);
            // After a delete, the page redirects back to the index and keeps the pager from the
            // request.
            Assert.Equal("index?pager=2", response.Headers.Location.ToString());
            Assert.Null(SqlDb.Scalar("SELECT 1 FROM cmsPost WHERE CmsPostId = @0", id));
            // An event, which has no column either, stays.
            long eventId = Convert.ToInt64(SqlDb.Scalar("INSERT INTO cmsPost (CmsChannelId, CategoryId, Subject, isPublished, AllowComment) VALUES (1, 0, 'Event', 1, 1); SELECT LAST_INSERT_ID()"));
            // Delete on this page removes rows of channel 3 only, so the channel 1 row must
            // survive.
            await WebFactory.PostForm(admin, Regulation + "/delete?id=" + eventId, new(), Regulation);
            Assert.NotNull(SqlDb.Scalar("SELECT 1 FROM cmsPost WHERE CmsPostId = @0", eventId));
        }
    }
}
