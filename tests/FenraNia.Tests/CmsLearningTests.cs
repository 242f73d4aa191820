/*
 * Drives the learning section of the office CMS through the WebFactory given to the constructor.
 * Tests sign in as the administrator or the plain user, then check both the HTML answers and the
 * rows that SqlDb reads back. CreatePost is the common setup: it reads the new form for its
 * antiforgery token, posts a multipart form with an optional file, and returns the newest post id
 * with that subject, so tests rely on distinct titles. The Collection attribute puts these tests
 * in the web collection, which xUnit does not run in parallel, since they share one database and
 * one upload folder.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using FenraNia.Code;
using Xunit;

namespace FenraNia.Tests
{
    [Collection("web")]
    public class CmsLearningTests(WebFactory web)
    {
        const string Mgmt = "/office/mgmt/cms/learning";

        /// <summary>
        /// Reads the value attribute of the input whose name attribute comes directly before it.
        /// The name goes into the pattern unescaped, so it must hold no regex metacharacters. A
        /// missing input, or one written value-first, yields an empty string, because Groups[1] of
        /// a failed match is empty.
        /// </summary>
        static string Field(string html, string strName) => Regex.Match(html, "name=\"" + strName + "\" value=\"([^\"]*)\"").Groups[1].Value;

        /// <summary>
        /// Builds a multipart body whose first part is strText as UTF-8 bytes, under field strField
        /// with file name strName, then appends each extra pair as a text part. For example,
        /// Upload("upload", "pic.png", "picture", ("strTempGuid", "")) gives one file part and one
        /// empty strTempGuid field.
        /// </summary>
        static MultipartFormDataContent Upload(string strField, string strName, string strText, params (string name, string value)[] fields)
        {
            MultipartFormDataContent form = new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes(strText)), strField, strName } };
            foreach ((string name, string value) in fields)
                form.Add(new StringContent(value), name);
            return form;
        }

        /// <summary>Creates a learning post through new as the administrator, with a file when one is named.</summary>
        async Task<long> CreatePost(string strTitle, string strFile = null)
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            // The new page is read first because its antiforgery token must be posted back with
            // the form.
            string html = await admin.GetStringAsync(Mgmt + "/new");
            // Without a file name the form has no file part at all, not an empty one; with one,
            // the file body is always the same short text.
            MultipartFormDataContent form = strFile == null ? new MultipartFormDataContent() : Upload("files", strFile, "file text");
            // The content wraps the title in a paragraph, so later tests can find the exact body
            // on read pages.
            foreach ((string name, string value) in new[] { ("__RequestVerificationToken", WebFactory.Token(html)), ("strTempGuid", ""), ("ToId", "2"), ("ToUser", "User"),
                ("strPostTitle", strTitle), ("strPostContent", "<p>About " + strTitle + "</p>"), ("isPublished", "1"), ("isAllowComment", "1") })
                form.Add(new StringContent(value), name);
            html = await (await admin.PostAsync(Mgmt + "/new", form)).Content.ReadAsStringAsync();
            // A successful create answers the page again, not a redirect, with the success key and
            // a cleared title input; that is why the title field is checked to be empty.
            Assert.Contains("cms_learning_create_success", html);
            Assert.Equal("", Field(html, "strPostTitle"));
            // The id comes from the database as the highest CmsPostId with this subject, so a
            // title reused earlier still yields the post just made only if ids grow.
            return Convert.ToInt64(SqlDb.Scalar("SELECT MAX(CmsPostId) FROM cmsPost WHERE Subject = @0", strTitle));
        }

        [Fact]
        public async Task NewKeepsThePostUnderItsCategoryAndColumnWithItsFiles()
        {
            long id = await CreatePost("New learning", "notes.txt");
            // The post must land in CategoryId 10 and TypeId 16392580, the TypeId that the edit
            // and delete redirects below also carry, with its content stored unchanged.
            Assert.Equal("10 16392580 <p>About New learning</p>", SqlDb.Scalar("SELECT CONCAT(CategoryId, ' ', TypeId, ' ', Content) FROM cmsPost WHERE CmsPostId = @0", id));
            // The uploaded file is recorded as a path under cms_learning that keeps its original
            // name.
            Assert.Equal("cms_learning/notes.txt", SqlDb.Scalar("SELECT Attachments FROM cmsAttachment WHERE CmsPostId = @0", id));
        }

        [Fact]
        public async Task IndexListsAPageOfSeveralPostsWithoutError()
        {
            await CreatePost("Listed learning one");
            await CreatePost("Listed learning two");
            // The list is read as the plain user at pager 0, so several posts must render on one
            // page, with the current page number shown in bold.
            string html = await (await web.SignIn("user", "user123")).GetStringAsync(Mgmt + "?pager=0");
            Assert.Contains("Listed learning one", html);
            Assert.Contains("Listed learning two", html);
            Assert.DoesNotContain("系统错误！", html);
            Assert.Contains("<b>1</b>", html);
        }

        [Fact]
        public async Task IndexLeavesWhenNoShiftSpansNow()
        {
            HttpClient user = await web.SignIn("user", "user123");
            // Moving every shift's end into the past leaves no shift spanning now, which makes the
            // index redirect the user to the management home. The finally block restores a
            // far-future end so later tests in the collection still find an open shift.
            SqlDb.Execute("UPDATE tbAdmShiftRecord SET end_time_unix = '2021-01-01'");
            try
            {
                HttpResponseMessage response = await user.GetAsync(Mgmt);
                Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
                Assert.Equal("/office/mgmt/index.shtml", response.Headers.Location.OriginalString);
            }
            finally
            {
                SqlDb.Execute("UPDATE tbAdmShiftRecord SET end_time_unix = '2099-12-31'");
            }
        }

        [Fact]
        public async Task QueryFindsThePostByTitleWithinTheDays()
        {
            await CreatePost("Searched learning");
            HttpClient user = await web.SignIn("user", "user123");
            // The query form's default range must start thirty days back, shown as a yyyy-MM-dd
            // date.
            Assert.Contains(DateTime.Now.AddDays(-30).ToString("yyyy-MM-dd"), await user.GetStringAsync(Mgmt + "/query"));
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            // Searching the title fragment within today finds the new post, while a range wholly
            // in the past hides it, so the days bound the search and not only the title.
            Assert.Contains("Searched learning", await (await WebFactory.PostForm(user, Mgmt + "/query", new() { ["strPostTitle"] = "Searched", ["strBeginTime"] = today, ["strEndTime"] = today })).Content.ReadAsStringAsync());
            Assert.DoesNotContain("Searched learning", await (await WebFactory.PostForm(user, Mgmt + "/query", new() { ["strPostTitle"] = "Searched", ["strBeginTime"] = "2020-01-01", ["strEndTime"] = "2020-01-31" })).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task UploadImageAnswersTheUrlThatServesIt()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            string json = await (await admin.PostAsync(Mgmt + "/upload_image", Upload("upload", "pic.png", "picture", ("strTempGuid", "")))).Content.ReadAsStringAsync();
            string url = Regex.Match(json, "\"url\":\"([^\"]+)\",\"uploaded\":1").Groups[1].Value.Replace("\\u0026", "&");
            Assert.StartsWith("get_content_picture?action=attachment&attid=", url);
            // The url is relative to the learning path, and fetching it as another user returns
            // the raw uploaded text.
            Assert.Equal("picture", await (await web.SignIn("user", "user123")).GetStringAsync(Mgmt + "/" + url));
        }

        [Fact]
        public async Task ReadCountsTheViewAndShowsTheBodyAndFiles()
        {
            long id = await CreatePost("Read learning", "read.txt");
            string html = await (await web.SignIn("user", "user123")).GetStringAsync(Mgmt + "/read?id=" + id);
            Assert.Contains("<p>About Read learning</p>", html);
            // A single read by the user must raise the view count to 1 on the page it returns.
            Assert.Contains("Views: 1", html);
            Assert.Contains(">read.txt</a>", html);
        }

        [Fact]
        public async Task CommentIsAddedOnlyWithItsActionAndDeleted()
        {
            long id = await CreatePost("Commented learning");
            HttpClient user = await web.SignIn("user", "user123");
            // This plain post lacks action=addComment, so it must add nothing; GROUP_CONCAT below
            // then proves that only the next request's comment exists, since two rows would join
            // with a comma.
            await WebFactory.PostForm(user, Mgmt + "/read?id=" + id, new() { ["strContent"] = "Not a comment" });
            Assert.Contains("A comment", await (await WebFactory.SendForm(user, Mgmt + "/read?id=" + id, "action=addComment", new() { ["strContent"] = "A comment" })).Content.ReadAsStringAsync());
            Assert.Equal("A comment", SqlDb.Scalar("SELECT GROUP_CONCAT(ReplyContent) FROM cmsComment WHERE CmsPostId = @0", id));
            long commentId = Convert.ToInt64(SqlDb.Scalar("SELECT CmsCommentId FROM cmsComment WHERE CmsPostId = @0", id));
            Assert.Contains("A comment", await user.GetStringAsync(Mgmt + "/read?id=" + id));
            // A GET on the delete handler must leave the comment in place; only the POST that
            // follows removes it.
            await user.GetAsync(Mgmt + $"/read?handler=DeleteReply&id={id}&postid={id}&commentid={commentId}");
            Assert.NotNull(SqlDb.Scalar("SELECT 1 FROM cmsComment WHERE CmsPostId = @0", id));
            await WebFactory.SendForm(user, Mgmt + "/read?id=" + id, "handler=DeleteReply", new());
            Assert.Null(SqlDb.Scalar("SELECT 1 FROM cmsComment WHERE CmsPostId = @0", id));
        }

        [Fact]
        public async Task ACommentIsDeletedOnlyByItsWriterOrAnAdministrator()
        {
            long id = await CreatePost("Learning with the manager's comment");
            // The administrator writes the comment, so the user's delete request afterwards must
            // leave it, because the user neither wrote it nor administers.
            await WebFactory.SendForm(await web.SignIn("admin", "admin123"), Mgmt + "/read?id=" + id, "action=addComment", new() { ["strContent"] = "The manager's comment" });
            await WebFactory.SendForm(await web.SignIn("user", "user123"), Mgmt + "/read?id=" + id, "handler=DeleteReply", new());
            Assert.Equal("The manager's comment", SqlDb.Scalar("SELECT ReplyContent FROM cmsComment WHERE CmsPostId = @0", id));
        }

        [Fact]
        public async Task EditSavesThePostAndStoresItsFilesForTheFileActions()
        {
            long id = await CreatePost("Edited learning");
            HttpClient admin = await web.SignIn("admin", "admin123");
            string html = await admin.GetStringAsync(Mgmt + $"/edit?id={id}&pager=0");
            // The edit page issues a 32-character temp guid, and the upload below passes it back
            // with strTempType so that the file belongs to this edit.
            string strTempGuid = Field(html, "strTempGuid");
            Assert.Equal(32, strTempGuid.Length);
            Assert.Equal("User", Field(html, "ToUser"));
            await admin.PostAsync("/office/mgmt/cms/events/upload_image", Upload("upload", "kept.txt", "kept", ("strTempGuid", strTempGuid), ("strTempType", "cms")));
            HttpResponseMessage response = await WebFactory.SendForm(admin, Mgmt + $"/edit?id={id}&pager=0", Mgmt + "/edit?", new()
            {
                ["strTempGuid"] = strTempGuid, ["strPostTitle"] = "Edited learning saved", ["strPostContentRichtext"] = "<p>Saved</p>", ["isPublished"] = "true"
            });
            // Saving redirects to the shared post read page with the learning TypeId and the same
            // id and pager.
            Assert.Equal($"../post/read?type_id=16392580&id={id}&pager=0", response.Headers.Location.OriginalString);
            // AllowComment + 0 turns the flag into a number. The form sends no isAllowComment
            // field, so comments end up off, while ToUser keeps the value set at creation.
            Assert.Equal("Edited learning saved <p>Saved</p> 0 User", SqlDb.Scalar("SELECT CONCAT(Subject, ' ', Content, ' ', AllowComment + 0, ' ', ToUser) FROM cmsPost WHERE CmsPostId = @0", id));

            html = await admin.GetStringAsync(Mgmt + $"/edit?id={id}&pager=0");
            // The HomePicture link for the stored file is read from the edit page and
            // HTML-decoded, because its query separators appear as &amp; in the markup.
            string strHome = WebUtility.HtmlDecode(Regex.Match(html, "href=\"(/office/mgmt/cms/learning/edit\\?handler=HomePicture[^\"]+)\"").Groups[1].Value);
            Assert.Contains("设置成功！", Regex.Unescape(await admin.GetStringAsync(strHome)));
            // The DeleteFile link reuses HomePicture's query. A GET on it must leave the file,
            // which the repeated HomePicture check then proves.
            string strDelete = strHome.Replace("HomePicture", "DeleteFile");
            await admin.GetAsync(strDelete);
            Assert.Contains("设置成功！", Regex.Unescape(await admin.GetStringAsync(strHome)));
            string strEdit = Mgmt + $"/edit?id={id}&pager=0";
            // The first POST deletes the file, and the same POST again answers a different message
            // because the file is already gone.
            Assert.Contains("删除成功！", Regex.Unescape(await (await WebFactory.PostForm(admin, strDelete, new(), strEdit)).Content.ReadAsStringAsync()));
            Assert.Contains("文件不存在！", Regex.Unescape(await (await WebFactory.PostForm(admin, strDelete, new(), strEdit)).Content.ReadAsStringAsync()));
        }

        [Fact]
        public async Task NewSendsAUserWithoutRightsToTheDeniedPage()
        {
            HttpClient user = await web.SignIn("user", "user123");
            // Lacking rights, the user gets a redirect to the access-denied page instead of the
            // new form.
            string strDenied = (await user.GetAsync(Mgmt + "/new")).Headers.Location.OriginalString;
            Assert.Equal("/Error/AccessDenied", strDenied);
            Assert.Contains("Access denied", await user.GetStringAsync(strDenied));
        }

        [Fact]
        public async Task DeleteHandsThePostToTheColumnsDelete()
        {
            long id = await CreatePost("Deleted learning");
            HttpClient admin = await web.SignIn("admin", "admin123");
            await admin.GetAsync(Mgmt + $"/delete?id={id}&pager=0");
            // The earlier GET must change nothing; the POST needs a token, which is taken here
            // from the index page.
            FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string> { ["__RequestVerificationToken"] = WebFactory.Token(await admin.GetStringAsync(Mgmt + "?pager=0")) });
            HttpResponseMessage response = await admin.PostAsync(Mgmt + $"/delete?id={id}&pager=0", form);
            // The learning delete only answers a 307 to the post column's delete, which keeps the
            // method and body, so the post still exists until the client follows it.
            Assert.Equal(HttpStatusCode.TemporaryRedirect, response.StatusCode);
            Assert.Equal($"../post/delete?type_id=16392580&id={id}&pager=0", response.Headers.Location.OriginalString);
            Assert.NotNull(SqlDb.Scalar("SELECT 1 FROM cmsPost WHERE CmsPostId = @0", id));
            // The relative Location is resolved against the learning delete path, and posting the
            // same form there removes the post.
            await admin.PostAsync(new Uri(new Uri("http://localhost" + Mgmt + "/delete"), response.Headers.Location), form);
            Assert.Null(SqlDb.Scalar("SELECT 1 FROM cmsPost WHERE CmsPostId = @0", id));
        }
    }
}
