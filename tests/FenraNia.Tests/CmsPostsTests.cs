/*
 * Tests the general post columns and their configuration through the WebFactory fixture: creating,
 * listing, searching, editing, deleting and replying to posts, uploading files and editor images,
 * and the JSON handlers that keep categories. Tests that need a post go through CreatePost, which
 * signs in as the administrator, takes the token and temp guid from the new form, and reads the
 * new id back from the database. PostWithFile then gives that post one file through Edit. Where a
 * test needs its own column, AddColumn inserts a CmsType row with a distinct TypeId, so page
 * counts do not depend on other tests. Files are checked on disk in the post's folder under the
 * fixture's root path.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using FenraNia.Code;
using Xunit;

namespace FenraNia.Tests
{
    [Collection("web")]
    public class CmsPostsTests(WebFactory web)
    {
        const string Post = "/office/mgmt/cms/post";
        const string Config = "/office/mgmt/cms/config";

        /// <summary>
        /// The guid pattern accepts only word characters and hyphens, and yields an empty string
        /// when the form has no such input.
        /// </summary>
        static string TempGuid(string html) => Regex.Match(html, "name=\"strTempGuid\" value=\"([\\w-]*)\"").Groups[1].Value;

        /// <summary>
        /// Each post's uploads are expected in a folder named by its id; for example, id 42 gives
        /// upload/attachment/cmsPosts/42 under the root path.
        /// </summary>
        static string PostFolder(long id) => Path.Combine(WebFactory.RootPath, "upload/attachment/cmsPosts", id.ToString());

        /// <summary>A column of its own for a test: TypeId id, published to toPublish.</summary>
        static void AddColumn(int id, string toPublish) =>
            SqlDb.Execute("INSERT INTO CmsType (TypeId, TypeName, ToPublish, ListNumber) VALUES (@0, @1, @2, @0)", id, "Column " + id, toPublish);

        /// <summary>Creates a post in column typeId through post/new, signed in as the administrator; answers its id.</summary>
        async Task<long> CreatePost(string typeId, string title)
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            // The new form supplies both the antiforgery token and the temp guid, which must go
            // back together in the post.
            string html = await admin.GetStringAsync(Post + "/new?type_id=" + typeId);
            HttpResponseMessage response = await admin.PostAsync(Post + "/new?type_id=" + typeId, new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["__RequestVerificationToken"] = WebFactory.Token(html), ["strTempGuid"] = TempGuid(html), ["ToId"] = "AllUsers",
                ["strPostTitle"] = title, ["strPostContent"] = "<p>Body of " + title + "</p>", ["isPublished"] = "true", ["isAllowComment"] = "true"
            }));
            // The post is found by title and column, taking the highest id. The column id is
            // passed as text, and the database compares it with TypeId.
            long id = Convert.ToInt64(SqlDb.Scalar("SELECT MAX(PostId) FROM CmsPost WHERE PostTitle = @0 AND TypeId = @1", title, typeId));
            // A successful create redirects, relative to the post path, to read with pager -1.
            Assert.Equal("read?type_id=" + typeId + "&id=" + id + "&pager=-1", response.Headers.Location.ToString());
            return id;
        }

        /// <summary>Posts the edit form of post id, published or not, with the files (name, text), as a browser sends it.</summary>
        static async Task<HttpResponseMessage> Edit(HttpClient client, string typeId, long id, string title, string published, params (string name, string text)[] files)
        {
            string url = Post + "/edit?type_id=" + typeId + "&id=" + id + "&pager=1";
            // The edit page is fetched at the same url first, for a fresh token and the post's
            // temp guid.
            string html = await client.GetStringAsync(url);
            MultipartFormDataContent form = new MultipartFormDataContent();
            foreach ((string field, string value) in new[] { ("__RequestVerificationToken", WebFactory.Token(html)), ("strTempGuid", TempGuid(html)), ("ToId", "AllUsers"),
                ("strPostTitle", title), ("strPostContent", "<p>Edited</p>"), ("isPublished", published), ("isAllowComment", "true") })
                form.Add(new StringContent(value), field);
            // Each file becomes a part named files that carries the given file name, as a
            // multi-file input sends it; with no files the form holds text fields only.
            foreach ((string name, string text) in files)
                form.Add(new StringContent(text), "files", name);
            return await client.PostAsync(url, form);
        }

        /// <summary>A post of column 1 that edit gave one file: the administrator's client, the post's id and the file's id.</summary>
        async Task<(HttpClient, long, string)> PostWithFile(string title, string name)
        {
            long id = await CreatePost("1", title);
            HttpClient admin = await web.SignIn("admin", "admin123");
            await Edit(admin, "1", id, title, "true", (name, "file of " + title));
            // The file's code is the number between file: and the first semicolon in Attachment;
            // for example, file:17; yields 17, and a post without a file entry yields an empty
            // string.
            return (admin, id, Regex.Match(SqlDb.Scalar("SELECT Attachment FROM CmsPost WHERE PostId = @0", id).ToString(), "file:(\\d+);").Groups[1].Value);
        }

        static async Task<string> Json(HttpClient client, string handler, string json)
        {
            // The config page is loaded only for its token. JSON requests carry that token in the
            // RequestVerificationToken header, because their body is not a form.
            string html = await client.GetStringAsync(Config);
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, Config + "?handler=" + handler) { Content = new StringContent(json) };
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            request.Headers.Add("RequestVerificationToken", WebFactory.Token(html));
            return await (await client.SendAsync(request)).Content.ReadAsStringAsync();
        }

        [Fact]
        public async Task NewCreatesThePostThatIndexListsAndReadShows()
        {
            long id = await CreatePost("1", "Listed notice");
            HttpClient user = await web.SignIn("user", "user123");
            // The index link ends with the id and the title, which ties the listed entry to the
            // post just created.
            Assert.Contains("id=" + id + "\">Listed notice</a>", await user.GetStringAsync(Post + "?typeid=1"));
            string html = await user.GetStringAsync(Post + "/read?type_id=1&id=" + id);
            Assert.Contains("<p>Body of Listed notice</p>", html);
            Assert.Contains("Administrator, Administration", html);
        }

        [Fact]
        public async Task IndexShowsThirtyPostsAPage()
        {
            AddColumn(101, "AllUsers");
            // Thirty-one posts are created one to thirty-one minutes back, so post 1 is the newest
            // and post 31 the oldest, and exactly one spills onto a second page.
            for (int i = 1; i <= 31; i++)
                SqlDb.Execute("INSERT INTO cmsPost (CmsChannelId, CategoryId, TypeId, Subject, isPublished, AllowComment, CreateTime) VALUES (0, 0, 101, @0, 1, 1, NOW() - INTERVAL @1 MINUTE)", "Paged post " + i, i);
            HttpClient admin = await web.SignIn("admin", "admin123");
            // Counting the title prefix on page 1 gives 30, the page size. Page 2 holds only post
            // 31 and links to itself as page 2.
            Assert.Equal(30, Regex.Matches(await admin.GetStringAsync(Post + "?typeid=101&pager=1"), ">Paged post ").Count);
            string html = await admin.GetStringAsync(Post + "?typeid=101&pager=2");
            Assert.Contains(">Paged post 31<", html);
            Assert.Contains("pager=2\">2</a>", html);
        }

        [Fact]
        public async Task QueryFindsByTitleWithinTheDays()
        {
            await CreatePost("1", "Searched notice");
            HttpClient admin = await web.SignIn("admin", "admin123");
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            // A title fragment inside today's range finds the post, while a range wholly in the
            // past hides it.
            Assert.Contains("Searched notice", await (await WebFactory.PostForm(admin, Post + "/query?type_id=1", new() { ["strPostTitle"] = "Searched", ["strBeginTime"] = today, ["strEndTime"] = today })).Content.ReadAsStringAsync());
            Assert.DoesNotContain("Searched notice", await (await WebFactory.PostForm(admin, Post + "/query?type_id=1", new() { ["strPostTitle"] = "Searched", ["strBeginTime"] = "2020-01-01", ["strEndTime"] = "2020-01-31" })).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task EditSavesThePostWithEachOfTheFormsFilesThenShowsTheAlert()
        {
            long id = await CreatePost("1", "Edited notice");
            HttpClient admin = await web.SignIn("admin", "admin123");
            // Both file parts must be saved as separate files. The redirect goes to an alert page
            // whose text includes OK.
            HttpResponseMessage response = await Edit(admin, "1", id, "Edited notice, saved", "true", ("one.txt", "first file"), ("two.txt", "second file"));
            Assert.StartsWith("/security/flow/alert/", response.Headers.Location.OriginalString);
            Assert.Contains("OK", WebUtility.HtmlDecode(await admin.GetStringAsync(response.Headers.Location.OriginalString)));
            // Attachment must begin with a file entry followed by its guid, and the title must be
            // saved in the same row.
            Assert.Matches("^file:\\d+;guid:", SqlDb.Scalar("SELECT Attachment FROM CmsPost WHERE PostId = @0 AND PostTitle = 'Edited notice, saved'", id).ToString());
            Assert.Equal(new[] { "first file", "second file" }, Directory.GetFiles(PostFolder(id)).Select(File.ReadAllText).Order());
        }

        [Fact]
        public async Task EditSavesAnUnpublishedPostAndTheFileGivenWithIt()
        {
            long id = await CreatePost("1", "Unpublished notice");
            // Giving the post the plain user's id as its creator (the id the reply test also
            // finds) checks that the administrator can still edit a post written by someone else.
            SqlDb.Execute("UPDATE cmsPost SET CreateUserId = '2' WHERE CmsPostId = @0", id);
            HttpClient admin = await web.SignIn("admin", "admin123");
            Assert.StartsWith("/security/flow/alert/", (await Edit(admin, "1", id, "Unpublished notice, saved", "false")).Headers.Location.OriginalString);
            // An isPublished value of false must be stored as 0 while the new title is saved.
            Assert.Equal(0L, Convert.ToInt64(SqlDb.Scalar("SELECT isPublished FROM cmsPost WHERE CmsPostId = @0 AND Subject = 'Unpublished notice, saved'", id)));
            // This edit sends one file after an edit that sent none, so the folder must hold
            // exactly that one file.
            await Edit(admin, "1", id, "Unpublished notice, saved", "false", ("draft.txt", "file of the draft"));
            Assert.Equal("file of the draft", File.ReadAllText(Directory.GetFiles(PostFolder(id)).Single()));
        }

        [Fact]
        public async Task EditSendsAUserOutsideTheColumnsToPublishToTheAlert()
        {
            // Column 102 is published to D1 only, so the plain user is sent to the alert, while
            // the administrator gets the edit form filled with the title.
            AddColumn(102, "D1");
            long id = await CreatePost("102", "Administration notice");
            HttpResponseMessage response = await (await web.SignIn("user", "user123")).GetAsync(Post + "/edit?type_id=102&id=" + id + "&pager=1");
            Assert.StartsWith("/security/flow/alert/", response.Headers.Location.OriginalString);
            Assert.Contains("value=\"Administration notice\"", await (await web.SignIn("admin", "admin123")).GetStringAsync(Post + "/edit?type_id=102&id=" + id + "&pager=1"));
        }

        [Fact]
        public async Task DeleteFileRemovesTheEntryAndTheFile()
        {
            (HttpClient admin, long id, string code) = await PostWithFile("Notice losing a file", "gone.txt");
            string url = Post + "/edit?handler=DeleteFile&type_id=1&id=" + id + "&code=" + code;
            // The GET on the handler must change nothing, and neither must the user's POST; one
            // file is still on disk afterwards.
            await admin.GetAsync(url);
            await WebFactory.PostForm(await web.SignIn("user", "user123"), url, new(), Post + "/edit?type_id=1&id=" + id + "&pager=1");
            Assert.Single(Directory.GetFiles(PostFolder(id)));
            // Only the administrator's POST removes both the file entry from Attachment and the
            // file from the folder.
            await WebFactory.PostForm(admin, url, new(), Post + "/edit?type_id=1&id=" + id + "&pager=1");
            Assert.DoesNotContain("file:", SqlDb.Scalar("SELECT Attachment FROM CmsPost WHERE PostId = @0", id).ToString());
            Assert.Empty(Directory.GetFiles(PostFolder(id)));
        }

        [Fact]
        public async Task HomePictureAnswersWhetherThePostHasTheFile()
        {
            (HttpClient admin, long id, string code) = await PostWithFile("Notice with a picture", "picture.png");
            // An existing code and code 1, which this post's file is not expected to have, get
            // different answers. The escapes are matched as written, because the JSON is not
            // unescaped here.
            Assert.Contains("\\u8BBE\\u7F6E\\u6210\\u529F", await admin.GetStringAsync(Post + "/edit?handler=HomePicture&type_id=1&id=" + id + "&code=" + code));
            Assert.Contains("\\u6587\\u4EF6\\u4E0D\\u5B58\\u5728", await admin.GetStringAsync(Post + "/edit?handler=HomePicture&type_id=1&id=" + id + "&code=1"));
        }

        [Fact]
        public async Task DeleteRemovesThePostAndReturnsToTheIndex()
        {
            long id = await CreatePost("1", "Deleted notice");
            HttpClient admin = await web.SignIn("admin", "admin123");
            string url = Post + "/delete?type_id=1&id=" + id + "&pager=1";
            // The GET must change nothing, and the user's POST must leave the post, so the count
            // stays 1.
            await admin.GetAsync(url);
            await WebFactory.PostForm(await web.SignIn("user", "user123"), url, new(), Post + "?typeid=1");
            Assert.Equal(1L, SqlDb.Scalar("SELECT COUNT(*) FROM cmsPost WHERE CmsPostId = @0", id));
            HttpResponseMessage response = await WebFactory.PostForm(admin, url, new(), Post + "?typeid=1");
            // The administrator's POST redirects to the index, keeping the column and page, and
            // the post is gone.
            Assert.Equal("index/?typeid=1&pager=1", response.Headers.Location.ToString());
            Assert.Equal(0L, SqlDb.Scalar("SELECT COUNT(*) FROM cmsPost WHERE CmsPostId = @0", id));
        }

        [Fact]
        public async Task ReplyIsShownWithThePostAndItsWriterDeletesIt()
        {
            long id = await CreatePost("1", "Replied notice");
            HttpClient user = await web.SignIn("user", "user123");
            HttpResponseMessage response = await WebFactory.PostForm(user, Post + "/read?type_id=1&id=" + id, new() { ["strContent"] = "A reply of the reader" });
            // The reply's redirect Location is relative to the post path, so it is joined to Post
            // before the page is read.
            Assert.Contains("A reply of the reader", await user.GetStringAsync(Post + "/" + response.Headers.Location));
            object replyId = SqlDb.Scalar("SELECT CmsCommentId FROM cmsComment WHERE CmsPostId = @0 AND UserId = '2'", id);
            string url = Post + "/read?handler=DeleteReply&type_id=1&id=" + id + "&reply_id=" + replyId;
            // The GET on DeleteReply must keep the reply; only the writer's POST below removes it.
            await user.GetAsync(url);
            Assert.Equal(1L, SqlDb.Scalar("SELECT COUNT(*) FROM cmsComment WHERE CmsPostId = @0", id));
            await WebFactory.PostForm(user, url, new(), Post + "/read?type_id=1&id=" + id);
            Assert.Equal(0L, SqlDb.Scalar("SELECT COUNT(*) FROM cmsComment WHERE CmsPostId = @0", id));
        }

        [Fact]
        public async Task UploadImageKeepsTheEditorsImageInTheFixedFile()
        {
            MultipartFormDataContent form = new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes("image bytes")), "upload", "photo.png" } };
            // The editor image goes to a fixed folder and file name whatever the upload was
            // called.
            string json = await (await (await web.SignIn("admin", "admin123")).PostAsync(Post + "/upload_image?type_id=1", form)).Content.ReadAsStringAsync();
            string url = Regex.Match(json, "\"url\":\"([^\"]+)\"").Groups[1].Value;
            Assert.EndsWith("/tmp/00000000000000000000000000000000/image.png", url);
            // The returned url is rooted at the site, so appending it to RootPath reaches the
            // saved bytes on disk.
            Assert.Equal("image bytes", File.ReadAllText(WebFactory.RootPath + url));
        }

        [Fact]
        public async Task AddCategoryAddsACategoryOnce()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            string json = "{\"TypeCodeSelected\":\"added\",\"LocaleCodeSelected\":\"en-US\",\"Name\":\"Added\",\"LocaleName\":\"English\"}";
            // Adding the same type and locale twice answers success and then an exists message;
            // the plain user's request is refused with msgNoPermission.
            Assert.Contains("\"isSuccess\":true", await Json(admin, "AddCategory", json));
            Assert.Contains("exists", await Json(admin, "AddCategory", json));
            Assert.Contains("msgNoPermission", await Json(await web.SignIn("user", "user123"), "AddCategory", json));
        }

        [Fact]
        public async Task SelectAnswersWhatUpdateCategorySaved()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            // The first update passes Code 0 and the second the type's own code. Select must then
            // answer the second name, so the later save is the one kept.
            await Json(admin, "UpdateCategory", "{\"TypeCodeSelected\":\"updated\",\"LocaleCodeSelected\":\"en-US\",\"Name\":\"First name\",\"Code\":\"0\"}");
            await Json(admin, "UpdateCategory", "{\"TypeCodeSelected\":\"updated\",\"LocaleCodeSelected\":\"en-US\",\"Name\":\"Second name\",\"Code\":\"updated\"}");
            Assert.Contains("\"name\":\"Second name\"", await Json(admin, "Select", "{\"TypeCodeSelected\":\"updated\",\"LocaleCodeSelected\":\"en-US\"}"));
        }

        [Fact]
        public async Task DeleteRemovesTheCategoryOfTheLocale()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            await Json(admin, "AddCategory", "{\"TypeCodeSelected\":\"deleted\",\"LocaleCodeSelected\":\"en-US\",\"Name\":\"Deleted\"}");
            // After the category is deleted, Select answers noexists for that type and locale.
            Assert.Contains("\"isSuccess\":true", await Json(admin, "Delete", "{\"TypeCodeSelected\":\"deleted\",\"LocaleCodeSelected\":\"en-US\"}"));
            Assert.Contains("noexists", await Json(admin, "Select", "{\"TypeCodeSelected\":\"deleted\",\"LocaleCodeSelected\":\"en-US\"}"));
        }

        [Fact]
        public async Task TypeListCountsTheCategoriesOfEachSeededType()
        {
            string html = await (await web.SignIn("admin", "admin123")).GetStringAsync(Config + "/type_list");
            // The seeded Events type must be listed with its name, its code and a count of 1.
            Assert.Contains("<td>Events</td><td>events</td><td>1</td>", html);
        }
    }
}
